using UnityEngine;
using System.Collections;

public class GPULoader : MonoBehaviour
{
    // Use this for initialization
    private IEnumerator Start()
    {
        // The object stays active for one second, then turns itself off.
        yield return new WaitForSeconds(1);
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
