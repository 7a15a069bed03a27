/*
 * Animates a shown number toward a target value at a fixed rate and pushes it to several
 * MeterDisplay components and the energy cursor.
 */
using UnityEngine;

public class InterestingMeter : MonoBehaviour {

    int value;
    public float displayedValue;
    public float rate;
    public MeterDisplay[] meters;

	void Update () {

        bool doupdate = false;

        // Moves displayedValue toward value by rate per second and clamps it so it never
        // overshoots. For example, with value 50, displayed 40, rate 20 and a 0.1 s frame, it
        // becomes 42 and shows "42". Displays and the cursor update only on frames where the
        // number moved.
        if(value > displayedValue)
        {
            displayedValue += Time.deltaTime * rate;
            displayedValue = Mathf.Min(displayedValue, value);
            doupdate = true;
        }
        else if (value < displayedValue)
        {
            displayedValue -= Time.deltaTime * rate;
            displayedValue = Mathf.Max(displayedValue, value);
            doupdate = true;
        }
        string newText = ((int)displayedValue).ToString();
        if (doupdate)
        {
            foreach (MeterDisplay d in meters)
            {
                d.SetText(newText);
                d.IssueUpdate();
            }

            HexControl.instance.UpdateEnergyCursor(displayedValue);
        }
    }

    public void IssueWarning()
    {
        foreach (MeterDisplay d in meters)
        {
            d.IssueWarning();
        }
    }

    /// <summary>
    /// Setting the target also refreshes each display's timeout, even if the value is unchanged.
    /// </summary>
    public void SetValue(int v)
    {
        value = v;
        foreach (MeterDisplay d in meters)
        {
            d.IssueUpdate();
        }
    }

}
