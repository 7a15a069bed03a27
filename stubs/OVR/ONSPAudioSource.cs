// Stand-in for the Oculus spatializer's audio source component (ONSPAudioSource): whether the
// source it sits beside is spatialized.
using UnityEngine;

public class ONSPAudioSource : MonoBehaviour
{
	[SerializeField]
	bool enableSpatialization = true;

	public bool EnableSpatialization
	{
		get { return enableSpatialization; }
		set { enableSpatialization = value; }
	}
}
