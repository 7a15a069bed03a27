/*
 * Runs a one-shot charge effect. Particle systems found by tag are driven through three emission
 * curves over duration. After a delay, charge is added to HexControl one unit at a time, and the
 * charge systems are destroyed. doingEffect is true only while emissions run, and finished is set
 * when the coroutine ends. DoEffect starts a new coroutine on every call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleControler : MonoBehaviour {

	[System.NonSerialized]
	public bool doingEffect;
	public float duration = 5f;

	public float addChargeDelay = 2f;
	public float addChargeDuration = 2;

	public AnimationCurve emissionCurve;
	public AnimationCurve emissionCurve2;
	public AnimationCurve emissionCurve3;

	public bool finished;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	public void DoEffect(){
		StartCoroutine (DoEffectCR ());
	}

	List<ParticleSystem> GetListOfPS(string tag){
		
		List<ParticleSystem> pss = new List<ParticleSystem> ();
		GameObject[] gos = GameObject.FindGameObjectsWithTag (tag);
		foreach (GameObject go in gos) {
			pss.Add (go.GetComponent<ParticleSystem> ());
		}

		return pss;
	}

	IEnumerator DoEffectCR(){

		doingEffect = true;
		List<ParticleSystem> pss = GetListOfPS ("ChargePS");
		List<ParticleSystem> pssShards = GetListOfPS ("ShardsPS");
		List<ParticleSystem> pssGlow = GetListOfPS ("PointsPS");

		foreach (ParticleSystem ps in pss) {
			ps.gameObject.transform.SetParent (this.transform);
			// Each charge system is reparented and aimed along its negated, normalized world
			// position, so it faces the world origin.
			ps.gameObject.transform.rotation = Quaternion.LookRotation (-ps.gameObject.transform.position.normalized);
		}

		MyUtil.Progress p = new MyUtil.Progress (duration);

		bool started = false;

		// One limit scales all three curves so that many charge systems share a fixed budget: a
		// cap of 4 with 8 systems gives 0.5, and with 2 systems it stays at 1. With zero systems,
		// a positive cap divides to infinity, which Min clamps to 1.
		float emissionLimit = Mathf.Min (1, ((float)HexControl.instance.maxFullEmissionChargeSystems / (float)pss.Count));
		while(!p.finished){

			float emissionVal = emissionCurve.Evaluate (p.fraction) * emissionLimit * 0.1f;
			float emissionVal2 = emissionCurve2.Evaluate (p.fraction) * emissionLimit;
			float emissionVal3 = emissionCurve3.Evaluate (p.fraction) * emissionLimit;

			foreach (ParticleSystem ps in pss) {
				ps.emissionRate = emissionVal;
			}

			foreach (ParticleSystem ps in pssShards) {
				ps.emissionRate = emissionVal2;
			}

			foreach (ParticleSystem ps in pssGlow) {
				ps.emissionRate = emissionVal3;
			}

			if (emissionVal > 0) {
				started = true;
			}
			// The loop ends early once the first curve has gone above zero and dropped back to
			// zero, which skips the rest of duration.
			if(emissionVal <= 0 && started) {
				break;
			}

			yield return null;
		}

		doingEffect = false;

		AudioSource asrc = null;
		// The charge-up sound plays only when charge is not already full; otherwise asrc stays
		// null and nothing is faded later.
		if (!HexControl.instance.ChargeFull ()) {


			asrc = HexControl.instance.PlaySoundEffect (HexControl.instance.clip_charge_up, 1f, 1f);
		}




		yield return new WaitForSeconds (addChargeDelay);
		HexControl.instance.SetCursorHidden (false, false);

		// Adds ten units per charge system spread over addChargeDuration: 3 systems give 30 units,
		// about 0.067 s apart at 2 s. Clearing asrc after the first failed add makes the fade
		// happen only once.
		int toAdd = pss.Count * 10;
		float delay = addChargeDuration / (float)toAdd;
		for(int C = 0; C < toAdd; C++){
			bool added =	HexControl.instance.AddCharge (1);


			if (!added && asrc) {
				HexControl.instance.FadeClipOut (asrc, 0.5f);
				asrc = null;
			}
				yield return new WaitForSeconds (delay);
		}

		foreach (ParticleSystem ps in pss) {
			Destroy (ps.gameObject);
		}

		finished = true;

	}

}
