/*
 * Each frame, sets the mesh's material to the loaded "powered" or "unpowered" material, depending
 * on the parent PowerUnit's powered state.
 */
using UnityEngine;

public class PowerIndicator : MonoBehaviour
{
    PowerUnit powerUnit;

    private Material poweredMaterial;
    private Material unpoweredMaterial;

    // Use this for initialization
    void Start ()
    {
        // The indicator must sit on or below a PowerUnit; Update reads it every frame.
        powerUnit = GetComponentInParent<PowerUnit>();

        poweredMaterial = Resources.Load("Materials/powered") as Material;
        unpoweredMaterial = Resources.Load("Materials/unpowered") as Material;
    }
	
	// Update is called once per frame
	void Update ()
    {
	    // Because powered also accepts the previous frame, the indicator does not flicker when
	    // update order delays propagation.
	    if(powerUnit.powered)
        {
            gameObject.GetComponent<MeshRenderer>().material = poweredMaterial;
        } else
        {
            gameObject.GetComponent<MeshRenderer>().material = unpoweredMaterial;
        }
	}
}
