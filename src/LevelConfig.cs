using UnityEngine;

/// <summary>
/// Per-level Inspector settings; only the colour count is defined.
/// </summary>
public class LevelConfig : MonoBehaviour {
    // Level definition structure

    [System.Serializable]
    public class Level {
        public int numColors;
    }
	
    public Level[] levels;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
