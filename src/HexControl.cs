using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using UnityEngine.Audio;


public class HexControl : MonoBehaviour {
	/// <summary>
	/// The integer value of each member is used as an index into powerUps, powerUpCounts and the
	/// AppState powerupUsed and powerupRemindSeenThisSession arrays, so member order must match
	/// those arrays.
	/// </summary>
	public enum PowerUpType
	{
		Bomb,
		Twist,
		Freeze,
		Laser,
		EMP,
		Foo
	}

	/// <summary>
	/// Sizes powerUpCounts and bounds the loop that finds a stage's new power-up in
	/// LevelAnnouncementsCoroutine; it equals the six PowerUpType members.
	/// </summary>
	public static int numPowerUpTypes = 6;
	public float tweak;

	[NonSerialized] public InputLogger inputLogger;

	/// <summary>
	/// Random seed applied in Start whenever pauseAfterTime is non-zero, so runs that pause after a
	/// set time draw the same random sequence.
	/// </summary>
	public static int seedForRecordings = 42;

	[Header("Stable")]
	public OVRCameraRig cameraRig;
	public OVRGazePointer gazePointer;

	[Header("Basic")]
	public bool malibuActive = true;
	public AnimationCurve popCurve;
	/// <summary>
	/// Degrees of controller roll that trigger one piece rotation in ProcessMalibuControls.
	/// </summary>
	public float malibuRotateStep = 60;
	/// <summary>
	/// Fraction of the gap between smoothed and measured controller rotation still left after one
	/// second. GetControllerQuat uses it as the base of Mathf.Pow, so smaller values track faster.
	/// </summary>
	public float malibuSmoothCoef = 0.75f;
	public int monoLayer;
	public int monoLayerGazeable;
	public int layerGazeable;
	public int monoQuadLayer;
	public int particlesLayer;
	/// <summary>
	/// The grid is numColumns cells around the cylinder by numRows high. The neighbour rules need
	/// an even column count so that parity alternates across the wrap, and the PrespawnCells
	/// layouts assume 30 columns by 6 rows.
	/// </summary>
	public int numRows = 6;
	public int numColumns = 30;
	public float flipOverDuration = 2.43f;
	public Vector3 powerUpOffset;
	public int newStageEnergy = 50;
	public int currentEnergy;
	/// <summary>
	/// Seconds a held piece may be carried before DoDestruct removes it, when pieceTimeoutEnabled
	/// is set. It is also the span over which GetShakeQuat reads vibrateCurve, and infinite mode
	/// replaces it in Start.
	/// </summary>
	public float pieceTimeoutPeriod = 7.0f;
	public bool pieceTimeoutEnabled = false;
	/// <summary>
	/// With spawnBehind, BlastAll refills each blasted cell with probability prespawnFullness times
	/// this value.
	/// </summary>
	public float blastFullnessModifier = 0.3f;
	/// <summary>
	/// Lower bound, as a fraction of the normal start distance, for refilled floaters. The actual
	/// factor is uniform between this value and 1.
	/// </summary>
	public float blastRefillMinDistance = 0.3f;
	public Sprite infiniteModeSprite;
	int infiniteLineCount = 0;
	int infiniteScore = 0;
	/// <summary>
	/// Spawn and approach multiplier reached when the board is full. Update lerps toward it once
	/// fewer than infiniteModeSpeedUpStart cells are free.
	/// </summary>
	public float infiniteModeSpeedUp;
	public int infiniteModeSpeedUpStart;

	static int clearPanelCount = 0;

	/// <summary>
	/// Divides the LevelCoroutine wait. Update sets it on every frame, and it stays at 1 until the
	/// board is nearly full.
	/// </summary>
	[HideInInspector] public float spawnApproachSpeedUpFactor = 1.0f;
	[Header ("Infinite")]
	public float infiniteStartSpawnInterval = 0.1f;
	public float infiniteStartApproachSpeed = 2.0f;
	public int infiniteModeChargePerCell = 5;
	/// <summary>
	/// OnLineMade raises this to the infinite line count: the spawn interval is divided by
	/// infinitePower^n and the approach speed is multiplied by it.
	/// </summary>
	public float infinitePower = 1.05f; // e^ 1/20
	public int infiniteNumColors = 5;
	public float infiniteModePieceTimeoutPeriod = 3;
	public float rotatePreludeScale = 1;
	public float fadeOutTime = 0.1f;

	[Header("Tutorial")]
	public TextMessageSystem textMessageSystem;
	/// <summary>
	/// The only floater SelectFloater accepts while tutorial is true.
	/// </summary>
	public HexFloater selectableFloater;
	/// <summary>
	/// The cell OnSelect requires for a drop during the tutorial, together with allowedToPlace.
	/// </summary>
	public Vector2 allowedPlacePosition;
	public bool allowedToPlace;
	/// <summary>
	/// Set through SetCursorHidden. While it is true and the game is not paused, UpdateCursors
	/// hides every cursor.
	/// </summary>
	public bool hideCursor;
	/// <summary>
	/// Board fraction above which PostAddCellChecks suggests a blast in the first two stages.
	/// </summary>
	public float helpPercentage;

	[Header ("UI")]
	public int longLineMessageTrigger;
	public GameObject hexGrid;
	public HexGridAnimator hexGridMesh;
	/// <summary>
	/// When false, one touch can rotate a held piece only once (see CanRotateThisTouch).
	/// </summary>
	public bool allowMultipleRotates;
	public float zoomSpeed;
	public AnimationCurve bumpCurve;
	public AnimationCurve bumpCurveLose;
	public AnimationCurve whiteOutCurve;
	public GameObject MenuPanel;
	public GameObject MenuPanelPivot;
	public Text MessageText;
	public SwipeControl swipeControl;
	public OVRScreenFade2 fader;
	public GameObject gantry;
	public GameObject textMessageAnchor;
	public GameObject overlaysAnchor;
	public Transform messageSystemPivot;
	public Transform controlPanelPivot;
	public GameObject crosshairPrefab;
	public GameObject whiteOutQuad;
	/// <summary>
	/// Each entry needs a Text component, which Start colours red in hard mode.
	/// </summary>
	public GameObject[] thingsToMakeRed;

	public Text energyCounter;
	public InterestingMeter energyCounterHud;
	public Text levelCounter;
	public Text levelLabel;
	/// <summary>
	/// Clamp for the height of a carried piece in MakeOnGridPos.
	/// </summary>
	public float maxLookY;

	/// <summary>
	/// ShowSystemMap indexes this by the stage of the level just finished, so it needs one entry
	/// per stage.
	/// </summary>
	public GameObject[] planetMapPrefabs;
	public GameObject planetMapPrefab;
	public Color interLevelFadeColor;

	/// <summary>
	/// Set in the constructor and again in Start. TempEffect and several methods here reach the
	/// game through it, so the last HexControl constructed owns the reference.
	/// </summary>
	public static HexControl instance;

	[Header ("Cheats")]
	public bool allRed;
	public bool piecePlacingMode;
	public int piecePlacingColor;
	/// <summary>
	/// Any positive value replaces every line's energy-cell probability in GetPowerUpProb.
	/// </summary>
	[Tooltip ("Should be zero for final build")]
	public float powerUpProbOverride;
	public bool powerUpCheat;
	public bool doTestRoutine;
	/// <summary>
	/// When non-zero, Start fixes the random seed, and Update sets timeScale to 0 once this many
	/// seconds have passed since the scene loaded.
	/// </summary>
	public int pauseAfterTime;
	public bool preventLines;
	public bool preventSpawn;
	public bool dontAdvanceLevel;
	public bool winGameThisTime;
	public bool oneLineCheat;

	[Header ("VFX")]
	public GameObject flashAwayPrefab;
	public GameObject streakPrefab;
	public GameObject earth;
	public GameObject[] lasers;
	public GameObject laserEffect;
	public float destructEffectAngle = 30;
	public float centerMessageAfterTime = 10;
	/// <summary>
	/// Skybox tint per stage, indexed by currentStage, so it needs one entry per stage.
	/// </summary>
	public Color[] zoneColors;
	int intialCameraLayerMask;
	public int maxFullEmissionChargeSystems;

	public bool alwaysHideCursor;

	/// <summary>
	/// Set by GameCompleteCoroutine; it blocks the Escape menu shortcut during the ending.
	/// </summary>
	[NonSerialized] public bool doingEnding = false;

	/// <summary>
	/// IsActive is polled by LevelCoroutine for freeze, by OnRotate for twist, by CanPickAndPlace
	/// and UpdateCursors for drill, and by UpdateCursors for EMP, whose blast comes from EMP_CR.
	/// </summary>
	[Header("Effects")]
	public TempEffect freezeEffect;
	public TempEffect twistEffect;
	public TempEffect drillEffect;
	public TempEffect EMPEffect;

	[Header("Audio")]
	public float flashSampleTime;
	/// <summary>
	/// Sample position in winSource at which WinEffectCoroutine flashes the tiles. flashSampleTime
	/// plays the same role for the clip_complete source.
	/// </summary>
	public float flash2SampleTime;
	public float delayWinMusic;
	public bool noMusic;

	/// <summary>
	/// Pool used round-robin by PlaySoundEffect, and each entry needs an ONSPAudioSource. A new
	/// sound takes over the next source in the cycle and stops whatever it was playing.
	/// </summary>
	public AudioSource[] audioSources;

	public AudioClip clip_tutorial_piece;
	public AudioClip clip_tutorial_piece_flash;
	public AudioClip clip_select;
	public AudioClip clip_place;
	public AudioClip clip_nope_place;
	public AudioClip clip_nope_powerup;
	public AudioClip clip_nope_badplacement;
	public AudioClip clip_complete;
	public AudioClip clip_linebutnotwin;
	public AudioClip clip_restart;
	public AudioClip clip_useBomb;
	public AudioClip clip_useFreeze;
	public AudioClip clip_unFreeze;
	public AudioClip clip_gridOn;
	public AudioClip clip_drill;
	public AudioClip clip_destruct;
	public AudioClip clip_nope_rotate;
	public AudioClip clip_nope_rotate_more;
	public AudioClip clip_panel_appear;
	public AudioClip clip_map_text_appear;
	public AudioClip clip_tap_to_continue;
	public AudioClip clip_charge_up;

	public AudioMixerGroup spatializedEffectGroup;
	public AudioMixerGroup textAwayEffectGroup;
	public AudioMixerGroup effectGroup;

	public AudioSource musicSource;
	public AudioSource winSource;

	/// <summary>
	/// Global level index across all stages, from 0 to GetLastLevel. The stage and the level within
	/// the stage are derived from it.
	/// </summary>
	int currentLevel;
	public bool infiniteMode;
	/// <summary>
	/// stage * 8 + level within the stage. It is the x value of the prespawnFullness and
	/// singlePieceProb curves (see CalculateLegacyLevel).
	/// </summary>
	int legacylevel;

	/// <summary>
	/// Set in Start from gridRadius: the arc length of one column, the hex edge length (two thirds
	/// of that arc) and the row height (edge times root 3).
	/// </summary>
	float longitudeStepSize;
	float latitudeStepSize;
	float edgeLength;
	/// <summary>
	/// Set by OnLineNotPossible so that PostAddCellChecks runs its stuck checks before the board is
	/// full. UpdateLevel clears it.
	/// </summary>
	bool lineNotPossible;
	/// <summary>
	/// Largest same-colour group, in cells, found by CheckForLine since the last ClearPanel or
	/// BlastAll.
	/// </summary>
	int currentLongestLine;
	
	[Header("Prefabs")]
	public GameObject floaterPrefab;
	/// <summary>
	/// AssignPowerUp only ever instantiates index 0.
	/// </summary>
	public GameObject[] energyCellPrefabs;
	/// <summary>
	/// Filled from Resources in SetupPrefabs and indexed by colour, so tile colours must stay below
	/// 6.
	/// </summary>
	public GameObject[] TilePrefabs;

	[Header ("Materials")]
	public Material gridMaterialDef;
	public Material gridMaterialEnding;
	public Material hexMaterial;
	public Material hexMaterialFlash;
	public Material hexMaterialLose;
	public Material whiteOutMaterial;
	Material SkyBoxMaterial;
	Material EarthMaterial;

	[Header ("Cursors")]
	public GameObject defaultCursor;
	public GameObject eneryCursor;
	public GameObject twistCursor;
	public GameObject drillCursor;
	public GameObject empCursor;
	public GameObject hudCursor;
	/// <summary>
	/// Indexed 0 to 3 by remaining line count in UpdateCursors, so it needs four entries.
	/// </summary>
	public Texture[] defaultCursorTextures;

	/// <summary>
	/// Evaluated at legacylevel to give the chance that a new piece has a single segment.
	/// </summary>
	[Header ("Difficulty Curves + Power Ups")]
	public AnimationCurve singlePieceProb;
	/// <summary>
	/// Evaluated at legacylevel: the fraction of the approach path filled with floaters at level
	/// start, and the base refill chance after a bomb.
	/// </summary>
	public AnimationCurve prespawnFullness;
	/// <summary>
	/// GetNumColorsForLevel walks these in order and stops at the first entry above the level, so
	/// entries must be sorted by ascending level.
	/// </summary>
	public ColorLevel[] colorLevels;
	/// <summary>
	/// Line target per stage, indexed by stage.
	/// </summary>
	public int[] numLineStages;
	public static float root3 = 1.7320508F;

	/// <summary>
	/// Supplies the base difficulty for a stage and a level within it, which is then scaled into
	/// spawn rate and approach speed.
	/// </summary>
	public DifTweak difTweak;

	/// <summary>
	/// From level onward, num colours are in use until a later entry takes over.
	/// </summary>
	[Serializable]public struct ColorLevel
	{
		public int level;
		public int num;
	}

	// should be parallel to PowerUpType enum
	[Serializable]public struct PowerUpData
	{
		public string name;
		public float prob;
		public int cost;
		public int enableStage;
	}
	/// <summary>
	/// Indexed by PowerUpType. cost is the energy spent, enableStage is the first stage where the
	/// power-up is unlocked, and prob is the per-tile energy-cell chance read by GetPowerUpProb
	/// using a tile colour as the index.
	/// </summary>
	public PowerUpData[] powerUps;

	/// <summary>
	/// HM1 and HM2 are passed as the start and end values to ModifyForHardMode.
	/// </summary>
	static float HM1 = 4;
	static float HM2 = 1.26F;
	/// <summary>
	/// One multiplier per stage, seven entries for numStages. ModifyForHardMode reads entry
	/// [stage], so stage must be 0 to 6.
	/// </summary>
	static float[] HMMods = {4, 3, 2.3F, 2.1F, 1.9F, 1.6F, 1.52F};
	/// <summary>
	/// The result is v times the stage's multiplier: stage 0 quadruples it and stage 6 multiplies
	/// it by 1.52.
	/// </summary>
	float ModifyForHardMode(float v, float start, float end, int stage)
	{
		return v * HMMods[stage];
	}
	/// <summary>
	/// The spawn-rate and approach-speed variants pass the same HM1 and HM2 and therefore give the
	/// same factor.
	/// </summary>
	float ModifySRForHardMode(float r, int stage)
	{
		return ModifyForHardMode(r, HM1, HM2, stage);
	}
	float ModifyASForHardMode(float r, int stage)
	{
		return ModifyForHardMode(r, HM1, HM2, stage);
	}

	public static int numStages = 7;

	/// <summary>
	/// Levels per stage: 3, 5, 6, 7, 7, 8, 8 make 44 levels, indices 0 to 43. Stage starts are 0,
	/// 3, 8, 14, 21, 28 and 36.
	/// </summary>
	static int[] levelsPerStageArray = {3, 5, 6, 7, 7, 8, 8};

	/// <summary>
	/// Recomputed from currentLevel on each read, so it changes as soon as currentLevel is
	/// incremented.
	/// </summary>
	public int currentStage
	{
		get
		{
			return GetStageFromLevel (currentLevel);
		}
		
	}

	/// <summary>
	/// Cache for GetStageFromLevel. Only the fall-through case past the final stage writes it, so
	/// in-range levels are recomputed on every call.
	/// </summary>
	static int GetStageFromLevel_lastLevelParam = -1;
	static int GetStageFromLevel_lastResult = -1;
	/// <summary>
	/// Adds stage sizes until the running total passes the level: level 10 passes at total 14,
	/// giving stage 2. Levels 44 and above fall through and return numStages (7).
	/// </summary>
	static int GetStageFromLevel(int currentLevel)
	{
		if (currentLevel == GetStageFromLevel_lastLevelParam)
			return GetStageFromLevel_lastResult;

		int total = 0;
		int i = 0;
		for (; i < numStages; i++)
		{
			total += levelsPerStageArray[i];
			if (currentLevel < total)
				return i;
		}

		GetStageFromLevel_lastLevelParam = currentLevel;
		GetStageFromLevel_lastResult = i;
		return i;
	}

	/// <summary>
	/// The first level of stage 7, which does not exist, minus one: 44 - 1 = 43.
	/// </summary>
	static int GetLastLevel()
	{
		return GetFirstLevelOfStage(numStages) - 1;
	}

	/// <summary>
	/// Sum of the sizes of the stages before p; stage 2 starts at 3 + 5 = 8.
	/// </summary>
	internal static int GetFirstLevelOfStage(int p)
	{
		int total = 0;
		for (int i = 0; i < p; i++)
		{
			total += levelsPerStageArray[i];
		}
		return total;
	}

	/// <summary>
	/// Offset of a level from the first level of its stage: level 10 gives 10 - 8 = 2. Levels past
	/// the end return 0.
	/// </summary>
	static int GetLevelWithinStage(int target_level)
	{
		int total = 0;
		int i = 0;
		int old_total = 0;
		for (; i < numStages; i++)
		{
			total += levelsPerStageArray[i];
			if (target_level < total)
				return target_level - old_total;
			old_total = total;
		}

		return 0;
	}
		
	/// <summary>
	/// Stage size minus the offset within the stage. Stage 1 at level 7 gives 5 - 4 = 1, which is
	/// the last-region case in ShowSystemMap.
	/// </summary>
	static int LevelsLeftInStage(int stage, int level)
	{
		return levelsPerStageArray[stage] - GetLevelWithinStage (level);
	}

	/// <summary>
	/// The base difficulty is multiplied by 3.1 and divided by the square root of the line count,
	/// so a four-line stage spawns half as often as a one-line stage at the same difficulty. Hard
	/// mode multiplies by the stage's HMMods entry. The experiment flag moves 15 percent of the way
	/// toward that value, so stage 0 gives 1.45 times the base. UpdateLevel takes the reciprocal as
	/// spawnInterval.
	/// </summary>
	public float GetSpawnRateForLevel(int currentStage, int levelInStage, bool hardmode)
	{
		int numLines = GetNumLinesForStage(currentStage);
		float dif = difTweak.GetDifTweak(currentStage, levelInStage) * 3.1f / Mathf.Sqrt(numLines);
		if (hardmode) {
			dif = ModifySRForHardMode(dif, currentStage);
		} else if (AppState.instance.experimentMoreDifficult) {
			dif = Mathf.Lerp(dif, ModifySRForHardMode(dif, currentStage), 0.15F);
		}
		return dif;
	}

	/// <summary>
	/// Same scaling as the spawn rate but without the 3.1 factor. In stage 0, every level after the
	/// first is halved unless hard mode is on.
	/// </summary>
	public float GetApproachSpeedForLevel(int currentStage, int levelInStage, bool hardmode)
	{
		int numLines = GetNumLinesForStage(currentStage);
		float speed = difTweak.GetDifTweak(currentStage, levelInStage) / Mathf.Sqrt(numLines);
		if (currentStage == 0 && levelInStage != 0 && !hardmode) {
			speed *= 0.5f;
		}
		if (hardmode) {
			speed = ModifyASForHardMode(speed, currentStage);
		} else if (AppState.instance.experimentMoreDifficult) {
			speed = Mathf.Lerp(speed, ModifyASForHardMode(speed, currentStage), 0.15F);
		}
		return speed;
	}
	
	/// <summary>
	/// The final stage always uses five colours. Otherwise the count starts at three and takes num
	/// from each colorLevels entry whose level is at or below the given level. With entries {2,4}
	/// and {5,5}, level 3 gets 4.
	/// </summary>
	public int GetNumColorsForLevel(int level)
	{
		if (GetStageFromLevel(level) >= numStages - 1)
			return 5;
		
		int num = 3;
		foreach(ColorLevel lvl in colorLevels)
		{
			if(lvl.level > level)
				break;
			
			num = lvl.num;
		}
		return num;
	}
	
	/// <summary>
	/// Infinite mode and the one-line cheat force a single line; otherwise the stage's
	/// numLineStages entry is used.
	/// </summary>
	public int GetNumLinesForLevel(int level)
	{
		if (infiniteMode)
			return 1;

		if (oneLineCheat)
			return 1;

		return numLineStages[GetStageFromLevel(level)];
	}

	public int GetNumLinesForStage(int stage)
	{
		return numLineStages[stage];
	}

	/// <summary>
	/// Appends one CSV row per level: global index, a 0 or 0.1 marker alternating by stage, spawn
	/// rate, approach speed and line count.
	/// </summary>
	void DumpDiffsForMode(bool hard, ref string ss)
	{
		int levelIndex = 0;
		for (int stage = 0; stage < numStages; stage++)
		{
			int levels = levelsPerStageArray[stage];
			for (int level = 0; level < levels; level++)
			{
				float rate = GetSpawnRateForLevel(stage, level, hard);
				float speed = GetApproachSpeedForLevel(stage, level, hard);
				int lines = numLineStages[stage];
				ss += levelIndex + ";" + 0.1f * (stage % 2) + ";" + rate + ";" + speed + ";" + lines + "\n";
				levelIndex++;
			}
		}
	}

	/// <summary>
	/// Writes the normal-mode rows followed by the hard-mode rows to a fixed local file. The level
	/// index restarts at 0 for the hard set.
	/// </summary>
	[ContextMenu("Dump difficulty")]
	public void DumpDiffs()
	{
		string csv = string.Empty;
		DumpDiffsForMode(false, ref csv);
		DumpDiffsForMode(true, ref csv);
		File.WriteAllText("c:\\tmp\\difs.csv", csv);
	}

	[ContextMenu("Remove legacy level curve")]
	public void RemoveLegacy()
	{
		Debug.Log("Commented out for safety");
	}
	
	/// <summary>
	/// Lines needed to finish the level. UpdateLevel sets it, and OnLineMade, PostAddCellChecks and
	/// UpdateCursors read it.
	/// </summary>
	[HideInInspector] public int currentLineTarget = 3;
	
	/// <summary>
	/// Completed lines, each an array of cell positions. A bomb empties it, so lines made before a
	/// bomb stop counting toward the target.
	/// </summary>
	List<Vector2[]> linesMadeThisLevel = new List<Vector2[]>();
	public bool tutorial = true;

	/// <summary>
	/// Sizes the per-colour array in FindCompleteLines, so every placed colour index must be below
	/// it.
	/// </summary>
	[HideInInspector] public int numColors = 3;
	/// <summary>
	/// Minimum number of energy cells awarded per completed line, set by UpdateLevel from the
	/// level.
	/// </summary>
	int currentPowerUpMin = 1;

	[HideInInspector] public float streakSpeed = 1;
	public float turnTime = 0.7f;
	public float turnThreshold = 40;

	/// <summary>
	/// Seconds between spawns, before division by spawnApproachSpeedUpFactor; set by UpdateLevel
	/// and OnLineMade.
	/// </summary>
	[HideInInspector] public float spawnInterval = 0.2f;
	[HideInInspector] public float approachSpeed = 1f;
	
	public RenderTextureFormat textureFormat = RenderTextureFormat.Default;
	public int depthBits = 24;
	public int antiAliasingSamples = 1;
	
	/// <summary>
	/// A 180-degree yaw applied between the controller yaw and the piece's own rotation while a
	/// piece is carried.
	/// </summary>
	Quaternion flip = Quaternion.Euler (new Vector3(0, 180, 0));

	public float radius = 1;

	OVRInput.Controller controller = OVRInput.Controller.RTouch;


	Quaternion smoothedQuat = Quaternion.identity;

	public OVRInput.Button malibuTrigger = OVRInput.Button.PrimaryIndexTrigger;
	float menuHiddenTime = -1;

	private OVRInput.Button rotationButton = OVRInput.Button.PrimaryTouchpad;

	//used to introduce offsets based on where you are, when holding a polyomino
	Vector3 selectedOffset;
	Quaternion selectedQuaternion;
	float selectedDistance;
	float selectedTime;

	/// <summary>
	/// Count of CellMap cells with occupied set. AddCell raises it only for a cell that was free,
	/// and every blast or drill lowers it, so it must change together with the cell flags. It is
	/// compared with numColumns * numRows for the full-board checks.
	/// </summary>
	[NonSerialized] public int occupiedCells = 0;
	/// <summary>
	/// Placed tile objects, destroyed by ClearPanel.
	/// </summary>
	List<GameObject> cellsObjects = new List<GameObject>();
	
	/// <summary>
	/// State of one grid cell. occupied marks a placed tile; used marks a tile in a completed line,
	/// which line searches skip and drills and EMPs leave alone. visited is scratch space for the
	/// searches and is cleared before or after each. prespawned marks cells targeted by scripted
	/// level pieces, which BlastAll spares, and floaters lists the pieces heading for the cell.
	/// </summary>
	public class CellInfo
	{
		public bool occupied = false;
		public bool visited = false;
		public bool possibleProcessed = false;
		public bool used = false;
		public bool reachedBottom = false;
		public bool reachedTop = false;
		public bool prespawned = false;
		
		public int color;
		public int probableColor;
		
		
		public GameObject cellObject;
		public List<HexFloater> floaters = new List<HexFloater>();
		
		public CellInfo(int x, int y)
		{

		}
		
		/// <summary>
		/// Clears the occupancy flags but not color, probableColor or cellObject; callers reset
		/// those themselves.
		/// </summary>
		public void SetUnoccupied()
		{
			occupied = false; used = false; reachedBottom = false; reachedTop = false; prespawned = false;
		}
		
		/// <summary>
		/// A tile continues a line only if it is placed, has the colour and is not already part of
		/// a completed line.
		/// </summary>
		public bool Matches(int p_color)
		{
			return occupied && (color == p_color) && !used;
		}
	}
	
	/// <summary>
	/// Indexed [column, row]. Start builds it except in level select, where it stays null.
	/// </summary>
	public CellInfo[,] CellMap;
	/// <summary>
	/// currentX and currentY give the cell under the carried piece, which is the drop target.
	/// cursorX and cursorY give the cell under the pointer, used for pick-up and drilling; a
	/// cursorY outside 0 to numRows-1 means the pointer is off the board.
	/// </summary>
	int currentX;
	int currentY;
	int cursorX;
	int cursorY;

	public Camera srcCam;
	public bool createDepthTexture;
		
	public RenderTexture renderTex;
		
	Camera monoCamera;

	public GameObject selectLevelPrefab;

	/// <summary>
	/// Timed power-up state. startTime -1 means never activated. The effect is active for duration
	/// seconds after Activate, or while activeOverride is set.
	/// </summary>
	[Serializable] public class TempEffect
	{
		public float duration;

		public AudioClip startSound;
		public AudioClip endSound;
		
		public bool activeOverride;
		public bool used;
		
		float startTime = -1;
		bool activeLastFrame;
		
		public void Activate()
		{
			startTime = Time.time;
			used = false;
			instance.PlaySoundEffect(startSound);
			instance.UpdateCursors ();
		}
		
		public bool IsActive()
		{
			return (startTime > 0 && (Time.time - startTime) < duration) || activeOverride;
		}
		
		public float elapsed
		{
			get
			{
				return Time.time - startTime;
			}
		}
		
		/// <summary>
		/// Edge detector: returns true on the first call after the effect goes from active to
		/// inactive, and then plays endSound and refreshes the cursors. It must be called every
		/// frame, which Update does for freeze, twist and drill.
		/// </summary>
		public bool hasStopped()
		{
			bool ret = startTime > 0 && !IsActive() && activeLastFrame;
			
			activeLastFrame = IsActive ();
			
			if (ret) { 
				instance.PlaySoundEffect(endSound);
				instance.UpdateCursors ();
			}
			return ret;
		}
		
		/// <summary>
		/// Returns to the never-activated state. hasStopped then stays false, so no end sound
		/// plays.
		/// </summary>
		public void Reset()
		{
			startTime = -1;
			used = false;
			instance.UpdateCursors ();
		}
	}
	
	/// <summary>
	/// Sets the static instance as soon as the component object is constructed; Start sets it
	/// again.
	/// </summary>
	HexControl()
	{
		instance = this;
	}

	void Start () {
		// Decides between controller and head input before anything reads malibuActive.
		UpdateEventSystemPointer ();

		SetNormalClockLevels ();

		// Works on a copy of the skybox material, so tint and exposure changes leave the shared
		// asset unchanged.
		SkyBoxMaterial = Instantiate(RenderSettings.skybox);
		RenderSettings.skybox = SkyBoxMaterial;

		if (AppState.instance.hardModeActive) {
			foreach (GameObject o in thingsToMakeRed) {
				o.GetComponent<Text> ().color = Color.red;
			}
		}

		// Saved culling mask, which SummonMenu narrows and HideMenu restores.
		intialCameraLayerMask = Camera.main.cullingMask;
		
		EarthMaterial = MyUtil.InstantiateMaterial(earth.GetComponent<MeshRenderer>());
		
		if(pauseAfterTime != 0)
            UnityEngine.Random.seed = seedForRecordings;

        SetupMonoRendering();
        SetupPrefabs();

        // AppState carries the level, mode and menu choices across scene reloads; LoadStage,
        // MenuItem_Reload and MenuItem_MainMenu set them before calling Restart.
        currentLevel = AppState.instance.levelToLoad;
		infiniteMode = AppState.instance.infiniteMode;
		if (infiniteMode) {
			AppState.instance.SetInfModeTried();
			pieceTimeoutPeriod = infiniteModePieceTimeoutPeriod;
			levelLabel.text = "SCORE:";
		}
		CalculateLegacyLevel ();
		hexMaterial.SetFloat("saturation", 0);

		// Level select stops here, so CellMap, the grid geometry and the spawn coroutine are never
		// set up in that mode and grid methods must not run.
		if (AppState.instance.levelSelect) {
			SetupLevelSelect ();
			return;
		}
		// The tint needs currentStage, which depends on the currentLevel read above.
		SkyBoxMaterial.SetColor ("_Tint", zoneColors[currentStage]);

		CellMap = new HexControl.CellInfo[numColumns,numRows];
		
		for(int i = 0; i < numColumns; ++i)
		{
			for(int j = 0; j < numRows; ++j)
			{
				CellMap[i,j] = new HexControl.CellInfo(i, j);
			}
		}
		
		Debug.Log ("Cellmap fully created");
		
		instance = this;
		
		// With gridRadius 0.5 and 30 columns, the column arc is about 0.105, the hex edge about
		// 0.070 and the row height about 0.121. The cursor and cell-centre formulas divide by or
		// multiply with the row height.
		longitudeStepSize = 2 * Mathf.PI * gridRadius / numColumns;
		edgeLength = longitudeStepSize / 1.5F;
		latitudeStepSize = edgeLength * root3;
		
		// The tutorial runs only on a fresh level 0 in normal, non-hard, non-infinite play. It
		// suppresses spawning, prespawning and the music.
		tutorial = !doTestRoutine && currentLevel == 0 && !AppState.instance.skipTutorial && !AppState.instance.hardModeActive && !infiniteMode;
		// Remembered so that the level 1 announcement can follow up on the tutorial.
		didTutorialOnLevel0 = tutorial;
		
		// Needs CellMap and the tutorial flag, both set above.
		UpdateLevel();
		// Each scene load starts with newStageEnergy, whatever energy was left before.
		currentEnergy = newStageEnergy;
		
		if(doTestRoutine)
			StartCoroutine(textMessageSystem.TestCoroutine());
		else if (tutorial)
			StartCoroutine (textMessageSystem.TutorialRoutine ());

		if (!tutorial) {
			musicSource.Play ();
		}

		// Spawning runs for the whole life of the scene.
		StartCoroutine(LevelCoroutine());
	}

	/// <summary>
	/// Level 10 (stage 2, offset 2) gives 18. It must be recomputed whenever currentLevel changes.
	/// </summary>
	void CalculateLegacyLevel()
	{
		int level_within_stage = GetLevelWithinStage (currentLevel);

		legacylevel = currentStage * 8 + level_within_stage;
	}

	public void SetNormalClockLevels() {
		Singleton<CPUGPUSpeedManager>.Instance.SetAppClockLevels (2, 2);
	}
	public void SetHighGPUClockLevels() {
		Singleton<CPUGPUSpeedManager>.Instance.SetAppClockLevels (2, -1);
	}
	
	
	/// <summary>
	/// Shows the energy cursor fully with its first texture, hides the grid and gantry, then builds
	/// the menu panels.
	/// </summary>
	public void SetupLevelSelect ()
	{
		eneryCursor.GetComponent<MeshRenderer> ().sharedMaterial.SetFloat("_AlphaCutoff", 1.0f);
		eneryCursor.GetComponent<MeshRenderer> ().sharedMaterial.SetTexture("_MainTex", defaultCursorTextures[0]);
		EnableHexGrid (false);
		gantry.SetActive (false);
		gazePointer.pointerDepthLimit = 5;
		StartCoroutine (SummonSelectGridCR ());
	}

	/// <summary>
	/// Creates a panel under the grid object that flies in from forward to pos. Callers here pass
	/// stage -1 for the easy/hard toggle and -2 for infinite mode.
	/// </summary>
	LevelSelectTarget AddLevelSelectPanel(Vector3 pos, int stage, string str = null)
	{
		var ls = (GameObject)Instantiate (selectLevelPrefab);
		ls.transform.SetParent (hexGrid.transform);
		var flyIn = ls.GetComponent<FlyIn> ();
		flyIn.endPos = pos;
		flyIn.srcDir = Vector3.forward;
		flyIn.Init ();
		var lst = ls.GetComponent<LevelSelectTarget> ();
		lst.Init (stage, AppState.instance, str);
		return lst;
	}

	/// <summary>
	/// Lays out stages 0 to 5 in a three-by-two grid 1.7 apart at depth 4, with rows at y -0.37 and
	/// -1.37. First-row panels appear 0.4 s apart and second-row panels 0.2 s apart. Extra panels
	/// follow when unlocked: SOL below the grid, the easy/hard toggle at top right (x 1.7, y 1.22),
	/// and infinite mode at top left.
	/// </summary>
	IEnumerator SummonSelectGridCR()
	{
		// True only once infinite mode is unlocked but not yet tried, which selects the longer
		// introduction below.
		var promoteInfMode = AppState.instance.infiniteModeUnlocked && !AppState.instance.infiniteModeTried;

		gazePointer.pointerDepthLimit = 4;
		gazePointer.SetPosition(Vector3.forward * 4);

		Vector2 size = new Vector2 (3, 2);
		int stage = 0;
		float delay = 0.4F;
		for(int y = 0; y < size.y; y++) {
			for(int x = 0; x < size.x; x++) {
				Vector3 pos = new Vector3(1.7F * (x - (size.x - 1) / 2) , -1 * (y - (size.y - 1) / 2) - 0.87F , 4);
				AddLevelSelectPanel(pos, stage);
				yield return new WaitForSeconds(delay);
				stage++;
			}
			delay = 0.2F;
		}

		// Location
		if (AppState.instance.unlockedStage == 6)
		{
			yield return new WaitForSeconds(0.5F);
			Vector3 pos = new Vector3(0 , -1 * (2 - (size.y - 1) / 2) - 0.87F , 4);
			AddLevelSelectPanel(pos, stage, "SOL");
			yield return new WaitForSeconds(0.4F);
			stage++;
		}

		// Easy / Hard
		if(AppState.instance.hardModeUnlocked) {
			yield return new WaitForSeconds(0.5F);
			Vector3 pos = new Vector3(1.7F * (2 - (size.x - 1) / 2) , 1.22F , 4);
			string text = AppState.instance.hardModeActive ? "EASY" : "HARD";
			AddLevelSelectPanel(pos, -1, text);
			yield return new WaitForSeconds(0.4F);
			stage++;
		}
		
		// Infinite mode

		if (promoteInfMode)
		{
			LevelSelectTarget infMode = null;
			Vector3 finalPos = Vector3.zero, finalfinalPos = Vector3.zero;
			//	Fly from bottom middle to the middle

			yield return new WaitForSeconds(1.0F);
			// Starts in front of the grid at (0, -0.37, 2.7) and later glides to the top-left slot
			// at (-1.7, 1.22, 4).
			finalPos = new Vector3(0, -1 * (- (size.y - 1) / 2) - 0.87F , 2.7F);
			infMode = AddLevelSelectPanel(finalPos, -2, "INF");
			infMode.SetImage(infiniteModeSprite);
			yield return new WaitForSeconds(0.4F);

			//	Raise text and speak

			textMessageSystem.transform.Translate(0, 0.5F, 0);
			yield return new WaitForSeconds(1.0F);
			yield return StartCoroutine (textMessageSystem.TryInfiniteMode ());
			
			//	Go to left from the middle

			FlyIn flyIn = infMode.GetComponent<FlyIn>();
			while (!flyIn.IsFinished ()) yield return null;
			// FlyIn is disabled so it stops writing the position while the panel is moved by hand
			// over two seconds with SmoothStep easing.
			flyIn.enabled = false;
			MyUtil.Progress prog = new MyUtil.Progress (2);
			finalfinalPos = new Vector3(1.7F * (0 - (size.x - 1) / 2) , 1.22F , 4);
			while(!prog.finished)
			{
				float tt = Mathf.SmoothStep(0, 1, prog.fraction);
				var pp = finalPos * (1 - tt) + finalfinalPos * tt;
				infMode.transform.position = pp;
				yield return null;
			}
			// Snaps to the exact end point in case the last frame's fraction fell short of 1.
			infMode.transform.position = finalfinalPos;

			//	Then channel choice
			yield return StartCoroutine(textMessageSystem.SelectZone());
		}
		else 
		{
			if(AppState.instance.infiniteModeUnlocked) {
				yield return new WaitForSeconds(0.5F);
				Vector3 pos = new Vector3(-1.7F * (2 - (size.x - 1) / 2) , 1.22F , 4);
				AddLevelSelectPanel(pos, -2, "INF").SetImage(infiniteModeSprite);
				yield return new WaitForSeconds(0.4F);
			}
			//lift speech a bit to avoid overlap
			textMessageSystem.transform.Translate(0,0.5F,0);

			yield return new WaitForSeconds(1.7F);
			yield return StartCoroutine(textMessageSystem.SelectZone());
		}
	}
	
	public void EnableHexGrid(bool e)
	{
		if(e) {
			hexGridMesh.AnimateOn ();
			PlaySoundEffect (clip_gridOn);
		} else {
			hexGridMesh.Off ();	
		}
	}
	
	/// <summary>
	/// Renders the monoscopic layers once, through MonoCamera, into a texture sized to the left
	/// eye, then shows that texture on MonoQuad. Everything is skipped when srcCam is unset, which
	/// leaves monoCamera null.
	/// </summary>
	void SetupMonoRendering()
	{	
		if(srcCam == null)
		{
			Debug.Log ("No src camera!");
			return;
		}
		
		// create render texture
		float fov;
		Vector2 res;

		OVRDisplay.EyeRenderDesc eyeDesc = OVRManager.display.GetEyeRenderDesc(UnityEngine.VR.VRNode.LeftEye);
		fov = eyeDesc.fov.y;
		res = eyeDesc.resolution;
		
		renderTex = new RenderTexture((int)res.x, (int)res.y, depthBits, textureFormat, RenderTextureReadWrite.Linear);
		renderTex.antiAliasing = antiAliasingSamples;
		monoCamera = GameObject.Find("MonoCamera").GetComponent<Camera>();
		monoCamera.targetTexture = renderTex;
		monoCamera.depth = -1;
		
		monoCamera.nearClipPlane = srcCam.nearClipPlane;
		monoCamera.farClipPlane = srcCam.farClipPlane;
		monoCamera.fieldOfView = fov;
		monoCamera.aspect = res.x / res.y;
		
		if(createDepthTexture == true)
		{
			monoCamera.depthTextureMode |= DepthTextureMode.Depth;
		}
		
		GameObject fullscreenQuad = GameObject.Find("MonoQuad");
		// Scales the quad to exactly fill the view frustum at its distance z: height
		// 2·tan(fov/2)·z and width that times the aspect. A 90-degree fov gives a height of 2z.
		fullscreenQuad.transform.localScale = new Vector3((Mathf.Tan(Mathf.PI / 180 * monoCamera.fieldOfView / 2)) * 2 * monoCamera.aspect, (Mathf.Tan(Mathf.PI / 180 * monoCamera.fieldOfView / 2)) * 2, 1) * fullscreenQuad.transform.position.z;	
		fullscreenQuad.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", renderTex);
		// Registers the quad material so that screen fades also darken the mono image.
		fader.fadingMaterials.Add (fullscreenQuad.GetComponent<MeshRenderer>().sharedMaterial);
	}	

	/// <summary>
	/// Needs TilePrefabs to hold at least six slots and resource prefabs Tile0 to Tile5.
	/// </summary>
	void SetupPrefabs()
	{
		for (int i = 0; i < 6; i++) {
			TilePrefabs[i] = Resources.Load<GameObject> ("TilePrefabs/Tile" + i);
		}
	}
	
	/// <summary>
	/// Waits spawnInterval shortened by spawnApproachSpeedUpFactor, then spawns one piece unless a
	/// scripted sequence, freeze, the tutorial, the test routine or a pause blocks it. Blocked
	/// ticks are skipped, not queued.
	/// </summary>
	IEnumerator LevelCoroutine()
	{
		while(true)
		{
			yield return new WaitForSeconds(spawnInterval / spawnApproachSpeedUpFactor);
			
			if (!scriptedSequence)
			if (!freezeEffect.IsActive())
			if (!tutorial && !doTestRoutine && !gamePaused)
			{
				SpawnFloater();
			}
		}
	}

	int[] powerUpCounts = new int[numPowerUpTypes];

	/// <summary>
	/// The cheat reports ten of each power-up.
	/// </summary>
	public int GetPowerUpCount(PowerUpType p) {

		if (powerUpCheat) return 10;
		return powerUpCounts [(int)p];
	}

	public void DecrementPowerUp(PowerUpType p) {
		powerUpCounts [(int)p]--;
	}



	/// <summary>
	/// Drops roll so that twisting the controller does not tilt the pointing direction.
	/// </summary>
	Quaternion RollFreeQuat(Quaternion q)
	{
		Vector3 v = q.eulerAngles;
		v.z = 0;
		return Quaternion.Euler (v);
	}

	/// <summary>
	/// Keeps only the heading, so carried pieces turn with the controller's yaw and ignore its
	/// pitch and roll.
	/// </summary>
	Quaternion YawOnlyQuat(Quaternion q)
	{
		Vector3 v = q.eulerAngles;
		v.x = v.z = 0;
		return Quaternion.Euler (v);
	}

	public float gridRadius = 0.5f;
	public float scale = 1.0f;
	public float thickness = 0.01f;
	public float floaterStartRange = 5.0f;
	public float workingDistance = 5.0f;
	public float hexSize = 7;

	//visual
	public float distantRadius = 1;


	/// <summary>
	/// A zero position means non-spatialized playback in the full overload, so this overload plays
	/// at the listener.
	/// </summary>
	public AudioSource PlaySoundEffect(AudioClip clip, float volume = 1, float pitch = 1) {
		return PlaySoundEffect (clip, Vector3.zero, null, volume, pitch);
	}

	public void FadeClipOut(AudioSource source, float duration) {
		StartCoroutine (FadeClipOut_CR (source, duration));
	}

	/// <summary>
	/// Ramps volume linearly from 1 to 0 over duration, starting from full volume whatever the
	/// source's current level.
	/// </summary>
	IEnumerator FadeClipOut_CR(AudioSource source, float duration) {

		MyUtil.Progress prog = new MyUtil.Progress (duration);
		while (!prog.finished) {
			source.volume = 1-prog.fraction;
			yield return null;
		}
		source.volume = 0;
	}

	/// <summary>
	/// Takes the next source from the pool. Vector3.zero doubles as the flag for non-spatialized
	/// playback, so a sound cannot be spatialized at the exact origin. Returns the source so
	/// callers can watch isPlaying and timeSamples.
	/// </summary>
	public AudioSource PlaySoundEffect(AudioClip clip, Vector3 pos, AudioMixerGroup mixerGroup = null, float volume = 1, float pitch = 1) {
		AudioSource s = audioSources [nextAudioSource];
		var o = s.GetComponent<ONSPAudioSource> ();
		if (mixerGroup == null) mixerGroup = effectGroup; // use default

		if (pos == Vector3.zero) o.EnableSpatialization = false; else o.EnableSpatialization = true;
		s.outputAudioMixerGroup = mixerGroup;

		s.transform.position = pos;
		s.clip = clip;
		s.pitch = pitch;
		s.volume = volume;
		s.Play ();
		nextAudioSource = (nextAudioSource + 1) % audioSources.Length;
		return s;
	}

	public AudioSource PlaySoundEffect() {
		return PlaySoundEffect (clip_select);
	}

	int nextAudioSource;
	float backButtonDownTime;
	public bool headsetOff;

	/// <summary>
	/// Per-frame order: refresh the input pointer, detect effect ends, find the cursor cell from
	/// the pointing direction, process controller and touchpad input, handle the menu and headset,
	/// set the board speed-up, then move the carried piece or the gaze pointer.
	/// </summary>
	void Update () {
		
		UpdateEventSystemPointer ();

		if(pauseAfterTime != 0 && (Time.timeSinceLevelLoad > pauseAfterTime))
		{
			Time.timeScale = 0;
		}
	
		// EMP is not polled here; EMP_CR handles its end.
		freezeEffect.hasStopped();
		twistEffect.hasStopped();
		drillEffect.hasStopped();
		
		// Stretches the pointing direction until its horizontal length equals workingDistance, so
		// away_dir.y is the height hit on a cylinder of that radius.
		Quaternion c_l_h = RollFreeQuat(GetControllerQuat());
		Vector3 c_l_h_v = c_l_h * Vector3.forward;
		Vector3 flatten = new Vector3(c_l_h_v.x, 0, c_l_h_v.z);
		Vector3 away_dir = c_l_h_v * workingDistance / flatten.magnitude;
		
		// Column from the horizontal angle, with column 0 straight ahead on +z. Adding numColumns
		// before truncation keeps the value positive. Facing +z gives atan2 = π/2, so 0 + 0.5 + 30
		// truncates to 30, which wraps to 0.
		cursorX =
			(int)(
			((-Mathf.Atan2(away_dir.z, away_dir.x) + (Mathf.PI / 2)) * numColumns  / (2 * Mathf.PI)
				+ 0.5f + numColumns)) % numColumns;
		// Row from height in row units, offset by numRows/2 (integer 3 for six rows) and by a
		// quarter row for column parity, matching GetCentre. Height 0 in an even column gives
		// 2.75, which is row 2.
		cursorY = Mathf.FloorToInt (away_dir.y / latitudeStepSize + numRows / 2 - (cursorX % 2 == 0 ? 0.25f : -0.25f));
		
		if(malibuActive)
			ProcessMalibuControls();

		UpdateSwipeControl();

		// input - mouse or controller
		if (Input.GetKeyDown (KeyCode.Space) || GetInputButtonDown()) {
			Screen.lockCursor = true;
			OnTap();
		}
		if (Input.GetKey (KeyCode.Space) || GetInputButton()) {
			OnUpdateTapDown();
		}
		if (Input.GetKeyUp (KeyCode.Space) || GetInputButtonUp()) {
			OnRelease ();
		}

		if (Input.GetKeyDown (KeyCode.Escape)) {
			backButtonDownTime = Time.unscaledTime;
		}

		bool headsetOff = this.headsetOff || !OVRPlugin.userPresent;
		// A short Escape press, released within 0.7 unscaled seconds, closes the menu when it is
		// open and menu actions are allowed, or opens it otherwise. Both branches sit under this
		// condition.
		if (Input.GetKeyUp (KeyCode.Escape) && !doingEnding && Time.unscaledTime < backButtonDownTime+0.7f)
		if(MenuPanel.activeInHierarchy)
		{
			if (!menuDisabled) {
				MenuPanel.GetComponent<InGameMenu>().ExitMenu();
			}
		}
		else
		{
			SummonMenu();
		}

		// When the headset comes off, the facing yaw is remembered and the menu opens; when it
		// goes back on, the rig is turned to that stored yaw.
		if (headsetOff && !headsetOffMode) {
			eulerYOnHeadsetOff = cameraRig.centerEyeAnchor.rotation.eulerAngles.y;
			if (!MenuPanel.activeInHierarchy) {
				SummonMenu();
			}

		} else if (!headsetOff && headsetOffMode) {
			cameraRig.transform.rotation = Quaternion.Euler (new Vector3 (0, eulerYOnHeadsetOff, 0));
		}
		headsetOffMode = headsetOff;


		// Speeds spawning and approach as the board fills. With 180 cells, a start of 20 and 170
		// occupied, 10 cells are free and the factor is halfway between 1 and infiniteModeSpeedUp.
		// This applies in every mode.
		if (occupiedCells < numColumns * numRows - infiniteModeSpeedUpStart)
		{
			spawnApproachSpeedUpFactor = 1;
		}
		else
		{
			spawnApproachSpeedUpFactor = Mathf.Lerp(1, infiniteModeSpeedUp, ((float)infiniteModeSpeedUpStart - (float)(numColumns * numRows - occupiedCells)) / (float) infiniteModeSpeedUpStart);
		}
	
		// Carried piece: place it on the grid cylinder under the pointer, keep the grab offset
		// from SelectFloater, add the timeout shake, then lean it to face the axis.
		if(selectedFloater)
		{
			// shake it up

			Quaternion shakeQuat = GetShakeQuat ();
			
			Quaternion q = YawOnlyQuat(GetControllerQuat());

			Vector3 pos = MakeOnGridPos (GetControllerForward ());

			Vector3 curOffset = q * flip * selectedFloater.GetLocalQuat () * shakeQuat * selectedOffset;
			Vector3 outp = pos + curOffset;

			// Centre of mass in grid-local space, used for the lean and as the position of the
			// DoDestruct flash.
			selectedFloaterCOM = outp + q * flip * selectedFloater.GetLocalQuat () * (selectedFloater.centerOfMass * selectedFloater.transform.localScale.x);

			Vector3 horiz = selectedFloaterCOM;
			horiz.y = 0;

			
			Quaternion leanQuat = Quaternion.LookRotation (horiz, Vector3.up);
			
			Quaternion combinedH = leanQuat * flip * selectedFloater.GetLocalQuat () * shakeQuat;
			
			selectedFloater.transform.localPosition = outp;
			selectedFloater.transform.localRotation = combinedH;			
			
			// Target cell from the piece's position, using the same angle and parity formulas as
			// the cursor; OnSelect drops the piece here.
			currentX =
				(int)(
				((-Mathf.Atan2(selectedFloater.transform.localPosition.z, selectedFloater.transform.localPosition.x) + (Mathf.PI / 2)) * numColumns / (2 * Mathf.PI)
					+ 0.5f) + numColumns) % numColumns;

			currentY = Mathf.FloorToInt (selectedFloater.transform.localPosition.y / latitudeStepSize
				+ numRows / 2 - (currentX % 2 == 0 ? 0.25f : -0.25f));

			//Check if floater expired
			if (!gamePaused)
			{
				// The timeout counts only unpaused frames and never runs during the tutorial; on
				// expiry the piece is destroyed.
				selectTime += Time.deltaTime;
				if(selectTime > pieceTimeoutPeriod && pieceTimeoutEnabled && !tutorial)
				{
					Debug.Log ("Piece Timeout");
					DoDestruct();
				}
			}
		}
		else if (IsLookingAtBoard () && !gamePaused)
		{
			// Not carrying: the pointer sits on the grid radius along the pointing direction.
			Vector3 rpos = c_l_h_v * gridRadius * scale;
			gazePointer.SetPosition (rpos, GetControllerForward ());
		}
		
	}



	public Vector3 GetControllerForward() {
		Vector3 v = GetControllerQuat () * Vector3.forward;
		return v;
	}
	/// <summary>
	/// Returns the eye position, which DoLaserEffect uses as the laser origin.
	/// </summary>
	public Vector3 GetControllerPosition() {
		return cameraRig.centerEyeAnchor.position;
	}


	/// <summary>
	/// The setter re-aims the event system ray immediately.
	/// </summary>
	bool useHeadGaze_ = false;
	public bool useHeadGaze {
		set { useHeadGaze_ = value; UpdateEventSystemPointer (); }
		get { return useHeadGaze_; }
	}

	/// <summary>
	/// With a tracked remote and no head gaze, or with headAllowed false, this returns the rig
	/// rotation times the controller's local rotation, smoothed exponentially; otherwise it returns
	/// the head rotation. Passing false lets roll-based rotation read the controller even in
	/// head-gaze mode.
	/// </summary>
	public Quaternion GetControllerQuat(bool headAllowed=true) {
		if (malibuActive) {
			if (!useHeadGaze || !headAllowed) {
				// Smoothing advances once per frame however often this is called, so the blend
				// matches the frame time.
				if (lastMeasuredFrame != Time.frameCount) {
					lastMeasuredFrame = Time.frameCount;
					float deltaTime = Time.deltaTime;
					// Paused frames have zero deltaTime, so 0.16 is substituted to keep the
					// smoothing moving.
					if (Time.deltaTime == 0) deltaTime = 0.16f;
					
					// The blend 1 - coef^dt is frame-rate independent: after one second the
					// remaining gap is coef times the original, 0.75 at the default.
					if (smoothQuatInited)
						smoothedQuat = Quaternion.Slerp (smoothedQuat, cameraRig.transform.rotation * OVRInput.GetLocalControllerRotation (controller), 1 - Mathf.Pow (malibuSmoothCoef, deltaTime));
					else {
						smoothedQuat = cameraRig.transform.rotation * OVRInput.GetLocalControllerRotation (controller);
						smoothQuatInited = true;
					}
				}
				return smoothedQuat;
			}
		}

		return cameraRig.centerEyeAnchor.transform.rotation;	
	}
	
	public bool GetControllerButton() {
		return OVRInput.Get(malibuTrigger, OVRInput.Controller.Active);
	}
	public bool GetControllerButtonDown() {
		return OVRInput.GetDown(malibuTrigger, OVRInput.Controller.Active);
	}
	public bool GetControllerButtonUp() {
		return OVRInput.GetUp(malibuTrigger, OVRInput.Controller.Active);
	}
	/// <summary>
	/// Button state from the active source: the tracked-remote trigger when malibuActive, otherwise
	/// the left mouse button.
	/// </summary>
	public bool GetInputButton() {
		if (malibuActive) return GetControllerButton (); else return Input.GetMouseButton (0);
	}
	public bool GetInputButtonDown() {
		if (malibuActive) return GetControllerButtonDown (); else return Input.GetMouseButtonDown (0);
	}
	public bool GetInputButtonUp() {
		if (malibuActive) return GetControllerButtonUp (); else return Input.GetMouseButtonUp (0);
	}

	bool smoothQuatInited;

	int lastMeasuredFrame;
	/// <summary>
	/// Called every frame. Re-reads the active controller, sets malibuActive, and aims the UI ray
	/// from the eye along the matching hand anchor or along the head. It also reparents the EMP
	/// cursor onto the ray's direction transform.
	/// </summary>
	public void UpdateEventSystemPointer() {
		controller = OVRInput.GetActiveController ();
		malibuActive = controller == OVRInput.Controller.LTrackedRemote ||
			controller == OVRInput.Controller.RTrackedRemote;

		var inputModule = GameObject.Find ("EventSystem").GetComponent<OVRInputModule> ();
		if (malibuActive && !useHeadGaze) {
				inputModule.rayTransformPos = GameObject.Find ("CenterEyeAnchor").transform;
				inputModule.rayTransformDir = GameObject.Find (controller == OVRInput.Controller.LTrackedRemote ? "LeftHandAnchor" : "RightHandAnchor").transform;
		} else {
				inputModule.rayTransformPos = GameObject.Find ("CenterEyeAnchor").transform;
				inputModule.rayTransformDir = GameObject.Find ("CenterEyeAnchor").transform;
		}
		empCursor.transform.SetParent (inputModule.rayTransformDir, false);
	}

	// HEADSET - pause when off

	bool headsetOffMode;
	float eulerYOnHeadsetOff;
	
	/// <summary>
	/// Same yaw capture and restore as the headset-off handling in Update, driven by the
	/// application pausing.
	/// </summary>
	public void OnApplicationPause(bool pause) {
		if (pause) {
			eulerYOnHeadsetOff = cameraRig.centerEyeAnchor.rotation.eulerAngles.y;

		} else {
			cameraRig.transform.rotation = Quaternion.Euler(new Vector3(0, eulerYOnHeadsetOff, 0));
		}
	}

	public void SimulateApplicationFocus()
	{
		FloatingText[] floats;
		floats = GameObject.FindObjectsOfType<FloatingText>();
		foreach (var floatingText in floats)
		{
			floatingText.SimulateApplicationFocus ();
		}
		
	}

	public float tweak1;
	public float tweak2;
	public AnimationCurve vibrateCurve;

	float lastTime;
	/// <summary>
	/// Roll wobble that grows as a held piece nears its timeout. vibrateCurve at selectTime /
	/// pieceTimeoutPeriod sets the amplitude (times tweak2) and the phase speed (tweak1 times its
	/// square root). lastTime accumulates the phase across frames. Returns identity during the
	/// tutorial.
	/// </summary>
	Quaternion GetShakeQuat() {
		if (tutorial)
			return Quaternion.identity;
		
		else {
				float val = vibrateCurve.Evaluate (selectTime / pieceTimeoutPeriod);
				
				// The small epsilon and Max keep the square-root argument non-negative.
				lastTime += Time.deltaTime * tweak1 * Mathf.Pow(Mathf.Max(0, val + 0.00001f),0.5f);
				return Quaternion.Euler (new Vector3 (0, 0,  Mathf.Sin (lastTime) * tweak2 * val));
			}

	}
		
	/// <summary>
	/// On: the main camera clears depth only and skips the mono layers, which monoCamera draws into
	/// the render texture. Off: normal skybox rendering of everything except the quad layer.
	/// </summary>
	public void SetMono(bool b) {
		if (b) {
			srcCam.clearFlags = CameraClearFlags.Depth;
			srcCam.cullingMask = ~(1 << monoLayer | 1<<monoLayerGazeable);
			monoCamera.enabled = true;
		} else {
			srcCam.clearFlags = CameraClearFlags.Skybox;
			srcCam.cullingMask = ~(1 << monoQuadLayer);
		
			monoCamera.enabled = false;
		}
	}
	
	/// <summary>
	/// Dims the view to 80 percent black and sets gamePaused, which stops spawning, input and the
	/// piece timeout without touching timeScale.
	/// </summary>
	public void Pause() {
		fader.fadeColor = Color.black;
		fader.SetFadeLevel (0.8F);
		fader.SetMaterialAlpha ();
		
		gamePaused = true;
	}


	public void Unpause() {
		fader.fadeColor = Color.black;
		fader.SetFadeLevel (0);
		fader.SetMaterialAlpha ();

		gamePaused = false;
	}

	bool gamePausedWhenMenuSummoned;
	bool cursorHiddenWhenMenuSummoned;
	float cursorDepthLimitWhenMenuSummoned;
	float fadeLevelWhenMenuSummoned;
	
	/// <summary>
	/// True within 0.35 real seconds of HideMenu, so the tap that closed the menu can be told
	/// apart.
	/// </summary>
	public bool JustOutOfMenu() {
		return menuHiddenTime > Time.realtimeSinceStartup - 0.35f;
	}
	bool menuDisabled;
	int numCorrectMenuCheatTaps;
	
	/// <summary>
	/// When a controls diagram is open, it is dismissed instead; otherwise nothing happens if the
	/// menu is already up. Saves the pause state, cursor visibility, pointer depth and fade level
	/// for HideMenu to restore, stops time, and turns the menu to face the player's heading.
	/// </summary>
	public void SummonMenu(bool swapmode = false) {
		if (controlsDiagramPanel != null) {
			
			controlsDiagramPanel.GetComponent<ControlsAnimationBase>().Dismiss();

		} else {
			
			if (MenuPanel.activeInHierarchy)
				return;

			Debug.Log ("Summon menu");
			if (planetMap)
				planetMap.SetActive (false);


			if (highscoresPanel)
				highscoresPanel.SetActive (false);
			
			
			hexGrid.SetActive(false);
			// Drops the particles layer while the menu is shown.
			Camera.main.cullingMask = intialCameraLayerMask & ~(1<<particlesLayer);
			gamePausedWhenMenuSummoned = gamePaused;
			cursorHiddenWhenMenuSummoned = SetCursorHidden (false);
			cursorDepthLimitWhenMenuSummoned = gazePointer.pointerDepthLimit;
			gazePointer.pointerDepthLimit = 4;
			gantry.SetActive(false);
			if (controlsDiagramPanel_inGame)
			{
				controlsDiagramPanel_inGame.transform.GetChild(0).gameObject.SetActive(false);
			}
			
			foreach (Transform child in textMessageAnchor.transform) {
				child.GetComponent<MeshRenderer>().enabled = false;
			}
			foreach (Transform child in overlaysAnchor.transform) {
				child.GetComponent<MeshRenderer>().enabled = false;
			}
			// timeScale 0 stops coroutines that wait in scaled time.
			Time.timeScale = 0;
			
			gamePaused = true;
			fadeLevelWhenMenuSummoned = fader.GetFadeLevel();
			fader.SetFadeLevel (0);

			MenuPanel.SetActive(true);
			MenuPanel.GetComponent<InGameMenu> ().swapmode = swapmode;
			UpdateCursors();

			Transform t = Camera.main.transform;
			var euler = t.rotation.eulerAngles;
			euler.x = euler.z = 0;
			var q = Quaternion.Euler (euler);

			MenuPanelPivot.transform.rotation = q;
		}
	}
	
	/// <summary>
	/// Reverses SummonMenu. timeScale goes back to 1 whatever it was before the menu opened.
	/// </summary>
	public void HideMenu() {
		Debug.Log ("Hide menu");
		hexGrid.SetActive(true);

		if(planetMap)
			planetMap.SetActive(true);


		if(highscoresPanel)
			highscoresPanel.SetActive(true);

		fader.SetFadeLevel (fadeLevelWhenMenuSummoned);
		Camera.main.cullingMask = intialCameraLayerMask;
		gantry.SetActive(true);
		if (controlsDiagramPanel_inGame)
		{
			controlsDiagramPanel_inGame.transform.GetChild(0).gameObject.SetActive(true);
		}
		foreach (Transform child in textMessageAnchor.transform) {
			child.GetComponent<MeshRenderer>().enabled = true;
		}
		foreach (Transform child in overlaysAnchor.transform) {
			child.GetComponent<MeshRenderer>().enabled = true;
		}
	
		Time.timeScale = 1;
	
		gamePaused = gamePausedWhenMenuSummoned;
		MenuPanel.SetActive(false);
		gazePointer.pointerDepthLimit = cursorDepthLimitWhenMenuSummoned;
		SetCursorHidden (cursorHiddenWhenMenuSummoned);
		menuHiddenTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Three Continue presses in a row with InGameMenu.clickedOnTitle equal to 4 set
	/// winGameThisTime, so the next completed level ends the game. Any other Continue resets the
	/// count.
	/// </summary>
	public void MenuItem_Continue()
	{
		if (!menuDisabled) {
			var menu = MenuPanel.GetComponent<InGameMenu> ();
			if (menu.clickedOnTitle == 4)
			{
				numCorrectMenuCheatTaps++;
				if (numCorrectMenuCheatTaps == 3)
				{
					winGameThisTime = true;
				}
			}
			else
			{
				numCorrectMenuCheatTaps = 0;
			}

			HideMenu();
		}
	}

	/// <summary>
	/// menuDisabled blocks further menu actions while the scene reloads, and timeScale is restored
	/// before Restart starts its fade coroutine.
	/// </summary>
	public void MenuItem_EraseData(bool swapmode=false) {
		if (!menuDisabled) {
			Debug.Log ("Erase game");
			AppState.instance.LogEvent ("EraseGame");
			AppState.instance.EraseAndReset (swapmode);
			AppState.instance.startingNewGame = true;
			menuDisabled = true;
			Time.timeScale = 1;
			Restart ("Intro");
		}

	}

	GameObject controlsDiagramPanel;
	public GameObject controlsDiagramPanelPrefab;
	public GameObject controlsDiagramPanelPrefabMalibu;
	public GameObject scoresPanelPrefab;

	/// <summary>
	/// Called when a diagram finishes its dismiss animation. The menu's diagram hands back to the
	/// menu; the in-game diagram is simply destroyed.
	/// </summary>
	public void OnControlsAnimationComplete(GameObject go) {
		if (controlsDiagramPanel == go) {
			Destroy(controlsDiagramPanel);
			controlsDiagramPanel = null;
			MenuPanel.SetActive(true);
			instance.SetCursorHidden(false);
		} else if (controlsDiagramPanel_inGame == go) {
			Destroy(controlsDiagramPanel_inGame);
			controlsDiagramPanel_inGame = null;
		}
	}

	/// <summary>
	/// The menu's diagram runs in unscaled time because timeScale is 0 while the menu is open, and
	/// the player can dismiss it.
	/// </summary>
	public void MenuItem_ShowControls() {
		if (!menuDisabled) {
			Debug.Log ("Show controls from menu");
			AppState.instance.LogEvent ("ShowControls");

			MenuPanel.SetActive(false);
			if(malibuActive)
				controlsDiagramPanel = (GameObject)Instantiate(controlsDiagramPanelPrefabMalibu);
			else
				controlsDiagramPanel = (GameObject)Instantiate(controlsDiagramPanelPrefab);
			
			controlsDiagramPanel.GetComponent<ControlsAnimationBase>().unscaledMode = true;
			controlsDiagramPanel.GetComponent<ControlsAnimationBase>().dismissable = true;
			controlsDiagramPanel.transform.rotation = MenuPanelPivot.transform.rotation;
		}
	}

	GameObject controlsDiagramPanel_inGame;

	/// <summary>
	/// The in-game diagram uses scaled time and the player cannot dismiss it; DismissControlDiagram
	/// ends it.
	/// </summary>
	public ControlsAnimationBase SummonControlDiagram() {
		if(malibuActive)
			controlsDiagramPanel_inGame = (GameObject)Instantiate(controlsDiagramPanelPrefabMalibu);
		else
			controlsDiagramPanel_inGame = (GameObject)Instantiate(controlsDiagramPanelPrefab);
		
		var bob = controlsDiagramPanel_inGame.GetComponent<ControlsAnimationBase>();
		bob.unscaledMode = false;
		bob.dismissable = false;
		controlsDiagramPanel_inGame.transform.rotation = messageSystemPivot.transform.rotation;
		return bob;
	}

	/// <summary>
	/// Kept so that SummonMenu and HideMenu can hide and show the scores panel.
	/// </summary>
	GameObject highscoresPanel;
	public void SummonInfiniteScores() {
		var go = (GameObject)Instantiate(scoresPanelPrefab);
		go.transform.rotation = messageSystemPivot.transform.rotation;
		highscoresPanel = go;
	}	
	
	public void DismissControlDiagram() {
		controlsDiagramPanel_inGame.GetComponent<ControlsAnimationBase>().Dismiss();
	}
	
	/// <summary>
	/// Sets the level to the first level of the stage, clears the tutorial skip and level select,
	/// then reloads HexGame.
	/// </summary>
	public void LoadStage(int stage) {
		textMessageSystem.ClearAll ();
		AppState.instance.levelToLoad = GetFirstLevelOfStage(stage);
		AppState.instance.skipTutorial = false;
		AppState.instance.levelSelect = false;
        Debug.Log("Load stage " + stage);
		AppState.instance.LogEvent ("LoadStage", AppState.instance.EncodeStageOrLevel(stage));
        Restart("HexGame");
	}
	
	/// <summary>
	/// Restart is refused with a sound in stage 0 until the stuck message has been shown, and
	/// during pauses or scripted sequences.
	/// </summary>
	public void RestartSystemButton()
	{
		if ((AppState.instance.youreStuckMessageUsed || currentStage > 0) && !gamePaused && !scriptedSequence)
		{
			MenuItem_Reload();
		}
		else
		{
			PlaySoundEffect(clip_nope_powerup);
		}
	}

	/// <summary>
	/// Restarts from the stage's first level, skipping the tutorial once past level 1, and logs the
	/// seconds spent.
	/// </summary>
	public void MenuItem_Reload() {
		if (!menuDisabled) {
			AppState.instance.levelToLoad = GetFirstLevelOfStage(GetStageFromLevel(currentLevel));

			//Don't make the player do the tutorial repeatedly.
			if (currentLevel > 1)
				AppState.instance.skipTutorial = true;

			menuDisabled = true;
			Time.timeScale = 1;

			int stage_number = GetStageFromLevel (currentLevel);
			Debug.Log ("Restart stage " + stage_number);
			AppState.instance.LogEvent ("RestartStageFromLevel" + AppState.instance.EncodeStageOrLevel(currentLevel), (int) (Time.time - levelStartTime));

			Restart ("HexGame");
		}

	}

	public void MenuItem_MainMenu() {
		menuDisabled = true;
		Time.timeScale = 1;
		AppState.instance.levelSelect = true;
        Debug.Log("Back to main menu");
		AppState.instance.LogEvent ("BackToMainMenu");

        Restart("HexGame");
	}

	public void MenuItem_Quit() {
		if (!menuDisabled) {
			Debug.Log ("Quit");
			AppState.instance.LogEvent ("Quit");
			DoQuit ();
		}
	}	

	public void DoQuit() {
		FindObjectOfType<OVRPlatformMenu2>().ShowConfirmQuitMenu();
		Application.Quit();
	}

	float malibuRotationStart;
	
	/// <summary>
	/// While carrying, compares controller roll with malibuRotationStart. Each malibuRotateStep
	/// degrees rotates the piece once and moves the start by one step, so with a step of 60 a
	/// 130-degree roll rotates twice and leaves 10 degrees toward the next. Without a piece, the
	/// touchpad button fires the drill.
	/// </summary>
	void ProcessMalibuControls() {
		if (selectedFloater)
		{
			var dif = Mathf.DeltaAngle (GetControllerQuat(false).eulerAngles.z, malibuRotationStart);
			if (dif > malibuRotateStep) {
				OnRotate (1);
				malibuRotationStart -= malibuRotateStep;
			}

			if (dif < -malibuRotateStep) {
				OnRotate (-1);
				malibuRotationStart += malibuRotateStep;
			}

		} else if (OVRInput.GetDown (rotationButton, OVRInput.Controller.Active))
		{
			UseDrill();
		}	
				
	}
	
	/// <summary>
	/// Touchpad gestures with no piece held: up uses freeze, down uses EMP, and forward uses the
	/// drill in touchpad mode only, since tracked remotes drill with the pad button.
	/// </summary>
	void UpdateSwipeControl () {
		if(swipeControl.swipeOutput == SwipeControl.SwipeOutputs.Up)
		{
			if (selectedFloater == null)
			{
				//Up on touchpad - use freeze
				UseFreeze ();
			}
		}
		else if(swipeControl.swipeOutput == SwipeControl.SwipeOutputs.Forward)
		{
			if (malibuActive == false)
			{
				if (selectedFloater == null)
				{
					//Forward on touchpad - use drill
					UseDrill ();
				}
			}

		}
		else if(swipeControl.swipeOutput == SwipeControl.SwipeOutputs.Down)
		{
			if (selectedFloater == null)
			{
				//Down on touchpad - use emp
				UseEMP ();
			}
		}
	}

	/// <summary>
	/// Only multi-segment pieces rotate. The first rotation starts the twist effect and spends its
	/// cost, and later rotations while twist is active are free. Twist resets on a successful drop
	/// and in DoDestruct, so each piece pays once.
	/// </summary>
	void OnRotate(int amount) {
		if (!scriptedSequence)
		if (!gamePaused)
		if (selectedFloater)
		{
			if (selectedFloater.segments.Length > 1)
			{
				if (twistEffect.IsActive() || HaveResourcesForPowerUp (PowerUpType.Twist))
				{
					if (!twistEffect.IsActive())
					{
						UseTwist ();
						PlaySoundEffect (clip_nope_rotate);
					}

					Debug.Log ("Rotate piece");
					selectedFloater.Rotate(amount);
				}
				else if (IsPowerUpUnlocked(PowerUpType.Twist))
				{
					PlaySoundEffect(clip_nope_powerup);
				}
			}
		}
	}

	/// <summary>
	/// Removes every placed tile object and resets all cells and counters for a fresh level.
	/// Floaters in flight are left alone.
	/// </summary>
	void ClearPanel()
	{
		clearPanelCount++;
		foreach (var obj in cellsObjects)
			if (obj.gameObject != null)
				Destroy (obj.gameObject);
		cellsObjects.Clear ();
		for(int i = 0; i < CellMap.GetLength (0); ++i)
			for(int j = 0; j < CellMap.GetLength (1); ++j) {
				CellMap[i, j].SetUnoccupied ();
				CellMap[i, j].probableColor = -1;
				CellMap[i, j].used = false;
				CellMap[i, j].cellObject = null;
			}
		occupiedCells = 0;
		currentLongestLine = 0;
	}
	
	/// <summary>
	/// Destroys floaters whose distance is within the given fraction of floaterStartRange; with a
	/// range of 5, a fraction of 0.28 removes those within 1.4.
	/// </summary>
	void ClearNearFloaters(float distance)
	{
		HexFloater[] floaters;
		floaters = GameObject.FindObjectsOfType<HexFloater>();
		foreach (var floater in floaters)
		{
			if (floater.distance <= floaterStartRange * distance)
				floater.DoDestroy();
		}
	}

	/// <summary>
	/// For each newly placed cell, destroys the floaters behind it that report they are hidden and
	/// removable. They are gathered first and removed afterwards because removing from at_pos while
	/// iterating over it would throw, and totalFloaters stays in step.
	/// </summary>
	void ClearFloatersBehindCell(List<Vector2> cellPositions)
	{
		List<HexFloater> floaters =  new List<HexFloater>();

		foreach (var pos in cellPositions) {
			List<HexFloater> at_pos = GetCell(pos).floaters;
			foreach (var floater in at_pos) {
				if (floater != null && floater.IsHiddenAndCanBeRemoved ()) {
					floaters.Add (floater);
				}
			}
			foreach (var floater in floaters) {
				if (at_pos.Remove (floater)) {
					totalFloaters--;
					floater.DoDestroy ();
				} else {
					Debug.LogError ("Error - in list then not in list!!");
				}
			}
			floaters.Clear ();
		}
	}

	public void NotifyFloaterGone(Vector2 pos, HexFloater floater) {
		if (GetCell (pos).floaters.Remove (floater))
			totalFloaters--;
	}
	
	void ClearSelected()
	{
		if (selectedFloater != null)
		{
			selectedFloater.DoDestroy();
			selectedFloater = null;
		}
	}

	//clear the cells that are not part of the given lines
	void BlastAllBut(List<Vector2[]> lines)
	{
		// visited marks the line cells; every other occupied tile flies away. The cell flags stay
		// as they are until ClearPanel resets them.
		ClearVisitedFlags ();
		foreach (Vector2[] line in lines) {
			foreach (Vector2 cell in line) {
				GetCell (cell).visited = true;
			}
		}
		for (int i = 0; i < CellMap.GetLength (0); ++i) {
			for (int j = 0; j < CellMap.GetLength (1); ++j) {
				if (CellMap [i, j].occupied && !CellMap [i, j].visited) {
					CellMap [i, j].cellObject.AddComponent<FlyAway> ();
				}
			}
		}
	}

	/// <summary>
	/// Blasts every tile that is not prespawned. With spawnBehind, each blasted cell gets a
	/// replacement floater with probability fullness × blastFullnessModifier, for example 0.6 × 0.3
	/// = 0.18, starting at 30 to 100 percent of its normal distance with the default settings.
	/// </summary>
	public void BlastAll(bool spawnBehind)
	{

		float fullness;
		if (spawnBehind)
			fullness = prespawnFullness.Evaluate (legacylevel);
		else
			fullness = 0;

		for(int i = 0; i < CellMap.GetLength (0); i++)
		{
			for(int j = 0; j < CellMap.GetLength (1); j++)
			{
				bool occ = BlastCell(i,j,true);

				if (occ && spawnBehind && UnityEngine.Random.value < fullness * blastFullnessModifier) {
					HexFloater floater = SpawnFloaterAt(i,j);
					floater.Init (i, j);
					floater.distance *= blastRefillMinDistance + (1 - blastRefillMinDistance) * UnityEngine.Random.value;
				}
			}
		}

		currentLongestLine = 0;

	}

	/// <summary>
	/// With ignorePrespawned, cells flagged prespawned are skipped.
	/// </summary>
	public bool BlastCell(int x, int y, bool ignorePrespawned = false)
	{
		HexControl.CellInfo cell = GetCell(x,y);
		return BlastCell (cell, 1, ignorePrespawned);
	}

	/// <summary>
	/// Returns true only when a tile was removed. The tile gets the plain material, dropping any
	/// flash or lose look, and a FlyAway of the given duration that destroys it, and the cell
	/// forgets it immediately.
	/// </summary>
	public bool BlastCell(HexControl.CellInfo cell, float duration = 1, bool ignorePrespawned = false)
	{
		if(cell.occupied)
		{
			if (ignorePrespawned && cell.prespawned)
				return false;

			MeshRenderer meshRenderer = cell.cellObject.transform.Find("GameObject").GetComponent<MeshRenderer>();
			if (meshRenderer)
			{
				meshRenderer.material = hexMaterial;
			}

			FlyAway fa = cell.cellObject.AddComponent<FlyAway>();
			fa.duration = duration;

			cell.SetUnoccupied();
			cell.probableColor = -1;
			occupiedCells--;
			cell.cellObject = null;
			cell.used = false;
			return true;
		}
		return false;
	}

	//code ties in with planning code at the start to fake a situation
	public void BlastTutorialControlled()
	{
		// tutorialControlled holds the cells of the last tutorial-controlled piece converted by
		// ConvertFloaterToCells.
		foreach (Vector2 pos in tutorialControlled)
		{
			CellInfo cell = GetCell ((int)pos.x,(int)pos.y);
			if (CellMap[(int)pos.x,(int)pos.y].occupied)
			{
				FlyAway fa = cell.cellObject.AddComponent<FlyAway>();
				fa.duration = 1.0f;
				cell.SetUnoccupied();
				occupiedCells--;
				cell.cellObject = null;
			}
		}
	}
	
	/// <summary>
	/// The cheat unlocks everything, infinite mode unlocks everything except EMP, and otherwise the
	/// current stage is compared with enableStage.
	/// </summary>
	public bool IsPowerUpUnlocked(PowerUpType type)
	{
		if (powerUpCheat) return true;
		if (infiniteMode) {
			return type != PowerUpType.EMP;
		}
		return (GetStageFromLevel (currentLevel) >= powerUps[(int) type].enableStage);
	}

	/// <summary>
	/// When energy falls short, the HUD also shows a warning.
	/// </summary>
	bool HaveResourcesForPowerUp(PowerUpType type) {
		if (powerUpCheat) return true;
		if (!IsPowerUpUnlocked (type)) return false;

		if (currentEnergy >= powerUps[(int) type].cost)
		{
			return true;
		}
		
		energyCounterHud.IssueWarning();
		return false;
	}
	
	/// <summary>
	/// Energy never drops below zero. Marks the type as used in AppState, which suppresses later
	/// reminders for it.
	/// </summary>
	void UsePowerUpResources(PowerUpType type)
	{
		int prev = currentEnergy;
		currentEnergy = System.Math.Max(currentEnergy - powerUps[(int) type].cost, 0);

		Debug.Log ("Energy " + prev + " - " + powerUps [(int)type].cost + " = " + currentEnergy);

		UpdateEnergyDisplay();
		UpdateCursors();
		
		AppState.instance.powerupUsed[(int) type] = true;
		
	}
	
	/// <summary>
	/// Not allowed during the tutorial or after game over. Clears the board, refilling some cells,
	/// and forgets this level's lines, so the line target must be met again from scratch. Near
	/// floaters and the held piece go too, and the scripted level pieces are spawned again.
	/// </summary>
	public void UseBomb()
	{
		if (!scriptedSequence && !tutorial && !gamePaused && HaveResourcesForPowerUp(PowerUpType.Bomb) && !gameover)
		{
			Debug.Log("Using bomb");
			AppState.instance.LogEvent ("Bomb" + AppState.instance.EncodeStageOrLevel(currentLevel), occupiedCells);
			bombsUsedThisLevel++;

			//Blast all the pieces.
			BlastAll(true);

			SetAllHexMaterials(hexMaterial);
			
			linesMadeThisLevel = new List<Vector2[]>();
			ClearNearFloaters(0.28f);
			ClearSelected();

			UsePowerUpResources(PowerUpType.Bomb);
			PlaySoundEffect (clip_useBomb);


			PrespawnCells ();
			
		}
		else
		{
			PlaySoundEffect (clip_nope_powerup);
		}
	}
	
	public void UseTwist () {
		if (!scriptedSequence && !gamePaused && HaveResourcesForPowerUp (PowerUpType.Twist)) {
			Debug.Log ("Using Twist");
			allPUpsUsedThisLevel++;
			twistEffect.Activate();
			UsePowerUpResources(PowerUpType.Twist);
		} else {
			PlaySoundEffect (clip_nope_powerup);
		}
	}
	
	/// <summary>
	/// Removes the tile under the cursor, and energy is spent only when a tile is removed. A tile
	/// in a completed line is protected: it plays the nope sound and shows the laser at no cost. An
	/// empty cell does nothing, and an unlocked but unaffordable drill plays the nope sound.
	/// </summary>
	public void UseDrill() {
		if (!scriptedSequence && !gamePaused && HaveResourcesForPowerUp(PowerUpType.Laser) && IsLookingAtBoard ())
		{
			Debug.Log ("Using Drill");
			allPUpsUsedThisLevel++;
			ClearSelected();
			bool protection = false;
			bool drilled = DrillCurrentPiece (out protection);

			if (drilled)
			{
				UsePowerUpResources (PowerUpType.Laser);
				PlaySoundEffect (clip_drill);
				StartCoroutine(DoLaserEffect());
			}
			else if (protection)
			{
				PlaySoundEffect (clip_nope_powerup);
				StartCoroutine(DoLaserEffect());
			}
		}
		else if (!scriptedSequence && !gamePaused && IsPowerUpUnlocked (PowerUpType.Laser)  && IsLookingAtBoard ())
		{
				PlaySoundEffect (clip_nope_powerup);
		}
	}

	int nextLaser = 0;
	/// <summary>
	/// Shows laserEffect for 0.1 s at the next laser's local pose relative to the controller,
	/// cycling through the lasers.
	/// </summary>
	IEnumerator DoLaserEffect() {
		GameObject laser = lasers[nextLaser];
		laserEffect.transform.rotation = GetControllerQuat() * laser.transform.localRotation;
		laserEffect.transform.position = GetControllerPosition() + GetControllerQuat() * laser.transform.localPosition;
		laserEffect.GetComponent<MeshRenderer>().material = laser.GetComponent<MeshRenderer>().material;
		laserEffect.SetActive (true);
		yield return new WaitForSeconds (0.1f);
		laserEffect.SetActive (false);
		nextLaser = (nextLaser + 1) % lasers.Length;
	}

	public float waitAmount;
	
	IEnumerator Pause_CR() {
		yield return new WaitForSeconds(waitAmount);
		Debug.Log("NOT SUPPORTED");
	}

	/// <summary>
	/// Waits out the EMP duration, stopping if a scripted sequence starts. It then blasts every
	/// unused tile whose centre lies within destructEffectAngle of the pointing direction (30
	/// degrees means a dot product above 0.866) and destroys flying floaters in those cells.
	/// </summary>
	IEnumerator EMP_CR()
	{
		bool deactivated = false;
		while(EMPEffect.elapsed < EMPEffect.duration)
		{
			yield return null;
			if (scriptedSequence)
			{
				deactivated = true;
				break;
			}
		}

		if (!deactivated)
		{
			List<HexFloater> toRemove = new List<HexFloater>();
			for(int x = 0; x < CellMap.GetLength (0); ++x) {
				for (int y = 0; y < CellMap.GetLength (1); ++y) {
					Vector3 vv = GetCentre (x, y);
					
					float val = Vector3.Dot (vv.normalized, GetControllerForward());
					if (val > Mathf.Cos(destructEffectAngle * Mathf.Deg2Rad))
					{
						CellInfo cell = GetCell(x, y);
						if (!cell.used)
						{
							BlastCell (x, y, false);
						}
						List<HexFloater> floaters = GetCell (x, y).floaters;
						foreach (var floater in floaters) {
							if (floater != null)
								if (floater.flying == true) {
									toRemove.Add (floater);
								}
						}
					}

				}
			}
			// Collected during the scan and destroyed afterwards, with totalFloaters lowered for
			// each.
			foreach (var floater in toRemove) {
				totalFloaters--;
				floater.DoDestroy ();
			}
			while (EMPEffect.IsActive ()) {
				yield return null;
			}
			UpdateCursors ();
		
			PlaySoundEffect (clip_destruct);
		}
	}

	/// <summary>
	/// Needs a held piece. Replaces it with a flash effect at its centre of mass times 100, larger
	/// for multi-segment pieces, and ends the twist effect.
	/// </summary>
	public void DoDestruct()
	{
		//Explode the floater and create a flash effect
		GameObject fad = (GameObject) Instantiate (flashAwayPrefab);
		fad.transform.position = this.selectedFloaterCOM * 100;
		fad.transform.rotation = this.selectedFloater.transform.rotation;
		if (selectedFloater.numSegments > 1)
			fad.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);

		selectedFloater.DoDestroy();
		selectedFloater = null;
		twistEffect.Reset ();
		UpdateCursors ();

		PlaySoundEffect (clip_destruct);
	}
	
	/// <summary>
	/// Cannot stack, so it is ignored while EMP is active. Energy is spent at activation, and the
	/// blast happens when EMP_CR finishes.
	/// </summary>
	public void UseEMP() {
		if (!scriptedSequence)
		if (!gamePaused)
		if (!EMPEffect.IsActive())
		{
			if (HaveResourcesForPowerUp(PowerUpType.EMP))
			{
				Debug.Log ("Using Emp");
				allPUpsUsedThisLevel++;
				UsePowerUpResources (PowerUpType.EMP);
				EMPEffect.Activate ();
				StartCoroutine(EMP_CR());
			}
			else
			{
				if(IsPowerUpUnlocked (PowerUpType.EMP))
				{
					PlaySoundEffect (clip_nope_powerup);
				}
			}
		}
	}
	
	/// <summary>
	/// While freeze is active, LevelCoroutine spawns nothing; it cannot be restarted until it ends.
	/// </summary>
	public void UseFreeze() {
		if (!scriptedSequence)
		if (!gamePaused)
		if (!freezeEffect.IsActive())
		{
			if (HaveResourcesForPowerUp(PowerUpType.Freeze))
			{
				Debug.Log ("Using Freeze");
				allPUpsUsedThisLevel++;
				freezeEffect.Activate ();
				UsePowerUpResources (PowerUpType.Freeze);
			}
			else
			{
				if(IsPowerUpUnlocked (PowerUpType.Freeze))
				{
					PlaySoundEffect(clip_nope_powerup);
				}
			}
		}
	}

	void ClearVisitedFlags() {
		for(int x = 0; x < CellMap.GetLength(0); ++x) {
			for (int y = 0; y < CellMap.GetLength(1); ++y) {
				CellMap[x,y].visited = false;
			}
		}
	}
	
	public void SetRotateSwipeSize(float x) {
		swipeControl.swipeThreshold = x;
	}
	
	/// <summary>
	/// Remembers a floater tapped directly; ProcessTappedFloat consumes it on release.
	/// </summary>
	public void OnTappedFloat(HexFloater floater) {
		tappedFloater = floater;
	}

	/// <summary>
	/// A tap on the grid: trigger release with a tracked remote, or a centre tap on the touchpad
	/// otherwise.
	/// </summary>
	public bool GridTap() {
		if (malibuActive) return GetControllerButtonUp (); else return swipeControl.swipeOutput == SwipeControl.SwipeOutputs.CentreTap;
	}

	// tap without rotation, possible transfer to main grid
	void ProcessTappedFloat() {
		// Skipped when the pointer is on an occupied board cell. IsLookingAtBoard is tested first,
		// so GetCell never receives an off-board row.
		if (!IsLookingAtBoard () || !GetCell (cursorX, cursorY).occupied)
		if (tappedFloater != null && tappedFloater.gameObject != null && CanPickAndPlace() && !selectedFloater && GridTap()) {
				// Clearing the swipe result stops OnRelease's GridTap check from treating the same
				// touchpad tap as a drop.
				swipeControl.swipeOutput = SwipeControl.SwipeOutputs.None;
				SelectFloater (tappedFloater);
		}
		tappedFloater = null;
	}

	/// <summary>
	/// During the tutorial only selectableFloater can be taken. Records the roll start for
	/// rotation, resets the timeout, stops the piece's flight, and computes selectedOffset as the
	/// inverse of the transform Update applies, so on the first frame the piece stays where it was
	/// instead of jumping to the pointer.
	/// </summary>
	void SelectFloater(HexFloater floater) {
		if (tutorial && selectableFloater != floater && !gameover) {
			return;
		}
		malibuRotationStart = GetControllerQuat (false).eulerAngles.z;
		PlaySoundEffect(clip_select);
		selectedFloater = floater;
		selectTime = 0;

		selectedFloater.name += "SELECTED";
		selectedFloater.SetFlying(false); //selected floaters arent flying (some may not have landed yet, and some may have landed already.
		MyUtil.RecursiveLayerSet (selectedFloater.transform, 0);

		Quaternion sf_rot = RollFreeQuat(GetControllerQuat ());

		Quaternion spin = YawOnlyQuat(GetControllerQuat());

		Vector3 N1 = MakeOnGridPos (floater.transform.localPosition);
			
		Vector3 N2 = MakeOnGridPos (GetControllerForward());
		Quaternion localQuat = selectedFloater.GetLocalQuat();
		selectedOffset =
			Quaternion.Inverse (flip * localQuat) * Quaternion.Inverse (spin) * (N1 - N2);

		selectedQuaternion = YawOnlyQuat (Quaternion.Inverse (sf_rot) * floater.transform.localRotation);
			
		selectedDistance = floater.transform.localPosition.magnitude;
		selectedTime = Time.time;
	}
	
	// not only grid - stops floaters going off grid
	Vector3 MakeOnGridPos(Vector3 p) {
		// variable y in/out of grid
		Vector3 horiz = p;
		// Scales p so that its horizontal distance equals gridRadius, then clamps the height: (0,
		// 0.2, 1) with radius 0.5 becomes (0, 0.1, 0.5). A zero horizontal length is nudged to
		// avoid dividing by zero.
		horiz.y = 0;
		float dist = horiz.magnitude;
		if (dist == 0) dist = 0.000001f;
		Vector3 newp = p * gridRadius / dist;
		
		newp.y = Mathf.Clamp (newp.y, -maxLookY, maxLookY);
		
		return newp;
	}
	
	bool CanPickAndPlace(){
		return (!scriptedSequence && !gamePaused && !drillEffect.IsActive());
	}

	float rotateSwipeStartPos;
	float swipeStartPos;

	public void SetAllowMultipleRotates(bool x) {
		allowMultipleRotates = x;
	}
	
	/// <summary>
	/// rotateSwipeStartPos equals swipeStartPos until the first rotation of a touch moves it, so
	/// without allowMultipleRotates a touch rotates at most once.
	/// </summary>
	bool CanRotateThisTouch() {
		//Don't rotate if a gesture at the start appeared to be a tap.
		return allowMultipleRotates || rotateSwipeStartPos == swipeStartPos;
	}
	
	HexFloater tappedFloater; // Which floater the player has tapped on (and is released before tapping to rotate).
	int cursorDownX;
	int cursorDownY;
	
	/// <summary>
	/// Seconds the current piece has been held, reset by SelectFloater.
	/// </summary>
	float selectTime;

	/// <summary>
	/// With tracked remotes, the press picks up a piece (or drops one still held) and the release
	/// in OnRelease drops it, giving drag-to-place. Both modes record where the swipe started.
	/// </summary>
	void OnTap() {
		if (malibuActive)
			OnSelect (true, true);
		rotateSwipeStartPos = swipeStartPos = swipeControl.integratedMousePosition.y;
		cursorDownX = cursorX;
		cursorDownY = cursorY;

		textMessageSystem.OnTap (gamePaused);

		// The drill counts as used only if the tap was on the board.
		if (drillEffect.IsActive() && IsLookingAtBoard ())
			drillEffect.used = true;
	}

	/// <summary>
	/// Each swipeThreshold of vertical finger travel while holding rotates the piece once and moves
	/// the reference point.
	/// </summary>
	void OnUpdateTapDown() {
		if (selectedFloater != null && CanRotateThisTouch())
		{
			if (swipeControl.integratedMousePosition.y > rotateSwipeStartPos + swipeControl.swipeThreshold)
			{
				OnRotate(-1);
				rotateSwipeStartPos += swipeControl.swipeThreshold;
			}
			if (swipeControl.integratedMousePosition.y < rotateSwipeStartPos - swipeControl.swipeThreshold)
			{
				OnRotate(1);
				rotateSwipeStartPos -= swipeControl.swipeThreshold;
			}
		}
	}

	/// <summary>
	/// Places a tile directly, facing the cylinder axis, with line checking as for a real
	/// placement.
	/// </summary>
	void Debug_AddPiece(int x, int y, int color) {
		GameObject instance = (GameObject)Instantiate (HexControl.instance.TilePrefabs[color]);
		MyUtil.RecursiveLayerSet (instance.transform, 17);
		instance.transform.localScale = new Vector3(hexSize, hexSize, hexSize);
		instance.transform.SetParent (this.hexGrid.transform);
		MyUtil.RecursiveLayerSet(instance.transform, monoLayer);
		
		instance.transform.localPosition = GetCentre(x, y);
		Vector3 pp = -instance.transform.localPosition;
		pp.y = 0;
		instance.transform.localRotation = Quaternion.LookRotation(pp.normalized, Vector3.up);
		cellsObjects.Add(instance);
		AddCell(new Vector2(x, y), color, instance, true);
	}

	bool IsLookingAtBoard() {
		return cursorY >= 0 && cursorY < numRows;
	}
	
	/* implicitly involves the current cursor map position */
	bool DrillCurrentPiece (out bool protectedPiece) {
		// Removes the tile at cursorX, cursorY unless it belongs to a completed line, in which
		// case protectedPiece is set instead. The cursor must be on the board.
		protectedPiece = false;
		HexControl.CellInfo destinationCell = HexControl.instance.GetCell(cursorX, cursorY);

		if (destinationCell.occupied) {
			if (!destinationCell.used) {
				destinationCell.cellObject.AddComponent<FlyAway>().duration = 1;
				destinationCell.SetUnoccupied();
				occupiedCells--;
				destinationCell.cellObject = null; //important! removes reference to the object (which the FlyAway will destroy eventually)
				return true;
			} else { // protected
				protectedPiece = true;
				return false;
			}
		} else {	
			return false;
		}
	}
	
	public void OnFloatLookedAt(HexFloater floater) {
		if (drillEffect.IsActive () && drillEffect.used) {
				Destroy (floater.gameObject);
		}
	}
	
	/// <summary>
	/// Skips an in-progress map wait, then handles a direct floater tap, then a grid tap. Touchpad
	/// releases may pick up or drop; tracked-remote releases only drop. A used drill ends on
	/// release.
	/// </summary>
	void OnRelease() {
		if (planetMapping) {
			MyUtil.SkipWait ();
		}
		
		ProcessTappedFloat();

		if (GridTap())
			OnSelect(!malibuActive, true);
		
		if (drillEffect.IsActive() && drillEffect.used) {
			drillEffect.Reset ();
		}
		
	}

	/// <summary>
	/// Lines found during one placement or landing; CheckForLine adds to it and PostAddCellChecks
	/// reads it.
	/// </summary>
	int linesMade;
	
	// when you pick up or put down a floater
	void OnSelect(bool canPick=true, bool canDrop=true) {

		//Cheat spawn a piece.
		if(piecePlacingMode)
		{
			Debug_AddPiece(cursorX,cursorY, piecePlacingColor);
			Debug.Log (cursorX +", " + cursorY + ", " + piecePlacingColor + " ,");
			return;
		}
		
		// Reset here, counted up by CheckForLine during the drop, and read by PostAddCellChecks.
		linesMade = 0;

		if (CanPickAndPlace()) {

			if (selectedFloater) {
				if (canDrop) {
					// try drop selected floater
					Vector2 cellPos = new Vector2 (currentX, currentY);
					// During the tutorial only allowedPlacePosition accepts a drop, and only while
					// allowedToPlace is set.
					if (!tutorial || (cellPos == allowedPlacePosition && allowedToPlace)) {
						// Every segment must land inside the rows on a free cell. Columns wrap, so
						// only rows are range-checked.
						Vector2[] positions = GetFloatCellPositions (selectedFloater, cellPos);
						bool isValid = true;
						foreach (var p in positions)
						{
							if (p.y < 0 || p.y >= numRows || CellMap [(int)p.x, (int)p.y].occupied)
								isValid = false;	
						}
						if (isValid) {
							var floats_added = ConvertFloaterToCells (selectedFloater, cellPos);

							ClearFloatersBehindCell (floats_added);
							selectedFloater.DoDestroy ();
							selectedFloater = null;
							selectedTime = Time.time;

							PlaySoundEffect (clip_place);
							// Twist is spent per piece.
							twistEffect.Reset ();
							UpdateCursors ();

							PostAddCellChecks ();
							if (currentHighLight)
							{
								GameObject.Destroy(currentHighLight);
							}
						} else {
							PlaySoundEffect (clip_nope_place);
						}
					} else if(tutorial && cellPos != allowedPlacePosition && allowedToPlace) {
						PlaySoundEffect (clip_nope_badplacement, 0.9f, 1);

						textMessageSystem.RegisterPlaceFail (cellPos);
					}
				}
			} else if (canPick && selectedFloater == null && IsLookingAtBoard ()) {
				// try pick up floater
				HexControl.CellInfo destinationCell = HexControl.instance.GetCell (cursorX, cursorY);
				// Only a free cell with an approaching floater can be picked, and the first
				// floater in its list is taken.
				if (!destinationCell.occupied && destinationCell.floaters.Count > 0) { 
					SelectFloater (destinationCell.floaters [0]);
				}
			}
		}
	}

	bool messageSystemLocked;
	/// <summary>
	/// The first call turns the message pivot and locks it; later calls do nothing until
	/// UnlockMessageSystem.
	/// </summary>
	public void CentreMessageSystem(bool useControlPanel=true) {
		if (!messageSystemLocked) {
			ActuallyCentreMessageSystem (useControlPanel);
			messageSystemLocked = true;
		}
		//When the system is locked it'll stay translated in the direction it was heading.
	}
	public void UnlockMessageSystem() {
		messageSystemLocked = false;
	}
	/// <summary>
	/// Turns the message pivot to the heading of the control panel or the camera, dropping pitch
	/// and roll.
	/// </summary>
	public void ActuallyCentreMessageSystem(bool useControlPanel) {
		Transform t = Camera.main.transform;
		//remove x and z
		Vector3 v;
		if (useControlPanel) {
			v = controlPanelPivot.rotation.eulerAngles;
		} else {
			v = t.rotation.eulerAngles;
		}
		v.x = v.z = 0;
		Quaternion q = Quaternion.Euler(v); //spin
		messageSystemPivot.localRotation = q;
	}

	/// <summary>
	/// Set only when an infinite run ends; it stops further lines and scoring.
	/// </summary>
	bool gameover;
	/// <summary>
	/// Infinite-mode lines that are flashing but not yet blasted. The board is not judged full
	/// while any remain.
	/// </summary>
	int lineBlastPending;
	/// <summary>
	/// Set during level completion. It blocks spawning, input and power-ups, and aborts a pending
	/// EMP.
	/// </summary>
	[NonSerialized] public bool scriptedSequence;
	bool didTutorialOnLevel0;
	[NonSerialized] public bool gamePaused;
	bool FirstLevelHasChargeVessels;
	/// <summary>
	/// True while ShowSystemMap runs, so a release skips its waits.
	/// </summary>
	bool planetMapping;

	/// <summary>
	/// Runs after tiles are added. Infinite mode ends when the board is full, no line was made and
	/// none is pending. In normal play before the target is met, a full or hopeless board ends in
	/// the stuck message if no bomb or EMP is affordable, or suggests a power-up before stage 4.
	/// Otherwise hints suggest touching top and bottom or blasting, each shown while its AppState
	/// flag is unset.
	/// </summary>
	void PostAddCellChecks ()
	{
		if (linesMade > 0)
			OnLineMade();

		if (infiniteMode && occupiedCells == numColumns * numRows && linesMade == 0 && !gameover && lineBlastPending <= 0)
		{
			AppState.instance.LogEvent ("InfiniteEnd", infiniteLineCount);
			AppState.instance.LogEvent ("InfiniteScore", infiniteScore);
			AppState.instance.RegisterScore(infiniteScore);
			StartCoroutine (LoseEffectCoroutine (true));
			StartCoroutine (textMessageSystem.InfiniteModeEnd ());
			gameover = true;
		}
		else if (linesMadeThisLevel.Count < currentLineTarget && !infiniteMode)
		{
			if (occupiedCells == numColumns * numRows || lineNotPossible)		
			{
				// check for lose condition
				Debug.Log ("Grid full with no win charge = " + currentEnergy);
				bool hascharge; 
				
				// Ways out of a full board: an affordable bomb, the cheat, or an unlocked and
				// affordable EMP.
				hascharge = currentEnergy >= powerUps [(int)PowerUpType.Bomb].cost || powerUpCheat || IsPowerUpUnlocked (PowerUpType.EMP) && currentEnergy >= powerUps[(int)PowerUpType.EMP].cost;

				if (!hascharge) {
					Debug.Log ("No way out!");
					AppState.instance.LogEvent ("GameOver" + AppState.instance.EncodeStageOrLevel(currentLevel), (int) (Time.time - levelStartTime));

					AppState.instance.LogEvent ("LevelOver" + AppState.instance.EncodeStageOrLevel(currentLevel), allPUpsUsedThisLevel - bombsUsedThisLevel);
					StartCoroutine (LoseEffectCoroutine(true));

					StartCoroutine (textMessageSystem.YoureStuck());
					
					AppState.instance.youreStuckMessageUsed = true;
				} else if (GetStageFromLevel (currentLevel) < 4) {
					Debug.Log ("Showing use a power up message");
					StartCoroutine (LoseEffectCoroutine(false));
					StartCoroutine (textMessageSystem.UseAPowerUp());

					AppState.instance.UseAPowerUpMessageUsed = true;
				}
			} else if (currentLongestLine >= longLineMessageTrigger 
						&& GetStageFromLevel (currentLevel) <= 1 
				           && !AppState.instance.hardModeActive 
				           && !AppState.instance.ConnectTopBottomMessageUsed) {
				Debug.Log ("Touch top and bottom");
				StartCoroutine (textMessageSystem.YouShouldTouchTopAndBottom ());

				AppState.instance.ConnectTopBottomMessageUsed = true;
			} else if (occupiedCells > (numColumns * numRows) * helpPercentage 
						&& GetStageFromLevel (currentLevel) <= 1 
				           && !AppState.instance.hardModeActive 
				           && !AppState.instance.UseAPowerUpMessageUsed
				           && currentEnergy >= powerUps [(int)PowerUpType.Bomb].cost) {

				Debug.Log ("Consider blast");
				StartCoroutine (textMessageSystem.ConsiderBlast ());

				AppState.instance.UseAPowerUpMessageUsed = true;
			}
		}
	}

	/// <summary>
	/// Collects complete lines from the board, marks their tiles used and flashing, and adds them
	/// to linesMadeThisLevel. Infinite mode raises difficulty, score and charge; normal mode
	/// compares against the target to run either the final-line or the ordinary-line sequence.
	/// </summary>
	void OnLineMade () {

		List<Vector2[]> lines = FindCompleteLines();
		if (lines.Count > 0) {

			if (infiniteMode)
			{
				infiniteLineCount += lines.Count;
				// After n lines both values scale by infinitePower^n: with 1.05 and 20 lines, the
				// interval is divided and the speed multiplied by about 2.65.
				spawnInterval = infiniteStartSpawnInterval * Mathf.Pow(infinitePower, -infiniteLineCount);
				approachSpeed = infiniteStartApproachSpeed * Mathf.Pow(infinitePower, infiniteLineCount);
				// Lowered by CompleteLineCoroutine once it has blasted the line.
				lineBlastPending++;
			}

			linesMadeThisLevel.AddRange(lines);
				
			List<HexControl.CellInfo> cells = GetCellsFromLines(lines);
				
			foreach (HexControl.CellInfo cell in cells) {
				cell.used = true;
				MeshRenderer meshRenderer = cell.cellObject.transform.Find("GameObject").GetComponent<MeshRenderer>();
				if (meshRenderer)
				{
					meshRenderer.material = hexMaterialFlash;
				}
			}
			if (infiniteMode && !gameover)
			{
				// One point of score and infiniteModeChargePerCell of energy per tile in the new
				// lines.
				infiniteScore += cells.Count;
				UpdateStageDisplay();
				StartCoroutine(CompleteLineCoroutine());
				AddCharge(cells.Count * infiniteModeChargePerCell);
			}
			else if (linesMadeThisLevel.Count >= currentLineTarget) {
				Debug.Log ("Complete line final");
				StartCoroutine (CompleteFinalLineCoroutine ());
			} 
			else if (linesMadeThisLevel.Count < currentLineTarget) {
				Debug.Log ("Complete line " + linesMadeThisLevel.Count);
				StartCoroutine (CompleteLineCoroutine ());
			}

			UpdateCursors();
		}
	}

	public void SetTwistOn(bool b) {
		twistEffect.activeOverride = b;
	}

	List<HexControl.CellInfo> GetCellsFromLines (List<Vector2[]> lines)
	{
		List<HexControl.CellInfo> cells = new List<HexControl.CellInfo>();
		foreach (Vector2[] l in lines) foreach (Vector2 cell in l) {
				HexControl.CellInfo c = GetCell (cell);
				cells.Add (c);
			}
		return cells;
	}

	
	/// <summary>
	/// Plays a spatial sound at a fifth of the lines' average position and flashes until the flash
	/// ends or another line arrives. In infinite mode it then blasts every line tile and its
	/// neighbours and clears the lines. lineIndex is the line count at the start, so a newer line
	/// cuts the older effects short.
	/// </summary>
	IEnumerator CompleteLineCoroutine ()
	{
		int lineIndex = linesMadeThisLevel.Count;

		List<HexControl.CellInfo> cells = GetCellsFromLines (linesMadeThisLevel);
		
		Vector3 pos = Vector3.zero;
		int c = 0;
		foreach (var cell in cells) {
			c++;
			pos += cell.cellObject.transform.position;
		}
		PlaySoundEffect(clip_linebutnotwin,pos/c*0.2f, spatializedEffectGroup);

		float startTime = Time.time;
		yield return StartCoroutine(TileFlashCoroutine (lineIndex)); // stop flashing if another line has been added

		startTime = Time.time;
		if (infiniteMode)
			while (Time.time < startTime + 0.5f && lineIndex == linesMadeThisLevel.Count) {
				hexMaterialFlash.SetFloat("saturation", (Time.time - startTime)*tweak);
				yield return null;	
			}
		if(infiniteMode)
		{
			foreach (var l in linesMadeThisLevel) {
				foreach (var v in l) {
					BlastCell (GetCell (v), 1.0f, false);
					foreach (var neigh in Neighbours(v))
					{
						BlastCell (GetCell (neigh), 1.0f, false);
					}
				}
			}
			linesMadeThisLevel.Clear(); //delay the clear so that the line isnt moved with other cells.
			lineBlastPending--;
		}
	}

	/// <summary>
	/// Drives flash saturation and grid glow along bumpCurve for 0.3 s in infinite mode or 1 s
	/// otherwise. A lineIndex of -1 disables the early stop.
	/// </summary>
	IEnumerator TileFlashCoroutine (int lineIndex = -1)
	{
		float duration = infiniteMode ? 0.3f : 1;
		MyUtil.Progress prog = new MyUtil.Progress (duration);
		
		//and if the total lines doesnt change.
		while (!prog.finished && (lineIndex == -1 || lineIndex == linesMadeThisLevel.Count)) {
			
			hexMaterialFlash.SetFloat("saturation", bumpCurve.Evaluate (prog.fraction));
			hexGridMesh.makeLineIntensity = bumpCurve.Evaluate (prog.fraction);
			yield return null;
		}			
	}

	/// <summary>
	/// Starts the win clip after delayWinMusic and flashes once it reaches flash2SampleTime or
	/// stops playing.
	/// </summary>
	IEnumerator WinEffectCoroutine() {
		yield return new WaitForSeconds (delayWinMusic);
		winSource.Play ();
		while (winSource.isPlaying && winSource.timeSamples < flash2SampleTime) {
			yield return null;
		}
		StartCoroutine(TileFlashCoroutine ());
	}

	void SetAllHexMaterials(Material m)
	{
		for(int i = 0; i < CellMap.GetLength(0); ++i) {
			for (int j = 0; j < CellMap.GetLength(1); ++j) {
				var obj = CellMap[i,j].cellObject;
				if (obj)
				{
					MeshRenderer meshRenderer = obj.transform.Find("GameObject").GetComponent<MeshRenderer>();
					if (meshRenderer)
					{
						meshRenderer.material = m;
					}
				}
			}
		}
	}

	/// <summary>
	/// Turns every tile to the lose material and animates its saturation, plus the white-out quad
	/// when totally stuck, over 1.8 s, ending early if the board empties. Final values are applied
	/// at the end, and the held piece is removed.
	/// </summary>
	IEnumerator LoseEffectCoroutine(bool totallyStuck)
	{
		MyUtil.Progress prog = new MyUtil.Progress (1.8f);

		SetAllHexMaterials (hexMaterialLose);
		if (totallyStuck) {
			whiteOutQuad.SetActive(true);
		}
		Color initColor = whiteOutMaterial.GetColor("_Color");
		while(!prog.finished && occupiedCells > 0) {
			hexMaterialLose.SetFloat("saturation", bumpCurveLose.Evaluate (prog.fraction));
			initColor.a = whiteOutCurve.Evaluate (prog.fraction);
			whiteOutMaterial.SetColor("_Color", initColor);
			yield return null;
		}
		hexMaterialLose.SetFloat("saturation", bumpCurveLose.Evaluate (1));
		initColor.a = whiteOutCurve.Evaluate (1);
		whiteOutMaterial.SetColor("_Color", initColor);
		ClearSelected();
	}


	string EncodeControlScheme() {
		if (malibuActive) return "_M";
		return "_T";
	}

	/// <summary>
	/// Level completion: stops all effects, logs, clears near floaters and the held piece, and
	/// advances currentLevel. It then either runs the ending, or awards energy cells by flipping
	/// the line tiles, plays announcements and starts the next level. scriptedSequence stays set
	/// from the advance until the new level.
	/// </summary>
	IEnumerator CompleteFinalLineCoroutine ()
	{

		// Captured before currentLevel++ so the map shows the finished stage.
		int stageOfLastLevel = currentStage;
		freezeEffect.Reset ();
		twistEffect.Reset ();
		drillEffect.Reset ();
		EMPEffect.Reset ();

		AppState.instance.LogEvent ("LevelComplete" + EncodeControlScheme() + AppState.instance.EncodeStageOrLevel(currentLevel), (int) (Time.time - levelStartTime));
		AppState.instance.LogEvent ("LevelOver" + EncodeControlScheme() + AppState.instance.EncodeStageOrLevel(currentLevel), allPUpsUsedThisLevel - bombsUsedThisLevel);
		Debug.Log ("Completed level " + currentLevel + ", time = " + (Time.time - levelStartTime) + " Bombs used = " + bombsUsedThisLevel + " All power ups used = " + allPUpsUsedThisLevel);

		SetCursorHidden (true);

		// 1.25 times the start range, so with a range of 5 floaters within 6.25 are removed.
		ClearNearFloaters(1.25f);
		ClearSelected();
		
		// Decided before the increment: finishing level 43, or the cheat, completes the game.
		bool gameComplete = winGameThisTime || !(currentLevel < GetLastLevel ());

		if (!dontAdvanceLevel) {
			currentLevel++;
			CalculateLegacyLevel ();
		}

		scriptedSequence = true;

		BlastAllBut (linesMadeThisLevel);
		
		hexMaterialFlash.SetFloat("saturation", 0);
		
		
		AudioSource audio = null;
		if (!gameComplete && !noMusic) {
			audio = PlaySoundEffect(clip_complete);
		}

		List<HexControl.CellInfo> cells = GetCellsFromLines (linesMadeThisLevel);
		
		if(!gameComplete) {
			StartCoroutine(WinEffectCoroutine());
		}

		float startTime = Time.time;
		// Game completion uses a four-second music fade, and this overwrites the field for the
		// rest of the scene.
		if (gameComplete) fadeOutTime = 4;
		while(Time.time - startTime < fadeOutTime) {
			musicSource.volume = 1-(Time.time - startTime)/fadeOutTime;
			yield return null;
		}
		musicSource.Pause();
		musicSource.volume = 1;
		
		if (gameComplete) {
			Debug.Log("Game won");
			AppState.instance.LogEvent ("GameWon" + (AppState.instance.hardModeActive ? 1 : 0));
			yield return StartCoroutine(GameCompleteCoroutine(cells));
		} else {
			if (noMusic) {
				yield return new WaitForSeconds(flashSampleTime / 32000f);
			} else {
				while(audio.isPlaying && audio.timeSamples < flashSampleTime) {
					yield return null;
				}
			}

			startTime = Time.time;
			if (cells.Count > 0) {
				yield return StartCoroutine (TileFlashCoroutine ());
			}
			
			ParticleControler pc = FindObjectOfType<ParticleControler>();
			bool awardedAny = false;
			
			foreach (Vector2[] line in linesMadeThisLevel)
			{
				// logic for guaranteed power up
				List<PowerUpType> powerUps = new List<PowerUpType>();
				int i = 0;
				//for setting power up probability
				float prob = GetPowerUpProb(GetCell(line[0]).color);
				// Energy cells per line: prob × length truncated, plus one with chance prob × 2,
				// at least currentPowerUpMin, none after level 0 without charge vessels, and at
				// most the line length. prob 0.2 on six tiles gives 1, rising to 2 with a 40
				// percent chance, and 2 anyway when the minimum is 2.
				int totalAwarded = (int) (prob * line.Length);
				if (UnityEngine.Random.value < prob * 2) totalAwarded++;
				if (totalAwarded < currentPowerUpMin) totalAwarded = currentPowerUpMin;
				// currentLevel has already advanced, so 1 here means level 0 was just finished.
				if (currentLevel == 1 && !FirstLevelHasChargeVessels) totalAwarded = 0;
				if (totalAwarded > line.Length) totalAwarded = line.Length;
				Debug.Log (string.Format("Energy boost {0} + {1} = {2}", currentEnergy, totalAwarded * 10, Mathf.Min(currentEnergy + totalAwarded * 10, 100)));

				int[] positions = MyUtil.GetRandomChoice(line.Length, Mathf.Min(line.Length, totalAwarded));
				bool[] powerUpAwarded = new bool[line.Length];
				foreach (int position in positions) {
					powerUpAwarded [position] = true;
				}
				awardedAny |= totalAwarded > 0;

				startTime = Time.time;
				int cellindex = 0;
				// Flips are staggered by timePerCell and each lasts twice that, so consecutive
				// flips overlap by half: 2.43 s over 6 cells gives 0.405 s steps and 0.81 s flips.
				// cells holds every line's tiles, while cellindex and startTime restart for each
				// line.
				float timePerCell = flipOverDuration / cells.Count;

				foreach (Vector2 cell in line)
				{
					HexControl.CellInfo cellInfo = GetCell(cell);
					GameObject cellObject = cellInfo.cellObject;

					GameObject powerUp = null;
					if (powerUpAwarded[i])
						powerUp = AssignPowerUp ((int)cell.y);
					i++;

					if(powerUp)
					{
						GameObject child = powerUp.transform.Find("GameObject/PS").gameObject;
						powerUps.Add( (PowerUpType) cellInfo.color);
						powerUp.transform.SetParent(cellObject.transform);
						powerUp.transform.localPosition = powerUpOffset;
						powerUp.transform.localRotation = Quaternion.identity;
						child.transform.localRotation = Quaternion.LookRotation (cellObject.transform.position.normalized);
					}

					yield return null;
					float rotation = 0;
					
					Quaternion startRot = cellObject.transform.localRotation;

					while (rotation < 180)
					{
						float timeOnCell = Time.time - startTime - cellindex * timePerCell;

						// The angle grows by 180 degrees over 2 × timePerCell, counted from this
						// cell's start slot.
						rotation = timeOnCell * 360 / ( 2 * timePerCell);
						rotation = Mathf.Min(180, rotation);
						cellObject.transform.localRotation = (Quaternion.AngleAxis (rotation, Vector3.up) * startRot);
						yield return null;
					}
					cellindex ++;
				}
			}
			if (currentLevel == 2) {
				yield return StartCoroutine(textMessageSystem.EnergyCellsCoroutine());

			}


			if (awardedAny)
			{
				pc.DoEffect();
				yield return new WaitForSeconds (5.5f);
				SetCursorHidden (true);
			} else {
				yield return new WaitForSeconds (2.8f);
			}
			
			yield return StartCoroutine(LevelAnnouncementsCoroutine(stageOfLastLevel));
			
			// The first level of a new stage gets its sky tint at once, while the screen is dark.
			if (GetLevelWithinStage (currentLevel) == 0)
				ChangeSkyImmediate();

			yield return new WaitForSeconds(1.8f);
			SetCursorHidden (false);

			// The grid is cleared and input unblocked before UpdateLevel sets up the next level.
			ClearPanel ();
			scriptedSequence = false;
			
			UpdateLevel();
			StartCoroutine(FadeIn(1));
			
			PlaySoundEffect(clip_restart);
			hexGridMesh.Surge();
			musicSource.Play ();
			UnlockMessageSystem();
		}
	}

	/// <summary>
	/// Blends the tint from the previous stage's colour to the current one over two seconds.
	/// </summary>
	IEnumerator ChangeSky() {
		Color initialColor = zoneColors [Math.Max (currentStage - 1, 0)];
		Color nextColor = zoneColors [currentStage];
		
		MyUtil.Progress prog = new MyUtil.Progress (2);
		while (!prog.finished) {
			yield return null;
			SkyBoxMaterial.SetColor ("_Tint", initialColor * (1 - prog.fraction) + nextColor * prog.fraction);
		}
	}

	void ChangeSkyImmediate() {

		Color nextColor = zoneColors [currentStage];

		SkyBoxMaterial.SetColor ("_Tint", nextColor);
	}
	/// <summary>
	/// Timed ending: unlocks hard mode and plays the completion music fading up from 5 percent. It
	/// then blasts the final lines over 1.8 s, shows messages, lowers the gantry and the player,
	/// and brightens sky and earth. Finally it fades to white then black, shows the final message
	/// and restarts at Intro as a new game.
	/// </summary>
	IEnumerator GameCompleteCoroutine (List<HexControl.CellInfo> cells)
	{
		// Remembered before unlocking so the final message knows whether hard mode is new.
		bool unlockingHardMode = !AppState.instance.hardModeUnlocked;
		AppState.instance.UnlockHardMode ();
		doingEnding = true;

		yield return new WaitForSeconds(3);

		AudioSource musicSource = transform.Find("GameComplete").GetComponent<AudioSource>();
		musicSource.Play ();
		musicSource.volume = 0.05F;
		MyUtil.Progress prog = new MyUtil.Progress(3); while(!prog.finished)
		{
			musicSource.volume = prog.fraction * 0.95F + 0.05F;
			yield return null;
		}

		yield return new WaitForSeconds(3);
		StartCoroutine(BlastCellsEnding(cells));
		
		yield return new WaitForSeconds(3);
		yield return StartCoroutine(textMessageSystem.GameCompleteCoroutine());
		yield return new WaitForSeconds(1);
		

		StartCoroutine(hexGridMesh.DoEnding());
		
		yield return new WaitForSeconds(5.3f);

		// reveal earth and gantry
		earth.SetActive(true);
		StartCoroutine(LowerGantryCR());
		
		yield return new WaitForSeconds(3);
		StartCoroutine (LaunchStreaks());

		yield return new WaitForSeconds(3.8f);
		streakSpeed = 5;
			
		yield return new WaitForSeconds(1.2f);	

		StartCoroutine (BrightenSky ());
		
		yield return new WaitForSeconds (5.0f);
		StartCoroutine(LowerPlayerCR());
		yield return new WaitForSeconds (12.0f);
		StartCoroutine (LightEarth ());
		yield return new WaitForSeconds (6.0f);
		FadeToWhite (5);
		yield return new WaitForSeconds (5);
		StartCoroutine(FadeWhiteToBlack());
		yield return new WaitForSeconds (3);

		SkyBoxMaterial.SetFloat ("_Exposure", 0);
		EarthMaterial.SetColor ("_Color", Color.black);
		earth.SetActive (false);
		fader.NoFade ();
		
		yield return StartCoroutine(textMessageSystem.FinalMessage(unlockingHardMode));
		AppState.instance.startingNewGame = true;
		Restart ("Intro");
	}

	/// <summary>
	/// Spreads the blasts evenly over 1.8 s, with each tile flying for 5 s.
	/// </summary>
	IEnumerator BlastCellsEnding(List<HexControl.CellInfo> cells) {
		float delay = 1.8f / cells.Count;
		foreach (var cell in cells) {
			BlastCell (cell, 5.0f, false);
			yield return new WaitForSeconds(delay);
		}
	}
	/// <summary>
	/// Speed rises smoothly to 90 units per second over 5.5 s and holds for 3 s, then the gantry is
	/// hidden.
	/// </summary>
	IEnumerator LowerGantryCR() {
		
		MyUtil.Progress prog = new MyUtil.Progress(5.5f);
		
		Vector3 initialPos = gantry.transform.position;
		float distance = 0;
		float topSpeed = 90;
		while(!prog.finished) {
			// SmoothStep of the squared fraction keeps the early speed low.
			float val = Mathf.SmoothStep (0, topSpeed, prog.fraction * prog.fraction);

			distance += val * Time.deltaTime;
			gantry.transform.position = initialPos + Vector3.down*distance;
			yield return null;
		}
		prog = new MyUtil.Progress(3);
		while(!prog.finished) {
			distance += topSpeed * Time.deltaTime;
			gantry.transform.position = initialPos + Vector3.down*distance;
			yield return null;
		}
		
		gantry.SetActive(false);
	}

	/// <summary>
	/// Same pattern with a top speed of 200 held for 50 s; the message pivot follows the rig.
	/// </summary>
	IEnumerator LowerPlayerCR() {
		
		MyUtil.Progress prog = new MyUtil.Progress(5.5f);
		
		Vector3 initialPos = cameraRig.transform.position;
		float distance = 0;
		float topSpeed = 200;
		while(!prog.finished) {
			float val = Mathf.SmoothStep (0, topSpeed, prog.fraction * prog.fraction);
			
			distance += val * Time.deltaTime;
			cameraRig.transform.position = initialPos + Vector3.down*distance;
			messageSystemPivot.transform.position = cameraRig.transform.position;
			yield return null;
		}
		prog = new MyUtil.Progress(50);
		while(!prog.finished) {
			distance += topSpeed * Time.deltaTime;
			cameraRig.transform.position = initialPos + Vector3.down*distance;
			messageSystemPivot.transform.position = cameraRig.transform.position;
			yield return null;
		}
		
	}

	IEnumerator LightEarth() {
		
		MyUtil.Progress prog = new MyUtil.Progress (15);
		while(!prog.finished) {
			EarthMaterial.SetColor("_Color", Color.black + Color.white * prog.fraction);
			yield return null;
		}
	}

	void FadeToWhite(float duration = 5) {	
		fader.fadeColor = Color.white;
		fader.fadeTime = duration;
		fader.FadeOut(1);
	}

	void FadeToBlack (float duration = 5) {
		FadeToBlack (duration, Color.black);
	}
	/// <summary>
	/// FadeOut targets the colour's alpha, 0.92 for the map backdrop in ShowSystemMap.
	/// </summary>
	void FadeToBlack (float duration, Color color) {
		fader.fadeColor = color;
		fader.fadeTime = duration;
		fader.FadeOut(color.a);
	}
	/// <summary>
	/// Continues from the current fader alpha to targetAlpha over duration, with level = target ×
	/// (1 − togo × (1 − f)). Going from alpha 0.92 to 0.99 starts at 0.9108 and ends at 0.99.
	/// </summary>
	IEnumerator FadeRestOfWayToBlack (float duration, float targetAlpha) {
		float togo = 1 - fader.currentAlpha;
		MyUtil.Progress prog = new MyUtil.Progress(duration);
		while(!prog.finished) {
			fader.SetFadeLevel(targetAlpha * (1-togo * (1-prog.fraction)));
			yield return null;
		}
		fader.SetFadeLevel (targetAlpha);
	}

	/// <summary>
	/// Shifts the fade colour from white to black over three seconds at the current alpha.
	/// </summary>
	IEnumerator FadeWhiteToBlack() {

		MyUtil.Progress prog = new MyUtil.Progress(3);
		while(!prog.finished) {
			fader.fadeColor = Color.black + Color.white*(1-prog.fraction);
			fader.SetMaterialAlpha();
			yield return null;
		}
	}

	IEnumerator FadeIn(float maxAlpha = 1) {
		
		fader.FadeIn (maxAlpha);
		while(fader.currentAlpha > 0) { yield return null; }
	}
	
	/// <summary>
	/// Launches one streak from each object tagged StreakSpawn, facing horizontally away from the
	/// axis, 0.2 s apart.
	/// </summary>
	IEnumerator LaunchStreaks() {
		GameObject[] spawns = GameObject.FindGameObjectsWithTag("StreakSpawn");
		foreach (GameObject spawn in spawns) {
			GameObject streak = (GameObject)Instantiate (streakPrefab);
			streak.transform.position = spawn.transform.position;
			Vector3 v = streak.transform.position;
			v.y = 0;
			streak.transform.rotation = Quaternion.LookRotation(v.normalized);
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Raises the skybox exposure from 1 to 6 over four seconds.
	/// </summary>
	IEnumerator BrightenSky () {
		MyUtil.Progress prog = new MyUtil.Progress (4);
		while (!prog.finished) {
			SkyBoxMaterial.SetFloat("_Exposure", 1 + prog.fraction * 5);
			yield return null;
		}
	}
	
	/// <summary>
	/// Caps energy at 100 and returns whether there is still room.
	/// </summary>
	public bool AddCharge(int c) {
		currentEnergy = Mathf.Min(100, currentEnergy + c);
		UpdateEnergyDisplay();
		return currentEnergy < 100;
	}

	public bool ChargeFull() {
		return currentEnergy >= 100;
	}

	Vector3 GetLineCentre(Vector2[] cells) {
		Vector3 p = Vector3.zero;
		foreach (Vector2 cell in cells)
		{
			CellInfo ci = GetCell(cell);
			p += ci.cellObject.transform.position;
		}
		return p/cells.Length;
	}
	
	/// <summary>
	/// Runs between levels, with currentLevel already advanced. Unlocks the new stage the first
	/// time, tops up energy at a stage start, and shows the map. It then plays power-up
	/// introductions or reminders, the infinite-mode unlock and line-count changes, and fades
	/// nearly to black for the reset.
	/// </summary>
	IEnumerator LevelAnnouncementsCoroutine(int stageOfLastLevel)
	{
		CentreMessageSystem ();

		if (currentLevel == 1 && didTutorialOnLevel0)
		{
			yield return StartCoroutine(textMessageSystem.OnYourOwn());
		}
		else if (currentLevel == 5)
		{
			yield return StartCoroutine(textMessageSystem.EnergyCellsCoroutine2());
		}
		// Shadows the property with the stage of the advanced level.
		int currentStage = GetStageFromLevel(currentLevel);
		if (currentStage > AppState.instance.unlockedStage) {
			AppState.instance.LogEvent ("StageCompletedFirstTime" + AppState.instance.EncodeStageOrLevel(currentStage - 1), AppState.instance.GetStageAttempts () );
			AppState.instance.SetUnlockedStage (currentStage);
		}
		
		int levelWithinStage = GetLevelWithinStage (currentLevel);

		var stageComplete = levelWithinStage == 0;
		// A reminder plays on the third level (offset 2) of every stage after the first.
		var reminder = levelWithinStage == 2 && currentStage > 0;

		if (stageComplete) {
			int prevEnergy = this.currentEnergy;
			// A stage start raises energy to at least newStageEnergy and never lowers it.
			this.currentEnergy = Math.Max(newStageEnergy, this.currentEnergy);
			Debug.Log (string.Format ("New stage energy {0} -> {1}", prevEnergy, this.currentEnergy));
			UpdateEnergyDisplay();
		}

		if (stageComplete) {
			yield return StartCoroutine (ShowSystemMap (levelWithinStage - 1, stageOfLastLevel));

			Debug.Log ("Start wait " + Time.time);

			fader.fadeTime = 1.4f;
			yield return StartCoroutine (FadeIn (fader.currentAlpha));
			Debug.Log ("End wait " + Time.time);
		}

		bool showInfModeUnlock = false;
		// Finishing stage 1, and so arriving at stage 2, unlocks infinite mode once.
		if (stageComplete)
		if (currentStage == 2)
		if (!AppState.instance.infiniteModeUnlocked)
		{
			AppState.instance.UnlockInfMode ();
			showInfModeUnlock = true;
		}


		if (stageComplete || reminder) {
			
			// The power-up introduced by this stage is the first entry whose enableStage equals
			// it, or Bomb if none does.
			PowerUpType newPowerUp = PowerUpType.Bomb;
			for (int i = 0; i < numPowerUpTypes; i++) {
				if (powerUps[i].enableStage == currentStage) {
					newPowerUp = (PowerUpType) i;
					break;
				}
			}
			//Don't remind about a power up that has already been used or reminded of this session.
			if (reminder)
			if (AppState.instance.powerupUsed [(int)newPowerUp])
				reminder = false;
			if (reminder)
			if (AppState.instance.powerupRemindSeenThisSession [(int)newPowerUp])
				reminder = false;
			if(stageComplete || reminder)
			{
				if (newPowerUp == PowerUpType.Twist)
				{
					yield return StartCoroutine(textMessageSystem.TwistMessage(reminder));
				}
				
				if (newPowerUp == PowerUpType.Freeze)
				{
					yield return StartCoroutine(textMessageSystem.FreezeMessage(reminder));
				}
					
				if (newPowerUp == PowerUpType.Laser)
				{
					yield return StartCoroutine(textMessageSystem.DrillMessage(reminder, !showInfModeUnlock));
				}
				
				if (newPowerUp == PowerUpType.EMP)
				{
					yield return StartCoroutine(textMessageSystem.DestructMessage(reminder));
				}
				// The Twist introduction is not marked as seen, which leaves its reminder
				// available.
				if (reminder || newPowerUp != PowerUpType.Twist)
					AppState.instance.powerupRemindSeenThisSession [(int)newPowerUp] = true;

			}
		}

		if (showInfModeUnlock){
			yield return StartCoroutine (textMessageSystem.InfinityUnlocked ());
		}

		// currentLineTarget still holds the finished level's target because UpdateLevel runs
		// later, so this detects a change in line count.
		int newLineTarget = GetNumLinesForLevel (currentLevel);
		if (newLineTarget != currentLineTarget) {
			if (newLineTarget == 2) {
				yield return StartCoroutine (textMessageSystem.TwoLines ());
			}
			if (newLineTarget == 3) {
				yield return StartCoroutine (textMessageSystem.ThreeLines ());
			}

		}
		// Ordinary levels other than level 1 get the map here; stage starts got it above.
		if (currentLevel != 1 && !stageComplete) {
			yield return StartCoroutine (ShowSystemMap (levelWithinStage - 1, stageOfLastLevel));
		}
		
		fader.fadeColor = Color.black;
		
		yield return StartCoroutine (FadeRestOfWayToBlack (0.5f, 0.99f));
	}	

	GameObject planetMap;

	/// <summary>
	/// Darkens the screen and builds the map panel with the finished stage's map objects, marking
	/// the current planet. It then plays a message by case: the first showing at level 2, the last
	/// level of a stage, a cleared stage (planet -1), or a plain animation. Resets timeScale to 1
	/// at the end.
	/// </summary>
	IEnumerator ShowSystemMap(int planet, int stageOfLastLevel)
	{
		planetMapping = true;
		FadeToBlack (1, new Color(0,0,0,0.92f));
		yield return StartCoroutine(MyUtil.SkippableWait(1, true));

		GameObject go = ((GameObject)Instantiate (planetMapPrefab));

		planetMap = go;
		GameObject mapObjects = ((GameObject)Instantiate (planetMapPrefabs[stageOfLastLevel]));

		PlanetPanelControl planetPanelControl = go.GetComponent<PlanetPanelControl>();

		// A stage completion passes -1, which is given to the panel as 1000.
		planetPanelControl.currentPlanet = planet == -1 ? 1000 : planet;
		
		planetPanelControl.mapObjects = mapObjects.transform;
		mapObjects.transform.SetParent(planetPanelControl.controlsPanel);

		mapObjects.transform.localPosition = new Vector3(0, 0.1f, 0);
		mapObjects.transform.localRotation = Quaternion.identity;
		mapObjects.transform.localScale = new Vector3(0.8333f, 0.8333f, 0.8333f);

		planetPanelControl.SetGenerateDelays();
		
		go.transform.rotation = controlPanelPivot.transform.rotation;
		
		go.transform.SetParent (controlPanelPivot.transform, true);

		yield return null;

		yield return StartCoroutine(planetPanelControl.PhaseInCR());
		
		yield return StartCoroutine(MyUtil.SkippableWait(2, false));
		
		int levelsLeft = LevelsLeftInStage (currentStage, currentLevel);
		Debug.Log (levelsLeft);

		if (currentLevel == 2 && !AppState.instance.hardModeActive) {
			yield return StartCoroutine (textMessageSystem.FirstMapShowing (planetPanelControl));
			yield return new WaitForSeconds (1.5F);
		} else if (levelsLeft == 1) {
			if (currentStage == numStages - 1) { // Final
				
				yield return StartCoroutine(textMessageSystem.FinalRegion(planetPanelControl));
				yield return StartCoroutine(MyUtil.SkippableWait(1.5f, true));
			} else {
				yield return StartCoroutine(textMessageSystem.LastRegion(planetPanelControl, currentStage==0));
			}

			
		} else if (planet == -1) {
			if (currentStage == numStages - 1) {
				
				yield return StartCoroutine(textMessageSystem.FinalSystem(planetPanelControl));
				yield return StartCoroutine(MyUtil.SkippableWait(1.5f, true));
			} else
			yield return StartCoroutine(textMessageSystem.SystemClear(planetPanelControl, numStages - 1 - currentStage));
		} else {
			yield return StartCoroutine(planetPanelControl.AnimateCR(true));
		}

		yield return StartCoroutine(planetPanelControl.PhaseOutCR());

		Destroy(go);
		
		Time.timeScale = 1;
		planetMapping = false;
	}
	
	/// <summary>
	/// Instantiates the first energy-cell prefab on the mono layer; the caller parents it to a
	/// tile.
	/// </summary>
	GameObject AssignPowerUp(int row)
	{
		GameObject obj = (GameObject)Instantiate (energyCellPrefabs [0]);
		obj.layer = monoLayer;
		return obj;
	}

	/// <summary>
	/// Reads powerUps[color].prob, one entry further along in stage 6, unless the override is
	/// positive. Colour + 1 must therefore stay within powerUps.
	/// </summary>
	float GetPowerUpProb(int color) {
		if (powerUpProbOverride > 0) return powerUpProbOverride;
		int dif = 0;
		if (currentStage == 6) { // hard mode one line, the first one has no power up really
			dif = 1;
		}
		return powerUps [color + dif].prob;
	}
	
	/// <summary>
	/// The range check only logs, so an out-of-range position still throws when the array is read.
	/// Coordinates are truncated to integers.
	/// </summary>
	public HexControl.CellInfo GetCell(Vector2 p) {
		if (p.x < 0 || p.y < 0 || p.x >= numColumns || p.y >= numRows) {
			Debug.Log ("GetCell out of range " + p.x + "," + p.y);
		}
		return CellMap[(int)p.x, (int)p.y];
		
	}

	public HexControl.CellInfo GetCell(int x, int y) {
		if (x < 0 || y < 0 || x >= numColumns || y >= numRows) {
			Debug.Log ("GetCell out of range " + x + "," + y);
		}
		if (CellMap == null) {
			Debug.Log ("CellMap is null");
		}
		return CellMap[x,y];
	}
	
	// return an array of lines if you go up the grid successfully
	// assumes the bottom row contains your colour - else none made
	List<Vector2[]> FindCompleteLines()
	{
		// Searches from every occupied, unused tile in row numRows-1 toward row 0 and keeps the
		// longest route per colour, so one call yields at most one line per colour.
		Vector2[][] longestLinesForEachColor = new Vector2[numColors][];

		ClearVisitedFlags ();
		for (int x = 0; x < numColumns; ++x)
		{
			Vector2 cell = new Vector2(x, numRows - 1);
			HexControl.CellInfo cellinfo = GetCell(cell);
			if (cellinfo.occupied
			    && !cellinfo.used) {
				int color = GetCell(cell).color;
				Vector2[] route = FindLongestLine (cell, color);															  
				if (route != null)
				{
					Vector2[] cur_longest = longestLinesForEachColor [color];

					if (cur_longest == null || route.Length > cur_longest.Length) {
						longestLinesForEachColor[color] = route;
					}
				}
			}
		}
		
		List<Vector2[]> winners = new List<Vector2[]>();
		for (int c = 0; c < numColors; ++c)
		{
			if (longestLinesForEachColor[c] != null) {
				winners.Add(longestLinesForEachColor[c]);
			}
		}
		return winners;
	}
	
	void PrintRoute(Vector2[] route) {
		Debug.Log ("Route...");
		foreach (Vector2 cell in route) {
			Debug.Log (((int)cell.x) + "," + ((int) cell.y));
		}
	}

	/// <summary>
	/// Scratch results of FindLongestLine's recursive search.
	/// </summary>
	Vector2[] longestLine;
	int routesChecked;
	
	// returns null if not a complete line
	Vector2[] FindLongestLine(Vector2 cell, int color) {
		
		// Clears the results and runs the depth-first search. The stack's ToArray lists the row-0
		// end first, so reversing it puts the starting tile first.
		Stack<Vector2> route = new Stack<Vector2>();
		longestLine = null;
		routesChecked = 0;
		FindLongestLineCheckCell(cell, color, route);

		if(longestLine != null)
			System.Array.Reverse (longestLine);

		return longestLine;
	}
	
	/// <summary>
	/// Depth-first search over simple paths. A tile is pushed and marked visited, recorded if the
	/// route reaches row 0 and is the longest so far, explored, then unmarked on the way back so
	/// other routes may pass through it. Exploration stops after 10000 tiles per search, since the
	/// number of paths grows quickly.
	/// </summary>
	void FindLongestLineCheckCell(Vector2 cell, int color, Stack<Vector2> route) {
		CellInfo cellInfo = GetCell(cell);
		if(cellInfo.visited)
		{
			return;
		}
		if (!cellInfo.Matches(color))
		{
			return;
		}
		
		route.Push(cell);
		cellInfo.visited = true;
		routesChecked++;
		
		if(cell.y == 0) {
			if(longestLine == null || route.Count > longestLine.Length) {
				longestLine = route.ToArray();
			}
		}

		foreach (Vector2 neigh in Neighbours(cell))
			if (routesChecked < 10000) 
				FindLongestLineCheckCell(neigh, color, route);

		route.Pop();
		cellInfo.visited = false;
	
	}


	/// <summary>
	/// Offset-hex neighbours with horizontal wrap. For an odd column, neighbours in even columns
	/// sit one row lower: (3,2) has left neighbours (2,1) and (2,2), while (2,2) has (1,2) and
	/// (1,3). Rows outside the grid are dropped.
	/// </summary>
	public IEnumerable<Vector2> Neighbours(Vector2 cell) {
		int x = (int)cell.x;
		int y = (int)cell.y;
		bool isOdd = !(x % 2 == 0);
		Vector2 pos = new Vector2 (x, y);

		Vector2[] offsets = {
			new Vector2 (0, -1), new Vector2 (-1, 0), new Vector2 (1, 0), new Vector2 (-1, 1), new Vector2 (1, 1), new Vector2 (0, 1)
		};
		foreach (var offset in offsets) {
			Vector2 cell_pos = pos + offset;
			if (isOdd && cell_pos.x % 2 == 0) {
				cell_pos.y -= 1;
			}
			cell_pos.x = (cell_pos.x + numColumns) % numColumns;
			
			if (cell_pos.y < 0 || cell_pos.y >= numRows) continue;
			yield return cell_pos;
		
		}
	}
	
	/// <summary>
	/// Waits for the messages to clear, hides every cursor, fades fully out, then loads the scene.
	/// </summary>
	public IEnumerator LoadSceneCR(string levelName) {
		yield return StartCoroutine(textMessageSystem.ClearAllAndWait ());
		alwaysHideCursor = true;
		UpdateCursors ();
		fader.FadeOut(1);
		while(fader.currentAlpha < 1) {
			yield return null;
		}
		Application.LoadLevel(levelName);
	}

	public void Restart(string levelName) {
        Debug.Log("Start scene " + levelName);
        StartCoroutine(LoadSceneCR(levelName));
	}

	float levelStartTime;
	[NonSerialized] public int bombsUsedThisLevel;
	int allPUpsUsedThisLevel;

	/// <summary>
	/// Configures the current level: energy-cell minimum, line target, and spawn pacing and colours
	/// from the difficulty curves or the infinite-mode start values. It then resets effects, builds
	/// a new spawn order, prespawns floaters and tiles, logs and refreshes the displays. Needs
	/// CellMap.
	/// </summary>
	public void UpdateLevel() {

		// Minimum energy cells per line: 0 on level 0 unless FirstLevelHasChargeVessels, 2 on
		// levels 1 and 2, 1 on levels 3 and 4, then 0.
		if (currentLevel == 0 && !FirstLevelHasChargeVessels) {
			currentPowerUpMin = 0;
		} else if (currentLevel < 3) {
			currentPowerUpMin = 2;
		} else if (currentLevel < 5) {
			currentPowerUpMin = 1;
		} else {
			currentPowerUpMin = 0;
		}
		
		int numLines = GetNumLinesForLevel(currentLevel);
		
		currentLineTarget = numLines;
		
		linesMadeThisLevel = new List<Vector2[]>();
		lineNotPossible = false;
		if (infiniteMode) {
			spawnInterval = infiniteStartSpawnInterval;
			approachSpeed = infiniteStartApproachSpeed;

			numColors = infiniteNumColors;

			infiniteLineCount = 0;
			infiniteScore = 0;

		} else {

			// Stage attempts are counted only when the stage being started is the furthest
			// unlocked one.
			if (GetLevelWithinStage(currentLevel) == 0)
			{
				if (AppState.instance.unlockedStage == currentStage) {
					AppState.instance.RegisterStageAttempt ();
					AppState.instance.LogEvent ("StageStart" + AppState.instance.EncodeStageOrLevel (currentStage), AppState.instance.GetStageAttempts () );
				} else {
				    AppState.instance.LogEvent ("StageStart" + AppState.instance.EncodeStageOrLevel (currentStage), 0);
				}
			}


			// Reciprocal of the spawn rate: 2 spawns per second gives 0.5 s between spawns.
			spawnInterval = 1 / GetSpawnRateForLevel(currentStage, GetLevelWithinStage(currentLevel), AppState.instance.hardModeActive);
			approachSpeed = GetApproachSpeedForLevel(currentStage, GetLevelWithinStage(currentLevel), AppState.instance.hardModeActive);
			numColors = GetNumColorsForLevel(currentLevel);
		}
		
		freezeEffect.Reset ();
		twistEffect.Reset ();
		drillEffect.Reset ();
		EMPEffect.Reset ();
		
		UpdateCursors();
		BuildSpawnOrder();
		ResetProbableColors();
		
		// The tutorial and the test routine place their own pieces.
		if (!tutorial && !doTestRoutine) {
			PrespawnFloaters();
			PrespawnCells();
		}

		if (infiniteMode) {
			AppState.instance.LogEvent ("InfiniteStart");
		} else {
			AppState.instance.LogEvent ("LevelStart" + AppState.instance.EncodeStageOrLevel(currentLevel), currentEnergy);
		}

		levelStartTime = Time.time;
		bombsUsedThisLevel = 0;
		allPUpsUsedThisLevel = 0;

		UpdateStageDisplay();
		UpdateEnergyDisplay();
	}
	
	void ResetProbableColors() {
		for(int i = 0; i < CellMap.GetLength(0); ++i) {
			for (int j = 0; j < CellMap.GetLength(1); ++j) {
				CellMap[i,j].probableColor = -1;
			}
		}
	}
	
	string IntToWord(int n) {
		string[] words = {"Zero", "One", "Two", "Three"};
		return words[Mathf.Clamp (n, 0, 3)];
	}
	
	/// <summary>
	/// Fills the approach path so the level does not start empty. spacing is the seconds a floater
	/// takes to arrive, and the count is spacing × fullness / spawnInterval. A range of 5, speed 1,
	/// fullness 0.5 and interval 0.5 give 5 floaters, each moved to between (1 − fullness) × range
	/// and range.
	/// </summary>
	void PrespawnFloaters() {
		float fullness = prespawnFullness.Evaluate (legacylevel);
		float spacing = floaterStartRange / approachSpeed;

		int num_floaters = (int)(spacing * fullness / spawnInterval);
		for (int i = 0; i < num_floaters; i++) {
			var ff = SpawnFloater();
			if (ff)
			ff.SetZoomToDistance((1 - UnityEngine.Random.value * fullness) * floaterStartRange);
		}

		Debug.Log ("Total floaters = " + totalFloaters);
	}

	// Scripted single-cell pieces for the first levels, as triples of column, row, color.
	void PrespawnCells() {
		// Only normal-mode levels 0 to 2 have layouts, and their coordinates assume 30 columns and
		// 6 rows.
		if (AppState.instance.hardModeActive || infiniteMode)
			return;

		int[] layout = null;
		if (currentLevel == 0) {
			layout = new int[] {
				4, 0, 3,  4, 1, 3,  2, 3, 3,  2, 4, 3,  1, 5, 3,
				14, 0, 2,  13, 1, 2,  13, 2, 2,  13, 3, 2,  12, 5, 2,
				27, 3, 2,  27, 4, 2,  26, 2, 2,  26, 1, 2,  28, 5, 2,
				6, 0, 0,  7, 1, 0,  7, 2, 0,  7, 5, 0,
				22, 1, 1,  23, 1, 1,  24, 0, 1,  21, 5, 1,  21, 4, 1,  22, 4, 1
			};
			// same layout as the next level, turned half way round the grid
			for (int n = 0; n < layout.Length; n += 3) {
				layout[n] = (layout[n] + 15) % 30;
			}
		} else if (currentLevel == 1) {
			layout = new int[] {
				4, 0, 3,  4, 1, 3,  2, 3, 3,  2, 4, 3,  1, 5, 3,
				14, 0, 2,  13, 1, 2,  13, 2, 2,  13, 3, 2,  12, 5, 2,
				27, 3, 2,  27, 4, 2,  26, 2, 2,  26, 1, 2,  28, 5, 2,
				6, 0, 0,  7, 1, 0,  7, 2, 0,  7, 5, 0,
				22, 1, 1,  23, 1, 1,  24, 0, 1,  21, 5, 1,  21, 4, 1,  22, 4, 1
			};
		} else if (currentLevel == 2) {
			layout = new int[] {
				6, 0, 1,  5, 5, 1,
				14, 0, 3,  17, 4, 3,  17, 5, 3,  18, 5, 3,
				24, 5, 0,  25, 5, 0,  27, 1, 0,  28, 0, 0,  29, 0, 0
			};
		} else {
			return;
		}

		for (int n = 0; n < layout.Length / 3; n++) {
			int x = layout[n * 3];
			int y = layout[n * 3 + 1];
			int color = layout[n * 3 + 2];
			// Spawned at 1 percent of the usual distance with a high speed modifier so they settle
			// almost at once. The cell is flagged prespawned so that BlastAll spares it.
			SpawnFloaterScripted(x, y, 1, new int[] { color }, 0, 0.01f).speedMod = 30f;
			GetCell(x, y).prespawned = true;
		}
	}

	int totalCells;
	Vector2[] spawnOrder;
	int spawnPosition;

	/// <summary>
	/// Random permutation of all cells, with index i mapping to column i % numColumns and row i /
	/// numColumns. SpawnFloater walks it cyclically, so each cell is offered once per cycle.
	/// </summary>
	void BuildSpawnOrder() {
		totalCells = numRows * numColumns;
		int[] shuffled = MyUtil.GetRandomChoice(totalCells, totalCells);

		spawnOrder = new Vector2[totalCells];
		
		for(int i = 0; i < totalCells; ++i) {
			spawnOrder[i].x = shuffled[i] % numColumns;
			spawnOrder[i].y = shuffled[i] / numColumns;
		}
		
		spawnPosition = 0;
	}

	/// <summary>
	/// A floater arriving by itself: tiles go onto whichever of its cells are free, hidden floaters
	/// behind them are removed, and the board is checked.
	/// </summary>
	public void LandFloater(HexFloater floater) {
		linesMade = 0;
		floater.SetFlying(false);
		List<Vector2> landedCells = ConvertFloaterToCells(floater, floater.cell);
		ClearFloatersBehindCell(landedCells);
		PostAddCellChecks();
		floater.DoDestroy();
	}

	public bool HaveFloaterSelected() {
		return selectedFloater != null;
	}

	HexFloater selectedFloater;
	Vector3 selectedFloaterCOM;
	int floaterNum;
	/// <summary>
	/// Count of registered floaters, raised in SpawnFloaterAt and lowered wherever a floater leaves
	/// a cell list.
	/// </summary>
	int totalFloaters;
	List<Vector2> tutorialControlled;
	
	/// <summary>
	/// Tries up to 12 cells from the spawn order. Occupied cells are always rejected, and cells
	/// that already have a floater are rejected during the early attempts. sharedCellAttempts is
	/// random from 2 upward; with 5, sharing is refused while more than 5 attempts remain, which is
	/// the first 7. Returns null on a full board, with preventSpawn, or when every attempt fails.
	/// </summary>
	HexFloater SpawnFloater() {
		int x = 0;
		int y = 0;
		
		bool segmentCollision = true;
		int maxSpawnAttempts = 12;
		int sharedCellAttempts = (int) ( maxSpawnAttempts * UnityEngine.Random.value) + 2;
		int attemptsLeft = maxSpawnAttempts;

		if (occupiedCells == numColumns * numRows || preventSpawn)
			return null;

		while (segmentCollision && attemptsLeft > 0) {
			x = (int)spawnOrder [spawnPosition].x;
			y = (int)spawnOrder [spawnPosition].y;
			spawnPosition = (spawnPosition + 1) % totalCells;

			segmentCollision = CellMap[x,y].occupied || (CellMap[x,y].floaters.Count > 0 && attemptsLeft > sharedCellAttempts);
			attemptsLeft--;
		}

		// Only a failure on the last attempt lands here; a success on it leaves segmentCollision
		// false.
		if(segmentCollision && attemptsLeft == 0) {
			return null;
		}	
		
		HexFloater f = SpawnFloaterAt(x,y);
		f.Init (x,y);
		
		return f;
	}
    
	/// <summary>
	/// Registers the new floater with its target cell and counts it. Every floater made here is
	/// marked tutorialControl.
	/// </summary>
	HexFloater SpawnFloaterAt(int x, int y) {
		
		GameObject instance = (GameObject)Instantiate (floaterPrefab);
		HexFloater floater = instance.GetComponent<HexFloater>();
		CellMap[x,y].floaters.Add (floater);
		floaterNum++;
		totalFloaters++;
		instance.name = "floater" + floaterNum + "_" + x + "_" + y;
		instance.transform.localScale = new Vector3(hexSize, hexSize, hexSize);
		instance.transform.SetParent(hexGrid.transform);
		instance.layer = monoLayer;
		floater.tutorialControl = true;
		return instance.GetComponent<HexFloater>();
	}
	
	/// <summary>
	/// The first floater to claim a free cell sets its probableColor to the matching segment's
	/// colour. Segments outside the rows are skipped but still advance the segment index.
	/// </summary>
	public void RegisterProbableColors(HexFloater floater) {
		Vector2[] cellPositions = GetFloatCellPositions(floater, floater.cell);
		int i = 0; foreach (Vector2 p in cellPositions) {
			if(p.y >= 0 && p.y < numRows) {
				HexControl.CellInfo cell = GetCell(p);
				if (!cell.occupied && cell.probableColor == -1) {
					cell.probableColor = floater.segments[i].color;
				}
			}
			i++;
		}
	}
	
	/// <summary>
	/// Wraps negative columns. A positive distanceMod scales the start distance, and the given
	/// colours and rotation override the random ones.
	/// </summary>
	public HexFloater SpawnFloaterScripted(int x, int y, int numSegments, int[] colors, int rotation, float distanceMod=-1) {
		x = (x + numColumns) % numColumns;
		HexFloater f = SpawnFloaterAt(x,y);
		f.Init (x, y);
		f.distance *= (distanceMod > 0 ? distanceMod : 1);
		f.numSegments = numSegments;
		f.colorOveride = colors;
		f.currentRotation = rotation;

		
		return f;
	}
	
	public HexFloater SpawnFloaterScripted(int x, int y, int numSegments) {
		x = (x + numColumns) % numColumns;
		HexFloater f = SpawnFloaterAt(x,y);
		f.Init (x, y);
		f.numSegments = numSegments;
		
		
		return f;
	}

	/// <summary>
	/// A single segment with the curve probability p, otherwise two or three equally: p = 0.4 gives
	/// 40, 30 and 30 percent.
	/// </summary>
	public int getNumberSegments() {
		float prob = singlePieceProb.Evaluate (legacylevel);
		if (UnityEngine.Random.value < prob) return 1;
		if (UnityEngine.Random.value < 0.5) return 2;
		return 3;
	}
	
	/// <summary>
	/// Column 0 lies on +z, and columns advance toward +x around the circle. Height is (parity
	/// shift + row + 0.5 − numRows/2) rows, with +0.25 for even and −0.25 for odd columns; with 6
	/// rows, row 2 of an even column sits a quarter row below the middle.
	/// </summary>
	public Vector3 GetCentre(int x, int y)
	{
		float plus = x % 2 == 0 ? 0.25f : -0.25f;
		float centreAngle = (float)x / (float)numColumns * 2f * Mathf.PI;
		return new Vector3(Mathf.Sin (centreAngle) * gridRadius, (plus + (float)y + 0.5f - numRows / 2) * latitudeStepSize, Mathf.Cos(centreAngle) * gridRadius);
	}
	
	public Vector3 GetCentre(float x, float y)
	{
		return GetCentre ((int)x, (int)y);
	}
	
	void AddPoint(Vector3 pos, List<Vector3>verts, List<int>tris) {
		float width = 0.005f;
		Vector3 i = pos;
		Vector3 j = pos + Vector3.up * width * 2f;
		Vector3 beta = Vector3.Cross (j-i, j+i).normalized;
		int o = verts.Count;
		verts.Add (i + beta*width);
		verts.Add (i - beta*width);
		
		verts.Add (j + beta*width);
		verts.Add (j - beta*width);
		tris.Add(o);
		tris.Add(o+1);
		tris.Add(o+2);
		
		tris.Add(o+1);
		tris.Add(o+3);
		tris.Add(o+2);
	}

	/// <summary>
	/// Only the vertex is added; AddLine adds the matching UVs.
	/// </summary>
	void AddPoint(Vector3 p, List<Vector3>verts, List<Vector2>uvs) {
		verts.Add (p);
	}
	
	/// <summary>
	/// Adds a strip thickness wide between two points: eight vertices, at both sides of each end
	/// and of the middle plus the bare end points, and six triangles. alpha is perpendicular to
	/// both the line and its mid-radius, so the width lies along the grid surface. The ends are
	/// pulled in by gamma and finish in a point at the bare end vertex.
	/// </summary>
	void AddLine(Vector3 start, Vector3 end, List<Vector3>verts, List<int>tris, List<Vector2>uvs) {
		float r = thickness / 2f;
		Vector3 alpha = Vector3.Cross (end-start, end+start).normalized;
		//Shift the line slightly, so that the full width is filled.
		Vector3 gamma = ((end - start).normalized * r / root3);
		float lineLength = (start - end).magnitude;
		Vector3 centre = (start + end) * 0.5F;
		int o = verts.Count;
		AddPoint (start + alpha * r + gamma, verts, uvs);
		AddPoint (start - alpha * r + gamma, verts, uvs);
		
		AddPoint (centre + alpha * r, verts, uvs);
		AddPoint (centre - alpha * r, verts, uvs);

		AddPoint (start, verts, uvs);
		AddPoint (end, verts, uvs);

		AddPoint (end + alpha*r - gamma, verts, uvs);
		AddPoint (end - alpha*r - gamma, verts, uvs);

		// U runs from 0 at the tips to 1 in the middle, and strikeWidth is where the full-width
		// part begins.
		float strikeWidth = thickness / (lineLength * 4 * root3);
		uvs.Add(new Vector2(strikeWidth,1));
		uvs.Add(new Vector2(strikeWidth,0));
		uvs.Add(new Vector2(1,1));
		uvs.Add(new Vector2(1,0));
		
		uvs.Add(new Vector2(0,0.5f));
		uvs.Add(new Vector2(0,0.5f));
		
		uvs.Add(new Vector2(strikeWidth,1));
		uvs.Add(new Vector2(strikeWidth,0));
		
		
		
		tris.Add(o);
		tris.Add(o+1);
		tris.Add(o+2);
		
		tris.Add(o+1);
		tris.Add(o+3);
		tris.Add(o+2);

		tris.Add(o+4);
		tris.Add(o+1);
		tris.Add(o);

		tris.Add(o+3);
		tris.Add(o+7);
		tris.Add(o+6);

		tris.Add(o+2);
		tris.Add(o+3);
		tris.Add(o+6);

		tris.Add(o+6);
		tris.Add(o+7);
		tris.Add(o+5);


	}
	
	//rotation dependant.
	public Vector2 GetRealCellPos (Vector2 centrePos, Vector2 segPos) {
		// Adds a segment offset to a cell, applies the odd-column shift used by Neighbours, then
		// wraps the column.
		bool isOdd = !(centrePos.x % 2 == 0);
		
		Vector2 pos2 = centrePos + segPos;
		if(isOdd && pos2.x % 2 == 0) {
			pos2.y -= 1f;
		}

		pos2.x = (pos2.x + numColumns) % numColumns;

		return pos2;

	}

	Vector2[] GetFloatCellPositions (HexFloater floater, Vector2 pos) {
		Vector2[] posArray = new Vector2[floater.segments.Length];

		for (int i = 0; i < floater.segments.Length; i++) {
			posArray[i] = GetRealCellPos(pos, floater.GetSegmentPosition (i));
		}

		return posArray;
	}
	
	
	/// <summary>
	/// Turns each segment into a placed tile at its cell, skipping segments off the rows or over
	/// occupied cells, so a landing floater may place only part of itself. Each tile is reparented
	/// to the grid, faces the axis with the floater's own rotation, and goes through AddCell, which
	/// checks for lines. Returns the cells filled.
	/// </summary>
	List<Vector2> ConvertFloaterToCells(HexFloater floater, Vector2 pos) {

		bool isTutorialControl = floater.tutorialControl;
		if (isTutorialControl) {
			// The list is replaced, so it describes the latest tutorial-controlled piece.
			tutorialControlled = new List<Vector2>();
		}

		List<Vector2> floatCellPositions = new List<Vector2>();

		
		bool isOdd = !(pos.x % 2 == 0);
		
		for(int i = 0; i < floater.numSegments; i++)
		{
			//Convert a floating tile to a fixed one.
			Vector2 pos2 = pos + floater.GetSegmentPosition (i);
			if (isOdd && pos2.x % 2 == 0) {
				pos2.y -= 1f;
			}
			pos2.x = (pos2.x + numColumns) % numColumns;

			if (pos2.y < 0 || pos2.y >= numRows || CellMap [(int)pos2.x, (int)pos2.y].occupied) {
				continue;
			}
			
			GameObject obj = floater.segments[i].cellObject;

			Destroy(obj.GetComponent<FloatClickHandle>());
			obj.transform.SetParent(hexGrid.transform);
			MyUtil.RecursiveLayerSet (obj.transform, monoLayer);

			if (isTutorialControl) {
				tutorialControlled.Add(pos2);
			}
			
			obj.transform.localPosition = GetCentre((int)pos2.x,(int)pos2.y);
			Vector3 p = -obj.transform.localPosition;
			p.y = 0;
			Quaternion q = Quaternion.LookRotation(p.normalized, Vector3.up);

			obj.transform.localRotation = q * floater.GetLocalQuat();
			cellsObjects.Add(obj);
			AddCell(pos2, floater.segments[i].color, obj, true);
			
			
			floatCellPositions.Add (pos2);
		}

		return floatCellPositions;
	}

	/// <summary>
	/// Counts the cell only if it was free, so re-adding an occupied cell keeps occupiedCells
	/// correct. Clears used and sets probableColor to the real colour.
	/// </summary>
	void AddCell(Vector2 pos, int color, GameObject cellObject, bool checkForLine) {
		
		CellInfo cell = GetCell(pos);
		
		if(!cell.occupied)
			occupiedCells++;
		
		cell.occupied = true;
		cell.color = color;
		cell.probableColor = color;
		cell.used = false;
		cell.cellObject = cellObject;
		if (checkForLine)
			CheckForLine(pos);
	}

	/// <summary>
	/// Creates a display-only tile of the given colour at a cell, tracked in ghostCells and not
	/// entered in CellMap, and returns its world position.
	/// </summary>
	public Vector3 AddGhostCell(Vector2 cellPos, int color) {
		cellPos.x = (cellPos.x + numColumns) % numColumns;

		GameObject go = Instantiate (TilePrefabs [color]);
		MyUtil.RecursiveLayerSet (go.transform, monoLayer);
		go.transform.SetParent (this.transform);
		go.transform.localPosition = new Vector3 ();
		go.transform.localRotation = Quaternion.identity;

		go.transform.localScale = new Vector3(hexSize, hexSize, hexSize);
		go.transform.SetParent (hexGrid.transform);
		ghostCells.Add (go);

		go.transform.localPosition = GetCentre((int)cellPos.x, (int)cellPos.y);

		Vector3 p = -go.transform.localPosition;
		p.y = 0;
		Quaternion q = Quaternion.LookRotation(p.normalized, Vector3.up);
		
		go.transform.localRotation = q;
		
		return go.transform.position;
	}

	public void SetGhostCellVisible (bool v) {
		foreach (var obj in ghostCells) {
			obj.SetActive (v);
		}
	}

	public void SetCellsVisible (Vector2[] cells, bool v) {
		foreach (var cell in cells) {


			HexControl.CellInfo ci = GetCell(cell);

			if (ci.cellObject)
			ci.cellObject.SetActive (v);
		}
	}

	public void RemoveGhostCells() {
		foreach (var obj in ghostCells) {
			Destroy (obj);
		}
		ghostCells.Clear ();
	}
	List<GameObject> ghostCells = new List<GameObject>();

	/// <summary>
	/// Same neighbour rule as Neighbours, in a different order.
	/// </summary>
	public IEnumerable<Vector2> GetAdjPositions(int x, int y) {
		bool isOdd = !(x % 2 == 0);
		Vector2 pos = new Vector2 (x, y);
		
		Vector2[] offsets = {new Vector2(0,1), new Vector2(0,-1), new Vector2(-1,0), new Vector2(-1,1), new Vector2(1,0), new Vector2(1,1)};
		foreach(var offset in offsets) {
			Vector2 cell_pos = pos + offset;
			if(isOdd && cell_pos.x % 2 == 0)
				cell_pos.y -= 1;
			
			cell_pos.x = (cell_pos.x+numColumns) % numColumns;
			
			if(cell_pos.y < 0 || cell_pos.y >= numRows)
				continue;
			yield return cell_pos;
		}
	}
	
	/// <summary>
	/// Flood-fills the unused, same-colour group from a new tile and counts a line when the group
	/// touches both row 0 and the last row. currentLongestLine tracks the group's size.
	/// </summary>
	void CheckForLine(Vector2 pos) {
		
		CheckForLineState state = new CheckForLineState();
		state.hexControl = this;
		
		HexControl.CellInfo source = CellMap [(int)pos.x, (int)pos.y];
		state.color = source.color;

		ProcessLineCheckCell((int)pos.x,(int)pos.y,state);

		currentLongestLine = Mathf.Max (currentLongestLine, state.numVisitedCells);
		// No lines are counted while preventLines is set or after game over; FindCompleteLines
		// later extracts the actual route.
		if (state.reachedBottom && state.reachedTop && !preventLines && !gameover) {
			linesMade++;
		}


		// Flags are cleared so later searches start clean.
		ClearVisitedFlags ();
	}
	public class CheckForLineState
	{
		public int color;
		public HexControl hexControl;
		public bool reachedBottom;
		public bool reachedTop;
		public int numVisitedCells;
	}

	void ProcessLineCheckCell(int x, int y, CheckForLineState state) {
		if (CellMap[x,y].visited)
			return;
		
		if(CellMap[x,y].color != state.color || !CellMap[x,y].occupied || CellMap[x,y].used)
			return;
		
		CellMap [x, y].visited = true;
		state.numVisitedCells++;

		if (y == 0)
			state.reachedBottom = true;

		if (y == numRows - 1)
			state.reachedTop = true;

		foreach (Vector2 cell in GetAdjPositions (x, y)) {
			ProcessLineCheckCell ((int)cell.x, (int)cell.y, state);
		}

	}
	
	/// <summary>
	/// Draws one hex outline from corners found as centroids of the cell centre and two adjacent
	/// centres. edgeMask bits: 1 top, 2 upper left, 4 upper right, 32 bottom, 8 lower left, 16
	/// lower right. The lower side edges need addBottomEdges, and every bottom edge needs
	/// addBottom.
	/// </summary>
	void AddCell(int i, int j, bool addBottom, bool addBottomEdges, List<Vector3> verts, List<int> tris, List<Vector2> uvs, int edgeMask = 0xFF)
	{
		Vector3 centre = GetCentre(i, j);
		Vector3 top = GetCentre(i, j + 1);
		Vector3 bottom = GetCentre(i, j - 1);
		
		int yo;
		int ko;
		// Column parity decides which neighbour rows lie above and below, matching the quarter-row
		// offsets in GetCentre.
		if (i % 2 == 0)
		{
			yo = 1;
			ko = 0;
		}
		else
		{
			yo = 0;
			ko = -1;
		}
		
		Vector3 tl = GetCentre(i - 1, j + yo);
		Vector3 ml = GetCentre(i - 1, j + ko);
		Vector3 tr = GetCentre(i + 1, j + yo);
		Vector3 mr = GetCentre(i + 1, j + ko);
		
		Vector3 ltm = (ml + tl + centre) / 3.0f;
		Vector3 ttm = (top + tl + centre) / 3.0f;
		Vector3 ttr = (top + tr + centre) / 3.0f;
		Vector3 mrr = (mr + tr + centre) / 3.0f;

		if ((edgeMask & 2) != 0)
		AddLine(ltm, ttm, verts, tris, uvs);
		if ((edgeMask & 1) != 0)
		AddLine(ttm, ttr, verts, tris, uvs);
		if ((edgeMask & 4) != 0)
		AddLine (ttr, mrr, verts, tris, uvs);
		if (addBottom)
		{
			ttm = (bottom + ml + centre) / 3.0f;
			ttr = (bottom + mr + centre) / 3.0f;
			if ((edgeMask & 32) != 0)
			AddLine (ttm, ttr, verts, tris, uvs);
			if (addBottomEdges)
			{
				if ((edgeMask & 8) != 0)
				AddLine(ltm, ttm, verts, tris, uvs);
				if ((edgeMask & 16) != 0)
				AddLine (ttr, mrr, verts, tris, uvs);
			}
		}
	}
		
	//Only generates the border used for level designs.
	public GameObject BuildCellBorder(List<Vector2> points, List<int> cellEdgeMask)
	{
		// Builds an outline mesh for the listed cells, one edge mask per point, scales it by
		// scale, and stores and returns it as hexGrid.
		Mesh mesh = new Mesh();
		mesh.name = "HexGrid";

		var verts = new List<Vector3>();
		var uvs = new List<Vector2>();
		var tris = new List<int>();

		int i = 0;
		foreach (Vector2 point in points) {
		AddCell ((int)point.x, (int)point.y, true, true, verts, tris, uvs, cellEdgeMask[i]);
			i++;
		}

		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		hexGrid = new GameObject("HexBorder");
		hexGrid.AddComponent<MeshFilter>().mesh = mesh;
		hexGrid.AddComponent<MeshRenderer>().material = gridMaterialDef;
		hexGrid.transform.localScale = new Vector3(scale, scale, scale);
		return hexGrid;
	}
	
	/// <summary>
	/// Full grid: every cell gets its upper edges, row 0 gets its bottom edge, and odd columns get
	/// their lower side edges.
	/// </summary>
	void BuildMesh() {
		Mesh mesh = new Mesh();
		mesh.name = "HexGrid";
		var verts = new List<Vector3>();
		var uvs = new List<Vector2>();
		var tris = new List<int>();
		
		for (int i = 0; i < numColumns; ++i)
			for (int j = 0; j < numRows; ++j)
				AddCell(i, j, j == 0, i % 2 == 1, verts, tris, uvs);
		
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		hexGrid = new GameObject("HexGrid");
		hexGrid.gameObject.layer = monoLayer;
		hexGrid.AddComponent<MeshFilter>().mesh = mesh;
		hexGrid.AddComponent<MeshRenderer>().material = gridMaterialDef;
		hexGrid.transform.localScale = new Vector3(scale, scale, scale);
	}
	
	/// <summary>
	/// Chooses the visible cursors. None when always hidden. When paused or hidden, only the
	/// default cursor, and only if paused with no controls diagram in the way. Otherwise the HUD,
	/// the energy cursor, and the drill, twist or default cursor, plus the EMP cursor while EMP
	/// runs.
	/// </summary>
	public void UpdateCursors() {

		if (alwaysHideCursor) {
			defaultCursor.SetActive (false);
			drillCursor.SetActive (false);
			twistCursor.SetActive (false);
			eneryCursor.SetActive (false);
			empCursor.SetActive (false);
			hudCursor.SetActive (false);
			return;
		}


		// not active when paused, or when scrolling 
		if (gamePaused || hideCursor) {
			defaultCursor.SetActive(gamePaused && !controlsDiagramPanel && (!controlsDiagramPanel_inGame || MenuPanel.activeInHierarchy) && !hideCursorEvenIfPaused);
			drillCursor.SetActive(false);
			twistCursor.SetActive(false);
			eneryCursor.SetActive(false);
			empCursor.SetActive(false);
			hudCursor.SetActive (false);
		} else {
			hudCursor.SetActive(true);
			bool usingTool = false;
			if (drillEffect.IsActive()) {
				drillCursor.SetActive(true);
				usingTool = true;
			} else {
				if (twistEffect.IsActive ()) {
					twistCursor.SetActive (true);
					usingTool = true;
				} else {
				if (EMPEffect.IsActive()) { 
					empCursor.SetActive (true);
				} else {
					empCursor.SetActive (false);
				}
					twistCursor.SetActive (false);
				}
				drillCursor.SetActive (false);
			}
			defaultCursor.SetActive(!usingTool);
			eneryCursor.SetActive(true);
			// Remaining lines appear on the energy cursor only when two or three are left, and one
			// remaining shows like none. Infinite mode and level select always use index 0.
			int rem = 0;
			if (!infiniteMode && !AppState.instance.levelSelect)
			{
			if (currentLineTarget > 1)
			{
				rem = currentLineTarget - linesMadeThisLevel.Count;
			}
			if (rem == 1)
			{
				rem = 0;
			}
			}
			eneryCursor.GetComponent<MeshRenderer> ().sharedMaterial.SetTexture("_MainTex", defaultCursorTextures[Mathf.Clamp (rem, 0, 3)]);
		}
	}

	/// <summary>
	/// The cutoff falls by 0.02 per 2 units of amount: 100 gives 0 and 50 gives 0.5.
	/// </summary>
	public void UpdateEnergyCursor(float amount) {
		eneryCursor.GetComponent<MeshRenderer> ().sharedMaterial.SetFloat("_AlphaCutoff", 1 - 0.02f * (int) (amount/2));
	}

	bool hideCursorEvenIfPaused;

	/// <summary>
	/// Returns the previous setting so callers can restore it.
	/// </summary>
	public bool SetCursorHidden(bool hidden, bool hideEvenIfPaused = false) {
		bool ohide = hideCursor;

		hideCursor = hidden;
		hideCursorEvenIfPaused = hideEvenIfPaused;
		UpdateCursors();
		return ohide;
	}

	public void DumpDebugState() {
		Debug.Log ("DumpDebugState");
		if (selectedFloater == null) {
			Debug.Log ("selectedFloater == null");
		} else {
			Debug.Log ("selectedFloater == " + selectedFloater.name);
			Debug.Log ("Num children = " + selectedFloater.transform.childCount);
		}
	}


	public void ResetSelectedFloater() {
		selectedFloater = null;
	}
	
	

	public void UpdateEnergyDisplay() {
		energyCounter.text = currentEnergy.ToString ();
		energyCounterHud.SetValue (currentEnergy);
	}
	
	/// <summary>
	/// Infinite mode shows the score; otherwise it shows a 1-based stage-level, so level 10 shows
	/// 3-3.
	/// </summary>
	public void UpdateStageDisplay() {
		if (infiniteMode) {
			levelCounter.text = string.Format("{0}", infiniteScore);
		} else {
			levelCounter.text = string.Format("{0}-{1}",currentStage+1, GetLevelWithinStage(currentLevel) + 1);
		}
	}

	public void EndTutorial() {
		tutorial = false;
	}

	GameObject currentHighLight;


	public GameObject leftHighlight;
	public GameObject rightHighlight;

	/// <summary>
	/// Creates the left or right highlight under overlaysAnchor and shifts its row by half a row
	/// according to column parity. It is then turned to the column angle pos.x × 360 / numColumns
	/// degrees and its height set from the row. OnSelect destroys it after the next successful
	/// drop.
	/// </summary>
	public GameObject PlaceHighLight(Vector2 pos, bool right)
	{
		if (right)
			currentHighLight = GameObject.Instantiate (rightHighlight);
		else
			currentHighLight = GameObject.Instantiate (leftHighlight);
		currentHighLight.transform.SetParent (overlaysAnchor.transform);
		if (right)
		{
			if (pos.x % 2 == 1)
			{
				pos.y -= 0.5f;
			}
		}
		else
		{

			if (pos.x % 2 == 0)
			{
				pos.y += 0.5f;
			}
			if (right == false)
			{
				pos.x+=1;
				pos.y-=1;
			}

		}

		Vector3 alignOff;
		if (right)
		{
			alignOff = new Vector3 (0f, 98.21f * pos.y - 194.6f, 0);
		}
		else
		{
			alignOff = new Vector3 (0f, (2.4475f*pos.y - 4.92f)*40, 0);
		}
		Quaternion startRot = Quaternion.Euler (new Vector3 (0, pos.x*360 / numColumns, 0));
		currentHighLight.transform.position = alignOff;
		currentHighLight.transform.rotation = startRot;
		return currentHighLight;
	}

	public void OnLineNotPossible()
	{
		lineNotPossible = true;
	}
}
