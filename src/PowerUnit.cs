/*
 * Spreads power through a graph. Each source pushes the current frame number to its connections
 * every frame, and each unit stamps that number and forwards it.
 */
using UnityEngine;

public class PowerUnit : MonoBehaviour
{
    public bool powerSource;

    public PowerUnit[] connections;

    protected int lastFramePowered = -1;

    void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
        if (powerSource)
        {
            receivePower(Time.frameCount);

        }
    }

    public virtual void receivePower(int powerIndex)
    {
        // The frame stamp stops a second visit in the same frame, so cycles in connections do not
        // recurse forever.
        if (lastFramePowered == powerIndex)
            return;

        lastFramePowered = powerIndex;

        foreach (PowerUnit pu in connections)
        {
            pu.receivePower(powerIndex);
        }
    }

    public bool powered
    {
        // True if power arrived this frame or the previous one. For example, at frame 100 a stamp
        // of 99 counts, but 98 does not.
        get { return (lastFramePowered >= Time.frameCount - 1); }
    }
    

}
