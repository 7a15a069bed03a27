using System;

// Difficulty factors by stage and level within the stage; HexControl scales spawn rate and
// approach speed by them.
[Serializable]
public class DifTweak {

	[Serializable]
	public class Stage {
		public float[] levels;
	}

	public Stage[] stages;

	public float GetDifTweak(int stage, int levelInStage) {
		return stages [stage].levels [levelInStage];
	}
}
