using UnityEngine;

public class ScaleBobber : MonoBehaviour
{
    Vector3 initScale;
    public float wobbleSize;
    public float wobbleSpeed;

    // Use this for initialization
    void Start()
    {
        initScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        // With wobbleSize 0.1, the scale swings between 0.9 and 1.1 times the starting scale.
        transform.localScale = initScale * (1 + wobbleSize * Mathf.Cos(Time.time * wobbleSpeed));
    }
}
