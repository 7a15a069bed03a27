/*
 * Shows frames per second in a child Text, refreshed about once a second. For example, 120 frames
 * over 2.0 real seconds shows 60. The first reading counts from startup because lastTime starts at
 * 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSGUIText : MonoBehaviour
{
    private Text text;

    private int lastFrameCount;
    private float lastTime;

    // Use this for initialization
    private void Start()
    {
        text = GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    private void Update()
    {
        float timeNow = Time.realtimeSinceStartup;
        if (timeNow - lastTime > 1)
        {
            float fps = (Time.frameCount - lastFrameCount) / (timeNow - lastTime);
            lastFrameCount = Time.frameCount;
            lastTime = timeNow;
            text.text = fps.ToString();
        }
    }
}
