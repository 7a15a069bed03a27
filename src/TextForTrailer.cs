using System.Collections;
using UnityEngine;

public class TextForTrailer : MonoBehaviour
{
    public string text;
    public bool hideCursor;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Waits for the keypad Enter key only, then plays the message once. A TextMessageSystem
        // must exist in the scene.
        while (!Input.GetKeyDown(KeyCode.KeypadEnter))
            yield return null;
        yield return StartCoroutine(FindObjectOfType<TextMessageSystem>().SingleMessage(text,hideCursor));
    }

    // Update is called once per frame
    void Update()
    {

    }
}
