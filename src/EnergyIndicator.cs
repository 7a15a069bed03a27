using UnityEngine;

using UnityEngine.UI;

public class EnergyIndicator : MonoBehaviour {

	public Text numberText;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
		numberText.text = HexControl.instance.currentEnergy.ToString ();
	}
}
