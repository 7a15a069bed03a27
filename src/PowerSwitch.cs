/*
 * A PowerUnit that a click toggles on and off. It always records power it receives, but passes it
 * on to its connections only while on.
 */
using UnityEngine;

public class PowerSwitch : PowerUnit
{
    public bool on;


    GameObject onObject;
    GameObject offObject;

	// Use this for initialization
	void Start ()
    {
	    onObject = transform.Find("on").gameObject;
	    offObject = transform.Find("off").gameObject;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Shows the "on" or "off" child to match the state; both must exist under this object for
        // Start to find them.
        onObject.SetActive(on);
        offObject.SetActive(!on);
    }

    public override void receivePower(int powerIndex)
    {
        if (lastFramePowered == powerIndex)
            return;

        // The stamp is recorded even when the switch is off, so the switch itself reads as powered
        // while its connections do not.
        lastFramePowered = powerIndex;

        if (on)
        {
            foreach (PowerUnit pu in connections)
            {
                pu.receivePower(powerIndex);
            }
        }
    }

    public void OnClick()
    {
        on = !on;
    }

    
}
