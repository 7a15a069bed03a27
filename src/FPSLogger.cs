/*
 * Measures frames per second over half-second windows of real time. Each result is written to an
 * assigned LogWindow, or to the Unity console when none is set.
 */
using UnityEngine;

public class FPSLogger : MonoBehaviour
{

    const float fpsMeasurePeriod = 0.5f;
    int m_FpsAccumulator = 0;
    float m_FpsNextPeriod = 0;
    int m_CurrentFps;
    const string display = "{0} FPS";
    GUIText m_GuiText;
    public LogWindow logger;

    // Use this for initialization
    void Start()
    {
        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
        m_GuiText = GetComponent<GUIText>();
    }

    // Update is called once per frame
    void Update()
    {
        // Counts every frame; the rate is computed once real time passes the end of the current
        // window.
        ++m_FpsAccumulator;
        if (Time.realtimeSinceStartup > m_FpsNextPeriod)
        {
            // The frame count is divided by the window length: 36 frames in 0.5 s gives 72 FPS.
            m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
            m_FpsAccumulator = 0;
            // The window end advances by a fixed step instead of resetting from now, so a late
            // frame shortens the next window and no drift builds up.
            m_FpsNextPeriod += fpsMeasurePeriod;

            if(logger)
            {
                logger.Customlog(string.Format(display, m_CurrentFps));
            }
            else
            {
                Debug.Log(string.Format(display, m_CurrentFps));
            }
        }
    }
}
