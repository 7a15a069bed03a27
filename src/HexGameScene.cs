/*
 * Builds the HexGame scene in code: Build makes every object through SceneParts, sets the values
 * its components read, and then hands the references to the one HexControl it adds, so all of
 * HexControl's fields are filled in the same call that creates it. Nothing is kept in static
 * state; everything lives on the created objects and prefabs. Small helpers turn flat number lists
 * into curves and records, and build the repeated button, meter and energy-cell parts.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

// Scene 1 "HexGame": the grid around the player, the control panel (gantry), the message system,
// the in-game menu, the HUD and cursors, and HexControl with its inspector data. Objects are made
// in the order their Start and Update must run: AppState first, the parts HexControl calls from
// its Start before HexControl, the swipe reader before HexControl reads it each frame.
public static class HexGameScene
{
	// The grid: 30 columns round a cylinder of radius 4.06 (grid units), 100 world units a grid
	// unit. A row is then 0.98 high and the gaze (workingDistance = gridRadius, the same cylinder)
	// reaches row 5 at pitch -30 and row 0 at pitch +30.
	const float GridRadius = 4.06f, GridScale = 100f;

	public static void Build()
	{
		SceneParts.AppStateObject();
		OVRScreenFade2 fader;
		OVRCameraRig rig = SceneParts.CameraRig(out fader);
		// The eye is found by path, so this string must match the names CameraRig gives
		// TrackingSpace and CenterEyeAnchor; a rename there makes eye null and the next line
		// throw.
		Transform eye = rig.transform.Find("TrackingSpace/CenterEyeAnchor");
		Camera mainCam = eye.GetComponent<Camera>();
		// MonoCamera is a sibling of the eye under TrackingSpace and starts with its Camera
		// disabled.
		SceneParts.Make("MonoCamera", eye.parent, typeof(Camera)).GetComponent<Camera>().enabled = false;
		// MonoQuad sits 1 unit in front of the eye and WhiteOutQuad nearer, at 0.5; the white-out
		// starts fully transparent and inactive, and its material goes to HexControl as
		// whiteOutMaterial.
		SceneParts.Quad("MonoQuad", eye).transform.localPosition = new Vector3(0, 0, 1);
		MeshRenderer whiteOut = SceneParts.Quad("WhiteOutQuad", eye);
		whiteOut.transform.localPosition = new Vector3(0, 0, 0.5f);
		whiteOut.sharedMaterial.color = new Color(1, 1, 1, 0);
		whiteOut.gameObject.SetActive(false);

		SceneParts.Make("EventSystem", null, typeof(EventSystem), typeof(OVRInputModule));
		SceneParts.Add<OVRPlatformMenu2>("OVRPlatformMenu", null);
		SwipeControl swipe = SceneParts.Add<SwipeControl>("SwipeControl", null);
		swipe.gearSwipeThreshold = 100;
		swipe.malibuSwipeThreshold = 100;
		swipe.centreTapTimeLimit = 0.5f;

		TextCamera textCam = SceneParts.Make("TextCamera", null, typeof(Camera), typeof(TextCamera)).GetComponent<TextCamera>();
		textCam.cam = textCam.GetComponent<Camera>();
		textCam.textObject = SceneParts.Add<TextMeshProUGUI>("Text", SceneParts.Add<Canvas>("Canvas", textCam.transform).transform);
		textCam.numTextures = 16;
		textCam.width = 1024;
		textCam.height = 128;
		// Placed 10000 units below the origin, far from the grid and every other object built
		// here.
		textCam.transform.position = new Vector3(0, -10000, 0);

		OVRGazePointer gaze = SceneParts.Add<OVRGazePointer>("GazePointer", null);
		// All cursors but the EMP one are children of the gaze pointer and move with it; the EMP
		// cursor has no parent.
		GameObject defaultCursor = SceneParts.Quad("DefaultCursor", gaze.transform).gameObject;
		GameObject energyCursor = SceneParts.Quad("EnergyCursor", gaze.transform).gameObject;
		GameObject twistCursor = SceneParts.Quad("TwistCursor", gaze.transform).gameObject;
		GameObject drillCursor = SceneParts.Quad("DrillCursor", gaze.transform).gameObject;
		GameObject hudCursor = SceneParts.Quad("HudCursor", gaze.transform).gameObject;
		GameObject empCursor = SceneParts.Quad("EMPCursor", null).gameObject;
		energyCursor.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_AlphaCutoff", 0);

		ParticleControler particles = SceneParts.Add<ParticleControler>("ParticleControler", null);
		particles.duration = 5;
		particles.addChargeDelay = 2;
		particles.addChargeDuration = 2;
		// Time-value pairs: this curve rises from 0 to 1 by 0.15, holds 1 until 0.7, and is back
		// at 0 by 0.85.
		particles.emissionCurve = Curve(0, 0, 0.15f, 1, 0.7f, 1, 0.85f, 0, 1, 0);
		particles.emissionCurve2 = Curve(0, 0, 0.1f, 1, 0.4f, 0, 1, 0);
		particles.emissionCurve3 = Curve(0, 0, 0.2f, 1, 0.9f, 0, 1, 0);
		SceneParts.Add<ParticleSystem>("Shards", particles.transform).tag = "ShardsPS";
		SceneParts.Add<ParticleSystem>("Points", particles.transform).tag = "PointsPS";
		Transform spawns = SceneParts.Make("StreakSpawns", null).transform;
		for (int i = 0; i < 12; i++)
		{
			// Twelve points 30 degrees (PI / 6) apart on a circle of radius 800 in the y = 0
			// plane: i = 0 is at (0, 0, 800), i = 3 at (800, 0, about 0).
			float a = i * Mathf.PI / 6;
			GameObject s = SceneParts.Make("StreakSpawn" + i, spawns);
			s.tag = "StreakSpawn";
			s.transform.position = new Vector3(Mathf.Sin(a) * 800, 0, Mathf.Cos(a) * 800);
		}

		// The grid: floaters and landed tiles are its children; its two meshes are animated.
		GameObject hexGrid = SceneParts.Make("HexGrid", null);
		// With the grid scaled by 100, its children work in grid units: a child 4.06 out locally
		// is 406 world units out.
		hexGrid.transform.localScale = Vector3.one * GridScale;
		HexGridAnimator gridAnim = SceneParts.Add<HexGridAnimator>("HexGridMesh", hexGrid.transform);
		gridAnim.gridSlim = SceneParts.Quad("GridSlim", gridAnim.transform);
		gridAnim.gridFat = SceneParts.Quad("GridFat", gridAnim.transform);
		gridAnim.gridMaterialAnim = SceneParts.Mat("GridAnim");
		gridAnim.gridMaterialAnim.SetTexture("_ColorTex", new Texture2D(64, 4));
		gridAnim.gridMaterialDef = SceneParts.Mat("GridDefault");
		gridAnim.gridMaterialEnding = SceneParts.Mat("GridEnding");
		gridAnim.animPeriod = 2;
		gridAnim.coolDuration = 1.5f;
		gridAnim.slimUVScale = 1;
		gridAnim.fatUVScale = 3;
		gridAnim.initColor = new HexGridAnimator.ColorParam { h = 0.55f, s = 0.2f, i = 3 };
		gridAnim.normalColor = new HexGridAnimator.ColorParam { h = 0.55f, s = 0.8f, i = 1 };
		gridAnim.madeLineColor = new HexGridAnimator.ColorParam { h = 0.15f, s = 0.9f, i = 2.5f };
		gridAnim.alphaTweak1 = 1;
		gridAnim.alphaTweak2 = 0.6f;

		// The message system turns on its pivot to face the player; lines appear under Anchor.
		Transform messagePivot = SceneParts.Make("MessageSystemPivot", null).transform;
		TextMessageSystem messages = SceneParts.Add<TextMessageSystem>("TextMessageSystem", messagePivot);
		GameObject anchor = SceneParts.Make("Anchor", messages.transform);
		anchor.transform.localPosition = new Vector3(0, 0.7f, 4.5f);
		// One text-line prefab serves both the message system and the menu, which also share the
		// lineClear clip.
		GameObject textLine = ScenePrefabs.TextLine();
		messages.textLinePrefab = textLine;
		messages.step = new Vector3(0, -0.3f, 0);
		messages.clip_lineClear = SceneParts.Clip("lineClear", 0.6f);
		messages.interLineDelay = 1.8f;
		messages.flashDelay = 0.12f;
		messages.buildDelay = 0.4f;

		GameObject menuPivot = SceneParts.Make("MenuPanelPivot", null);
		InGameMenu menu = SceneParts.Add<InGameMenu>("MenuPanel", menuPivot.transform);
		menu.transform.localPosition = new Vector3(0, 0.8f, 4);
		menu.textLinePrefab = textLine;
		menu.clip_lineClear = messages.clip_lineClear;
		menu.interLineDelay = 0.1f;
		menu.step = new Vector3(0, -0.35f, 0);
		// The menu starts inactive; HexControl later gets both its GameObject and its pivot.
		menu.gameObject.SetActive(false);

		// The control panel below the player's view: the blast and restart buttons and the counters.
		Transform panelPivot = SceneParts.Make("ControlPanelPivot", null).transform;
		GameObject gantry = SceneParts.Make("Gantry", panelPivot);
		// The gantry sits 1.2 below and 1.6 ahead of its pivot, with the two buttons 0.35 to
		// either side.
		gantry.transform.localPosition = new Vector3(0, -1.2f, 1.6f);
		SlowButton blast = Button("BlastButton", gantry.transform, -0.35f);
		SlowButton restart = Button("RestartButton", gantry.transform, 0.35f);
		Transform canvas = SceneParts.Add<Canvas>("Canvas", gantry.transform).transform;
		Text energyCounter = SceneParts.UIText("EnergyCounter", canvas, "0");
		Text levelCounter = SceneParts.UIText("LevelCounter", canvas, "1-1");
		Text levelLabel = SceneParts.UIText("LevelLabel", canvas, "LEVEL");
		InterestingMeter meter = SceneParts.Add<InterestingMeter>("EnergyMeter", gantry.transform);
		meter.rate = 40;
		// Two displays feed from the one meter: the panel's ChargeMeter and a HUD copy under the
		// HUD cursor, which follows the gaze pointer.
		meter.meters = new[] { Meter("ChargeMeter", meter.transform, false), Meter("HudChargeMeter", hudCursor.transform, true) };

		GameObject overlays = SceneParts.Make("OverlaysAnchor", null);
		GameObject earth = SceneParts.Quad("Earth", null).gameObject;
		// The earth is 3000 units down, scaled by 1000, black and inactive.
		earth.transform.position = new Vector3(0, -3000, 0);
		earth.transform.localScale = Vector3.one * 1000;
		earth.GetComponent<MeshRenderer>().sharedMaterial.color = Color.black;
		earth.SetActive(false);
		GameObject laserEffect = SceneParts.Quad("LaserEffect", null).gameObject;
		laserEffect.SetActive(false);
		Transform laserRig = SceneParts.Make("Lasers", null).transform;
		laserRig.gameObject.SetActive(false);
		// Both lasers hang 0.4 below and 0.3 either side of a rig that starts inactive.
		GameObject laserL = SceneParts.Quad("LaserLeft", laserRig).gameObject, laserR = SceneParts.Quad("LaserRight", laserRig).gameObject;
		laserL.transform.localPosition = new Vector3(-0.3f, -0.4f, 0);
		laserR.transform.localPosition = new Vector3(0.3f, -0.4f, 0);
		RenderSettings.skybox = SceneParts.Mat("Skybox");
		RenderSettings.skybox.SetFloat("_Exposure", 1);

		HexControl hc = SceneParts.Add<HexControl>("HexControl", null);
		// The listeners name HexControl's methods by string, so these must match UseBomb and
		// RestartSystemButton exactly; a rename there breaks the buttons without a compile error.
		blast.onClick.AddPersistentListener(hc, "UseBomb");
		restart.onClick.AddPersistentListener(hc, "RestartSystemButton");
		AudioSource complete = SceneParts.Make("GameComplete", hc.transform, typeof(AudioSource)).GetComponent<AudioSource>();
		complete.clip = SceneParts.Clip("gameComplete", 60);

		hc.cameraRig = rig;
		hc.gazePointer = gaze;
		hc.fader = fader;
		hc.srcCam = mainCam;
		hc.swipeControl = swipe;
		hc.textMessageSystem = messages;
		hc.textMessageAnchor = anchor;
		hc.overlaysAnchor = overlays;
		hc.messageSystemPivot = messagePivot;
		hc.controlPanelPivot = panelPivot;
		hc.MenuPanel = menu.gameObject;
		hc.MenuPanelPivot = menuPivot;
		hc.gantry = gantry;
		hc.hexGrid = hexGrid;
		hc.hexGridMesh = gridAnim;
		hc.earth = earth;
		hc.whiteOutQuad = whiteOut.gameObject;
		hc.laserEffect = laserEffect;
		hc.lasers = new[] { laserL, laserR };
		hc.energyCounter = energyCounter;
		hc.levelCounter = levelCounter;
		hc.levelLabel = levelLabel;
		hc.energyCounterHud = meter;
		// The three counter texts are also the objects HexControl may turn red.
		hc.thingsToMakeRed = new[] { energyCounter.gameObject, levelCounter.gameObject, levelLabel.gameObject };
		hc.defaultCursor = defaultCursor;
		hc.eneryCursor = energyCursor;
		hc.twistCursor = twistCursor;
		hc.drillCursor = drillCursor;
		hc.empCursor = empCursor;
		hc.hudCursor = hudCursor;
		// Four blank 64 by 64 textures, one per slot.
		hc.defaultCursorTextures = new Texture[] { new Texture2D(64, 64), new Texture2D(64, 64), new Texture2D(64, 64), new Texture2D(64, 64) };
		hc.whiteOutMaterial = whiteOut.sharedMaterial;
		hc.gridMaterialDef = gridAnim.gridMaterialDef;
		hc.gridMaterialEnding = gridAnim.gridMaterialEnding;
		hc.hexMaterial = SceneParts.Mat("Hex");
		hc.hexMaterialFlash = SceneParts.Mat("HexFlash");
		hc.hexMaterialLose = SceneParts.Mat("HexLose");
		hc.infiniteModeSprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));

		// Audio: a ring of spatializable sources for effects, the music and the win jingle.
		hc.audioSources = new AudioSource[8];
		// Eight effect sources, each with an ONSPAudioSource beside it; the array's length sets
		// the count.
		for (int i = 0; i < hc.audioSources.Length; i++)
			hc.audioSources[i] = SceneParts.Make("Effect" + i, hc.transform, typeof(AudioSource), typeof(ONSPAudioSource)).GetComponent<AudioSource>();
		hc.musicSource = SceneParts.Make("Music", hc.transform, typeof(AudioSource)).GetComponent<AudioSource>();
		hc.musicSource.clip = SceneParts.Clip("music", 120);
		hc.musicSource.loop = true;
		hc.winSource = SceneParts.Make("Win", hc.transform, typeof(AudioSource)).GetComponent<AudioSource>();
		hc.winSource.clip = SceneParts.Clip("win", 6);
		// The mixer groups are made here with only their names set.
		hc.spatializedEffectGroup = new AudioMixerGroup { name = "SpatializedEffects" };
		hc.textAwayEffectGroup = new AudioMixerGroup { name = "TextAway" };
		hc.effectGroup = new AudioMixerGroup { name = "Effects" };
		hc.clip_tutorial_piece = SceneParts.Clip("tutorial_piece", 0.3f);
		hc.clip_select = SceneParts.Clip("select", 0.3f);
		hc.clip_place = SceneParts.Clip("place", 0.3f);
		hc.clip_nope_place = SceneParts.Clip("nope_place", 0.4f);
		hc.clip_nope_powerup = SceneParts.Clip("nope_powerup", 0.4f);
		hc.clip_nope_badplacement = SceneParts.Clip("nope_badplacement", 0.4f);
		hc.clip_complete = SceneParts.Clip("complete", 4);
		hc.clip_linebutnotwin = SceneParts.Clip("linebutnotwin", 1.5f);
		hc.clip_restart = SceneParts.Clip("restart", 1.5f);
		hc.clip_useBomb = SceneParts.Clip("useBomb", 1.5f);
		hc.clip_useFreeze = SceneParts.Clip("useFreeze", 1);
		hc.clip_unFreeze = SceneParts.Clip("unFreeze", 1);
		hc.clip_gridOn = SceneParts.Clip("gridOn", 2);
		hc.clip_drill = SceneParts.Clip("drill", 0.8f);
		hc.clip_destruct = SceneParts.Clip("destruct", 1);
		hc.clip_nope_rotate = SceneParts.Clip("nope_rotate", 0.3f);
		hc.clip_nope_rotate_more = SceneParts.Clip("nope_rotate_more", 0.3f);
		hc.clip_panel_appear = SceneParts.Clip("panel_appear", 0.8f);
		hc.clip_map_text_appear = SceneParts.Clip("map_text_appear", 0.2f);
		hc.clip_tap_to_continue = SceneParts.Clip("tap_to_continue", 0.4f);
		hc.clip_charge_up = SceneParts.Clip("charge_up", 3);
		// Sample positions, not seconds: the clips are made at 44100 Hz, so 1.5 s is sample 66150
		// and 2.5 s is sample 110250.
		hc.flashSampleTime = 1.5f * 44100;
		hc.flash2SampleTime = 2.5f * 44100;
		hc.delayWinMusic = 0.5f;

		// Effects: Freeze holds the approach, Twist lets a held piece turn freely after the first
		// paid turn, the laser's aim, and the EMP pulse's flight before it strikes.
		hc.freezeEffect = Effect(10, hc.clip_useFreeze, hc.clip_unFreeze);
		// Twist lasts 6 s and the drill 3 s, neither with sounds; the EMP's 1.5 s matches the
		// length of its clip.
		hc.twistEffect = Effect(6, null, null);
		hc.drillEffect = Effect(3, null, null);
		hc.EMPEffect = Effect(1.5f, SceneParts.Clip("emp", 1.5f), null);

		// Layers: 16 grid (mono), 17 gazeable floaters, 8 gazeable UI, 18 mono quad, 19 particles.
		hc.monoLayer = 16;
		hc.monoLayerGazeable = 17;
		hc.layerGazeable = 8;
		hc.monoQuadLayer = 18;
		hc.particlesLayer = 19;

		hc.numRows = 6;
		hc.numColumns = 30;
		hc.gridRadius = GridRadius;
		hc.scale = GridScale;
		hc.workingDistance = GridRadius;
		// The circumference 2 * PI * 4.06, about 25.51, over 30 columns is 0.850 grid units a
		// column; divided by 1.5 that is 0.567, and times 100 world units and 0.98 it gives about
		// 55.6.
		hc.hexSize = 2 * Mathf.PI * GridRadius / hc.numColumns / 1.5f * GridScale * 0.98f;
		hc.maxLookY = 3.5f;
		hc.floaterStartRange = 5;
		hc.zoomSpeed = 10;
		hc.powerUpOffset = new Vector3(0, 0, -0.3f);
		hc.flipOverDuration = 2.43f;
		hc.newStageEnergy = 50;
		// Energy at the start equals the energy given at each new stage, 50.
		hc.currentEnergy = 50;
		hc.pieceTimeoutPeriod = 7;
		hc.pieceTimeoutEnabled = true;
		hc.blastFullnessModifier = 0.3f;
		hc.blastRefillMinDistance = 0.3f;
		hc.longLineMessageTrigger = 9;
		hc.helpPercentage = 0.6f;
		hc.destructEffectAngle = 30;
		hc.maxFullEmissionChargeSystems = 8;
		hc.fadeOutTime = 1.5f;
		hc.malibuRotateStep = 60;
		hc.malibuSmoothCoef = 0.0001f;
		hc.tweak = 2;
		hc.tweak1 = 40;
		hc.tweak2 = 8;
		hc.infiniteModeSpeedUp = 2;
		hc.infiniteModeSpeedUpStart = 20;
		hc.infiniteStartSpawnInterval = 0.9f;
		hc.infiniteStartApproachSpeed = 0.4f;
		hc.infiniteModeChargePerCell = 2;
		hc.infinitePower = 1.05f;
		hc.infiniteNumColors = 5;
		hc.infiniteModePieceTimeoutPeriod = 5;

		// Curves: by legacy level (stage * 8 + level in stage) and by 0..1 progress.
		hc.singlePieceProb = Curve(0, 0.7f, 55, 0.3f);
		hc.prespawnFullness = Curve(0, 0.3f, 55, 0.5f);
		// Both bump curves reach 1 at 0.3; the normal one falls back to 0 by 1, the losing one
		// stays at 1.
		hc.bumpCurve = Curve(0, 0, 0.3f, 1, 1, 0);
		hc.bumpCurveLose = Curve(0, 0, 0.3f, 1, 1, 1);
		hc.whiteOutCurve = Curve(0, 0, 0.3f, 0.9f, 1, 0.5f);
		hc.vibrateCurve = Curve(0, 0, 0.6f, 0, 1, 1);

		// Stages ONE..FIVE, FINAL, SOL: one line, two from the fourth, three in the final systems.
		hc.numLineStages = new[] { 1, 1, 1, 2, 2, 3, 3 };
		hc.colorLevels = new[] { new HexControl.ColorLevel { level = 0, num = 4 }, new HexControl.ColorLevel { level = 21, num = 5 } };
		// Level counts 3, 5, 6, 7, 7, 8, 8 make 44 levels; none exceeds 8, so stage * 8 + level
		// never gives two levels the same number.
		int[] levels = { 3, 5, 6, 7, 7, 8, 8 };
		float[] bases = { 0.18f, 0.2f, 0.24f, 0.34f, 0.38f, 0.46f, 0.5f };
		hc.difTweak = new DifTweak { stages = new DifTweak.Stage[levels.Length] };
		for (int s = 0; s < levels.Length; s++)
		{
			hc.difTweak.stages[s] = new DifTweak.Stage { levels = new float[levels[s]] };
			// Each level adds 0.015 to its stage's base: stage index 3 (base 0.34, seven levels)
			// gives 0.34, 0.355, up to 0.43.
			for (int l = 0; l < levels[s]; l++) hc.difTweak.stages[s].levels[l] = bases[s] + 0.015f * l;
		}
		// The first level is the tutorial's: slow enough to grab a piece after being told to.
		hc.difTweak.stages[0].levels[0] = 0.1f;
		// In PowerUpType order; prob is the charge chance of a tile of that colour index.
		hc.powerUps = new[] {
			PowerUp("Blast", 0.15f, 50, 0), PowerUp("Twist", 0.1f, 10, 1), PowerUp("Freeze", 0.2f, 20, 2),
			PowerUp("Laser", 0.1f, 10, 3), PowerUp("EMP", 0.25f, 30, 4), PowerUp("Foo", 0.15f, 0, 1000) };
		// Seven colours, as many as there are stages.
		hc.zoneColors = new[] {
			new Color(0.2f, 0.3f, 0.8f), new Color(0.5f, 0.2f, 0.7f), new Color(0.1f, 0.6f, 0.6f), new Color(0.7f, 0.3f, 0.2f),
			new Color(0.2f, 0.6f, 0.2f), new Color(0.7f, 0.1f, 0.3f), new Color(0.9f, 0.7f, 0.3f) };

		// Prefabs the scene owns, and those made by ScenePrefabs.
		hc.TilePrefabs = new GameObject[6];
		hc.floaterPrefab = SceneParts.MakePrefab("Floater", typeof(HexFloater));
		hc.energyCellPrefabs = new[] { EnergyCell() };
		hc.flashAwayPrefab = SceneParts.MakePrefab("FlashAway", typeof(MeshFilter), typeof(MeshRenderer), typeof(FlyAway));
		hc.flashAwayPrefab.GetComponent<MeshRenderer>().sharedMaterial = SceneParts.Mat("FlashAway");
		FlyAway flash = hc.flashAwayPrefab.GetComponent<FlyAway>();
		flash.speed = 100;
		// The flash-away prefab flies at speed 100 for 0.6 s.
		flash.duration = 0.6f;
		hc.streakPrefab = SceneParts.MakePrefab("Streak", typeof(MeshFilter), typeof(MeshRenderer), typeof(StreakRiseUp));
		hc.streakPrefab.GetComponent<MeshRenderer>().sharedMaterial = SceneParts.Mat("Streak");
		// The streak prefab's renderer starts disabled, so each copy starts hidden too.
		hc.streakPrefab.GetComponent<MeshRenderer>().enabled = false;
		// Crosshair and highlights are made as scene quads first and then turned into prefabs by
		// Prefab.Make.
		hc.crosshairPrefab = Prefab.Make(SceneParts.Quad("Crosshair", null).gameObject);
		hc.leftHighlight = Prefab.Make(SceneParts.Quad("LeftHighlight", null).gameObject);
		hc.rightHighlight = Prefab.Make(SceneParts.Quad("RightHighlight", null).gameObject);
		hc.selectLevelPrefab = ScenePrefabs.SelectLevelPanel();
		hc.planetMapPrefab = ScenePrefabs.PlanetMap();
		hc.planetMapPrefabs = ScenePrefabs.StageMaps();
		hc.controlsDiagramPanelPrefab = ScenePrefabs.ControlsDiagram();
		hc.controlsDiagramPanelPrefabMalibu = ScenePrefabs.ControlsDiagramMalibu();
		hc.scoresPanelPrefab = ScenePrefabs.ScoresPanel();
	}

	// A curve through (time, value) pairs.
	static AnimationCurve Curve(params float[] tv)
	{
		// Keys are taken two numbers at a time, so a trailing odd number is dropped: Curve(0, 0,
		// 1, 1, 5) gives two keys.
		var keys = new Keyframe[tv.Length / 2];
		for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
		return new AnimationCurve(keys);
	}

	static HexControl.TempEffect Effect(float duration, AudioClip start, AudioClip end)
	{
		return new HexControl.TempEffect { duration = duration, startSound = start, endSound = end };
	}

	static HexControl.PowerUpData PowerUp(string name, float prob, int cost, int enableStage)
	{
		return new HexControl.PowerUpData { name = name, prob = prob, cost = cost, enableStage = enableStage };
	}

	// A hold-to-press button: the cap moves down while held and the progress strip fills.
	static SlowButton Button(string name, Transform parent, float x)
	{
		// The button gets a Cap quad that is moved and a Progress quad whose material shows the
		// fill.
		SlowButton b = SceneParts.Add<SlowButton>(name, parent);
		b.transform.localPosition = new Vector3(x, 0, 0);
		b.movingButton = SceneParts.Quad("Cap", b.transform).transform;
		b.progressMaterial = SceneParts.Quad("Progress", b.transform).sharedMaterial;
		b.moveAmount = 0.02f;
		b.initialOffset = 0.5f;
		b.finalOffset = 0;
		b.idleOffset = 0.5f;
		b.fillTime = 1.5f;
		return b;
	}

	static MeterDisplay Meter(string name, Transform parent, bool hud)
	{
		// Each meter's material is named after it; the HUD meter times out after 1.5 s instead of
		// 1, and only the panel meter has defToNormal set.
		GameObject go = SceneParts.Make(name, parent, typeof(MeshRenderer), typeof(TextMeshPro), typeof(MeterDisplay));
		go.GetComponent<MeshRenderer>().sharedMaterial = SceneParts.Mat(name);
		MeterDisplay d = go.GetComponent<MeterDisplay>();
		d.normalColor = Color.white;
		d.warningColor = Color.red;
		d.timeOut = hud ? 1.5f : 1;
		d.defToNormal = !hud;
		return d;
	}

	// An energy vessel: it turns to face out of the grid and lights its glow; its charge particles
	// (GameObject/PS, tagged ChargePS) are gathered by the ParticleControler.
	static GameObject EnergyCell()
	{
		// The cell is scaled by 50; its glow starts inactive and is handed to the rotator that
		// lights it.
		GameObject cell = SceneParts.MakePrefab("EnergyCell", typeof(ChargeParticleRotator));
		cell.transform.localScale = Vector3.one * 50;
		GameObject glow = SceneParts.Quad("Glow", cell.transform).gameObject;
		glow.SetActive(false);
		cell.GetComponent<ChargeParticleRotator>().glow = glow;
		Transform body = SceneParts.Quad("GameObject", cell.transform).transform;
		SceneParts.Add<ParticleSystem>("PS", body).tag = "ChargePS";
		return cell;
	}
}
