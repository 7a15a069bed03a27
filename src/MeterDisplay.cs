/*
 * Shows a text value on a TextMeshPro or UI Text on the same object, whichever is present, and
 * controls its colour and visibility over time. IssueUpdate shows it steadily in the normal
 * colour, and IssueWarning makes it flash in the warning colour. Once timeOut seconds pass after
 * the latest of the two, defToNormal decides whether it stays visible in the normal colour or
 * hides.
 */
using UnityEngine;
using TMPro;

public class MeterDisplay : MonoBehaviour {

    const float warningFlashTime = 0.2f;

    TextMeshPro tmp;
    UnityEngine.UI.Text text;
    Material mat;
    float lastWarning;
    float lastUpdate;

    public Color normalColor;
    public Color warningColor;

    public float timeOut = 1;

    public bool defToNormal;

    // Use this for initialization
    void Start()
    {
        tmp = GetComponent<TextMeshPro>();
        text = GetComponent<UnityEngine.UI.Text>();
        if (tmp)
        {
            // Renderer.material returns this renderer's own material instance, so the colour
            // changes affect only this display.
            mat = tmp.GetComponent<MeshRenderer>().material;
        }
    }

    public void SetText(string t)
    {

        if (tmp)
        {
            tmp.text = t;
        }
        if (text)
        {
            text.text = t;
        }
    }

    public void SetWarningColor(bool b)
    {
        if (tmp)
        {
            mat.SetColor("_FaceColor", (b) ? warningColor : normalColor);
        }
        if (text)
        {
            text.color = (b) ? warningColor : normalColor;
        }
    }

    public void IssueWarning()
    {
        SetWarningColor(true);
        lastWarning = Time.time;
    }

    public void IssueUpdate()
    {
        SetWarningColor(false);
        lastUpdate = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if (Mathf.Max(lastWarning, lastUpdate) + timeOut < Time.time)
        {
            if (defToNormal)
            {
                SetVisible(true);
                SetWarningColor(false);
            }
            else
            {
                SetVisible(false);
            }

        }
        else if (lastWarning > lastUpdate)
        {
            // The elapsed time is negative and the cast truncates toward zero, so visibility flips
            // every 0.2 s. For example, 0.1 s gives 0 (visible), 0.3 s gives -1 (hidden) and 0.5 s
            // gives -2 (visible).
            bool b = (int)((lastWarning - Time.time) / warningFlashTime) % 2 == 0;
            SetVisible(b);
		}
        else
        {
            SetVisible(true);
        }
    }

    void SetVisible(bool v)
    {
        if (tmp)
        {
            tmp.GetComponent<MeshRenderer>().enabled = v;
        }
        if (text)
        {
            text.enabled = v;
        }
    }

    /// <summary>
    /// Clearing both timestamps means that, once re-enabled, the display is treated as timed out
    /// until the next update or warning arrives.
    /// </summary>
    void OnDisable()
    {
        lastWarning = 0;
        lastUpdate = 0;
        SetVisible(false);
            
            
    }
}
