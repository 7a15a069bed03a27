using UnityEngine;
using UnityEngine.UI;

public class panelAnimator : MonoBehaviour
{
    Material mat;
    public float timeScale;
    // Start is called before the first frame update
    void Start()
    {
        mat = GetComponent<Image>().material;
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the effect animating while Time.timeScale is zero.
        mat.SetFloat("_unscaledTime", Time.unscaledTime * timeScale);   
    }
}
