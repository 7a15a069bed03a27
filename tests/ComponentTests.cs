using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Job 15: the game's small components, each placed on a GameObject as a scene places it, its
// inspector fields set, then run through the player loop.
public class ComponentTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this runs before every test and Dispose runs
	/// after it.
	/// </summary>
	public ComponentTests() { World.FreshSave(); }

	// A component's exception is logged and the frame goes on, as in Unity: none may be thrown.
	public void Dispose()
	{
		// HeadRotation is static, so a turned head would carry into the next test.
		OVRCameraRig.HeadRotation = Quaternion.identity;
		Assert.DoesNotContain("Exception", World.Log.ToString());
	}

	// An object built as a scene holds it: inactive while its fields are set, so that Awake and
	// OnEnable see them; SetActive(true) wakes it.
	static GameObject Placed(string name, params Type[] types)
	{
		var go = new GameObject(name);
		// Deactivated before any component is added, because adding to an active object runs Awake
		// at once.
		go.SetActive(false);
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// Unlike Placed, the object is made active with its components, so they wake at once; passing
	/// false keeps its local placement, so it sits at the parent's origin.
	/// </summary>
	static GameObject Child(GameObject parent, string name, params Type[] types)
	{
		var go = new GameObject(name, types);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>
	/// Compares by the length of the difference, so the tolerance is a distance: 1e-3 by default,
	/// looser where a check spans frames.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
	{
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
	}

	/// <summary>
	/// Takes an absolute time on the engine clock and runs only the remainder, so Until(1) after
	/// Until(0.9) runs one more tenth of a second.
	/// </summary>
	static void Until(float time) { Engine.RunSeconds(time - Time.time); }

	/// <summary>
	/// A fresh named material on each call, so tests can check by reference which one a component
	/// assigned.
	/// </summary>
	static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

	// HexControl.instance as the game's components reach it: its constructor sets the instance; it
	// sits on an inactive object, so its own Start (the whole game) does not run.
	static HexControl Control()
	{
		return Placed("HexControl", typeof(HexControl)).GetComponent<HexControl>();
	}

	// The headset: a camera rig whose centre eye is the main camera, turned by the host's head.
	static void Head()
	{
		// The eye is built and tagged MainCamera before OVRCameraRig is added, so the rig wakes
		// with its centre eye in place.
		var rig = new GameObject("OVRCameraRig");
		GameObject eye = Child(rig, "CenterEyeAnchor", typeof(Camera));
		eye.tag = "MainCamera";
		rig.AddComponent<OVRCameraRig>();
		Look(0);
	}

	static void Look(float yaw) { OVRCameraRig.HeadRotation = Quaternion.Euler(0, yaw, 0); }

	/// <summary>
	/// Euler angles come back between 0 and 360, so tests compare through Mathf.DeltaAngle or
	/// expect 340 for a turn of minus 20.
	/// </summary>
	static float Yaw(Component c) { return c.transform.rotation.eulerAngles.y; }

	// ---- motion ----

	[Fact]
	public void BusterSignKicksItsRigidbodyOnB()
	{
		var sign = World.Object("Sign", typeof(Rigidbody), typeof(BusterSign)).GetComponent<BusterSign>();
		sign.vel = new Vector3(1, 2, 3);
		var body = sign.GetComponent<Rigidbody>();
		// Three frames without the key show that the sign does not move on its own.
		Engine.RunFrames(3);
		Near(Vector3.zero, body.velocity);
		Input.SetKey(KeyCode.B, true);
		// Input set here is seen by the next frame, so one frame is enough for the kick to land.
		Engine.RunFrames(1);
		Near(new Vector3(1, 2, 3), body.velocity);
	}

	[Fact]
	public void CircularMotionOrbitsItsAnchorAtItsStartingRadius()
	{
		GameObject anchor = World.Object("Anchor");
		anchor.transform.position = new Vector3(1, 1, 0);
		var orbiter = World.Object("Moon", typeof(CircularMotion)).GetComponent<CircularMotion>();
		// Starting 3 units from the anchor along x sets the radius the orbit keeps.
		orbiter.transform.position = new Vector3(4, 1, 0);
		orbiter.orbitPoint = anchor.transform;
		orbiter.orbitTime = 5;
		orbiter.clockWise = true;
		Engine.RunFrames(30);
		// Thirty frames are 0.5 s; with a 5 s orbit that is a tenth of a turn, minus 0.2π radians
		// (−36°), negative because clockWise is set.
		float angle = -0.5f * 2 * Mathf.PI / 5;
		Near(new Vector3(1 + 3 * Mathf.Cos(angle), 1 + 3 * Mathf.Sin(angle), 0), orbiter.transform.position);
		// Moving the anchor shows that the orbit follows it each frame and keeps radius 3 around
		// the new centre.
		anchor.transform.position = new Vector3(-5, 2, 0);
		Engine.RunFrames(1);
		Assert.Equal(3f, (orbiter.transform.position - anchor.transform.position).magnitude, 3);
	}

	[Fact]
	public void SizersScaleWithDistanceAndBobAroundTheirScale()
	{
		var sizer = World.Object("Sizer", typeof(ConstantSizer)).GetComponent<ConstantSizer>();
		// The expected scales are distance times 0.2: 5 units from the origin (a 3-4-5 triangle)
		// gives 1, and 10 units gives 2.
		sizer.transform.position = new Vector3(0, 3, 4);
		sizer.scaleFactor = 0.2f;
		var bobber = World.Object("Bobber", typeof(ScaleBobber)).GetComponent<ScaleBobber>();
		bobber.transform.localScale = Vector3.one * 2;
		bobber.wobbleSize = 0.1f;
		bobber.wobbleSpeed = Mathf.PI;
		Engine.RunFrames(1);
		Near(Vector3.one, sizer.transform.localScale);
		sizer.transform.position = new Vector3(0, 0, 10);
		Until(1);
		Near(Vector3.one * 2, sizer.transform.localScale);
		// Around the base scale of 2, with wobbleSize 0.1 and speed π, the expected 1.8 at one
		// second and 2 at 1.5 s match 2 × (1 + 0.1 cos πt).
		Near(Vector3.one * 1.8f, bobber.transform.localScale, 1e-2f);
		Until(1.5f);
		Near(Vector3.one * 2, bobber.transform.localScale, 1e-2f);
	}

	[Fact]
	public void FlyAwayMovesOutSpinsThenDestroysOrHides()
	{
		var gone = World.Object("Gone", typeof(MeshRenderer), typeof(FlyAway)).GetComponent<FlyAway>();
		gone.transform.position = new Vector3(0, 0, 2);
		// Speed 6 for 0.5 s: after 15 frames (0.25 s) it has moved 1.5 along z, outward from its
		// start at z 2.
		gone.speed = 6;
		gone.duration = 0.5f;
		var hidden = World.Object("Hidden", typeof(MeshRenderer), typeof(FlyAway)).GetComponent<FlyAway>();
		// dirOverride sends this one straight up instead, and doDestroy false keeps the object so
		// that only its renderer is hidden when the time is up.
		hidden.dirOverride = true;
		hidden.dir = Vector3.up;
		hidden.doDestroy = false;
		hidden.duration = 0.5f;
		hidden.speed = 1;
		Engine.RunFrames(15);
		Near(new Vector3(0, 0, 2 + 6 * 0.25f), gone.transform.position, 1e-2f);
		// Its up axis has turned away from world up, showing that it spins while it flies.
		Assert.True((gone.transform.up - Vector3.up).magnitude > 0.01f);
		Assert.True(hidden.GetComponent<MeshRenderer>().enabled);
		// Past the 0.5 s duration the first object is destroyed, so Unity's null comparison is
		// true, while the second is only hidden after rising more than 0.5 (speed 1 for 0.5 s).
		Until(0.6f);
		Assert.True(gone == null);
		Assert.False(hidden.GetComponent<MeshRenderer>().enabled);
		Assert.True(hidden.transform.position.y > 0.5f);
	}

	[Fact]
	public void FlyInApproachesAlongItsCurveAndRestarts()
	{
		var fly = World.Object("Panel", typeof(FlyIn)).GetComponent<FlyIn>();
		fly.endPos = new Vector3(0, 1, 0);
		fly.srcDir = new Vector3(0, 0, 1);
		fly.scale = 10;
		fly.duration = 1;
		// The expected positions follow endPos + srcDir × scale × curve value: (0,1,10) at the
		// start, about (0,1,5) at 0.5 s, and endPos itself at the end.
		fly.approachCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
		// Init places it at the curve's start before any frame runs.
		fly.Init();
		Near(new Vector3(0, 1, 10), fly.transform.position);
		Engine.RunFrames(30);
		Near(new Vector3(0, 1, 5), fly.transform.position, 0.2f);
		Assert.False(fly.IsFinished());
		Until(1.1f);
		Assert.True(fly.IsFinished());
		Near(new Vector3(0, 1, 0), fly.transform.position);
		// Restart goes back to the start of the curve; the 0.05 tolerance allows for the one frame
		// already run.
		fly.Restart();
		Engine.RunFrames(1);
		Assert.False(fly.IsFinished());
		Near(new Vector3(0, 1, 10), fly.transform.position, 0.05f);
	}

	[Fact]
	public void StreakRisesAtTheGamesStreakSpeed()
	{
		// The streak reads its speed from HexControl.instance, so the sleeping control only needs
		// the field set.
		Control().streakSpeed = 2;
		GameObject streak = World.Object("Streak", typeof(MeshRenderer), typeof(StreakRiseUp));
		// The renderer starts off, to show that the streak switches it on in its first frame.
		streak.GetComponent<MeshRenderer>().enabled = false;
		streak.transform.position = new Vector3(3, 0, 4);
		Engine.RunFrames(1);
		Assert.True(streak.GetComponent<MeshRenderer>().enabled);
		// After one frame it has dropped to about y −2600; it then rises, sits between the two at
		// 1.5 s and rests at −1300 by 3.1 s, with x and z unchanged.
		Near(new Vector3(3, -2600, 4), streak.transform.position, 0.5f);
		Until(1.5f);
		float y = streak.transform.position.y;
		Assert.InRange(y, -2599f, -1301f);
		Until(3.1f);
		Near(new Vector3(3, -1300, 4), streak.transform.position);
	}

	[Fact]
	public void ViewFollowersTrailTheHeadYawPastTheirDeadZone()
	{
		Head();
		var follower = World.Object("Follower", typeof(ViewFollower)).GetComponent<ViewFollower>();
		// range is the dead zone in degrees on each side of the follower's facing.
		follower.range = 30;
		var motor = World.Object("Motor", typeof(ViewFollowerMotorized)).GetComponent<ViewFollowerMotorized>();
		motor.range = 30;
		motor.speed = 200;
		motor.speedLimit = 90;
		motor.speedDecay = 0.1f;
		motor.breakDecay = 0.01f;
		// A 20° look is inside the 30° zone, so five frames leave the follower at 0.
		Look(20);
		Engine.RunFrames(5);
		Assert.Equal(0f, Mathf.DeltaAngle(0, Yaw(follower)), 3);
		// At 50° the follower turns only far enough to bring the look back to the zone's edge: 50
		// − 30 = 20.
		Look(50);
		Engine.RunFrames(1);
		Assert.Equal(20f, Yaw(follower), 3);
		// Turning to −50 pulls it to −20, which eulerAngles reports as 340.
		Look(-50);
		Engine.RunFrames(1);
		Assert.Equal(340f, Yaw(follower), 3);
		// The motorized follower moves gradually under speed, speedLimit and its decays, so after
		// 3 s it only has to be within its 30° zone of 90.
		Look(90);
		Engine.RunSeconds(3);
		Assert.InRange(Mathf.DeltaAngle(Yaw(motor), 90), -30f, 30f);
	}

	[Fact]
	public void ViewFollowerMotorizedStaysStillInsideItsDeadZoneAndTurnsTheShortWayOut()
	{
		Head();
		var motor = World.Object("Motor", typeof(ViewFollowerMotorized)).GetComponent<ViewFollowerMotorized>();
		motor.range = 30;
		motor.speed = 200;
		motor.speedLimit = 90;
		motor.speedDecay = 0.1f;
		motor.breakDecay = 0.01f;
		// Looks of ±25° stay inside the 30° zone on both sides, and a full second of each must
		// leave it at 0.
		foreach (float yaw in new[] { 25f, -25f })
		{
			Look(yaw);
			Engine.RunSeconds(1);
			Assert.Equal(0f, Mathf.DeltaAngle(0, Yaw(motor)), 3);
		}
		// At −90 it must turn the short way, through negative yaw, and half a second is not enough
		// to get there.
		Look(-90);
		Engine.RunSeconds(0.5f);
		float moved = Mathf.DeltaAngle(0, Yaw(motor));
		Assert.InRange(moved, -89f, -1f);
		Engine.RunSeconds(3);
		// 270 is −90 in eulerAngles terms.
		Assert.InRange(Mathf.DeltaAngle(Yaw(motor), 270), -30f, 30f);
		float before = Yaw(motor);
		// Looking back to 0, it turns the other way, toward positive yaw.
		Look(0);
		Engine.RunSeconds(0.5f);
		Assert.InRange(Mathf.DeltaAngle(before, Yaw(motor)), 1f, 89f);
	}

	[Fact]
	public void ChargeParticleRotatorFacesOutThenLightsItsGlow()
	{
		// Placed keeps the cell asleep until its glow reference and position are set.
		GameObject cell = Placed("EnergyCell", typeof(ChargeParticleRotator));
		GameObject glow = Child(cell, "Glow");
		// The glow starts inactive so that the test can see the component switch it on.
		glow.SetActive(false);
		cell.GetComponent<ChargeParticleRotator>().glow = glow;
		cell.transform.position = new Vector3(3, 5, 4);
		cell.SetActive(true);
		Engine.RunFrames(1);
		// From (3,5,4) the horizontal direction from the origin is (3,0,4)/5 = (0.6,0,0.8), which
		// the cell faces; its up axis lies flat, at right angles to that.
		Near(new Vector3(0.6f, 0, 0.8f), cell.transform.forward);
		Near(new Vector3(-0.8f, 0, 0.6f), cell.transform.up);
		// The glow is still off at 0.15 s and on by 0.25 s.
		Until(0.15f);
		Assert.False(glow.activeSelf);
		Until(0.25f);
		Assert.True(glow.activeSelf);
	}

	[Fact]
	public void IntroRotatorFlipsBackAfterDoReset()
	{
		// The intro's clock is IntroControl's animTime; the intro itself stays off (its Start plays the
		// whole intro) and the clock is moved on here as its Update would.
		var control = World.Object("IntroControl", typeof(IntroControl)).GetComponent<IntroControl>();
		control.enabled = false;
		// The tile carries a FlyAway, which doReset is expected to remove; doDestroy false keeps
		// the tile when the flight ends.
		GameObject tile = World.Object("Tile", typeof(MeshRenderer), typeof(IntroRotator), typeof(FlyAway));
		tile.transform.position = new Vector3(0, 0, 2);
		var rotator = tile.GetComponent<IntroRotator>();
		rotator.order = 2;
		tile.GetComponent<FlyAway>().doDestroy = false;
		tile.GetComponent<FlyAway>().speed = 4;
		// Half a second of FlyAway at speed 4 takes the tile from z 2 past z 3.
		Engine.RunSeconds(0.5f);
		Assert.True(tile.transform.position.z > 3);

		rotator.faceFoward = false;
		// doReset brings the tile back for the flip: the renderer goes off at once, and the checks
		// below expect the FlyAway gone and the start position (0,0,2) restored.
		rotator.doReset();
		rotator.speed = 0.4f;
		Assert.False(tile.GetComponent<MeshRenderer>().enabled);
		// Each step adds one frame's time to animTime before running that frame, so thirty steps
		// make half a second of intro clock.
		Action run = () => { for (int i = 0; i < 30; i++) { control.animTime += Engine.FrameTime; Engine.RunFrames(1); } };
		run();
		Assert.True(tile.GetComponent<FlyAway>() == null);
		Near(new Vector3(0, 0, 2), tile.transform.position);
		// Halfway through, the tile has turned 80° from +z about y and is still hidden; after the
		// second half-second it faces −z and shows.
		Near(new Vector3(Mathf.Sin(80 * Mathf.Deg2Rad), 0, Mathf.Cos(80 * Mathf.Deg2Rad)), tile.transform.forward, 0.05f);
		Assert.False(tile.GetComponent<MeshRenderer>().enabled);
		run();
		Near(new Vector3(0, 0, -1), tile.transform.forward);
		Assert.True(tile.GetComponent<MeshRenderer>().enabled);
	}

	// ---- start-up and timing ----

	[Fact]
	public void StartUpPartsLockTheFovLogTheLoadAndTurnTheGpuLoaderOff()
	{
		// FOVLock must override the 90 set here; after one frame it reads 60.
		GameObject cam = World.Object("Camera", typeof(Camera), typeof(FOVLock));
		cam.GetComponent<Camera>().fieldOfView = 90;
		GameObject loader = World.Object("GPULoader", typeof(GPULoader));
		World.Object("SceneLoadTimer", typeof(SceneLoadTimer));
		// SceneLoadTimer logs its Awake as soon as World.Object adds it to an active object, but
		// its Start waits for the first frame.
		Assert.Contains("Scene Awake", World.Log.ToString());
		Assert.DoesNotContain("Scene Start", World.Log.ToString());
		Engine.RunFrames(1);
		Assert.EndsWith("Scene Awake\nScene Start\n", World.Log.ToString().Replace("\r", ""));
		Assert.Equal(60f, cam.GetComponent<Camera>().fieldOfView);
		// The GPU loader is still active just before one second and has switched itself off by 1.1
		// s.
		Until(0.95f);
		Assert.True(loader.activeSelf);
		Until(1.1f);
		Assert.False(loader.activeSelf);
	}

	[Fact]
	public void CpuGpuSpeedManagerSetsThePluginsClockLevels()
	{
		// Instance creates the manager on first use, and the clock levels can be read from
		// OVRPlugin at once, before any frame.
		Singleton<CPUGPUSpeedManager>.Instance.SetAppClockLevels(3, 1);
		Assert.Equal(3, OVRPlugin.cpuLevel);
		Assert.Equal(1, OVRPlugin.gpuLevel);
		Engine.RunFrames(1);
		// The singleton's object lives in the scene, so FindObjectOfType returns the same instance
		// after a frame.
		Assert.Same(Singleton<CPUGPUSpeedManager>.Instance, UnityEngine.Object.FindObjectOfType<CPUGPUSpeedManager>());
	}

	[Fact]
	public void TextForTrailerPlaysItsMessageOnKeypadEnter()
	{
		// The full HexGame scene is started, so HexControl.instance and its gaze pointer are the
		// game's own.
		World.Start("HexGame");
		Engine.RunSeconds(1);
		var trailer = World.Object("Trailer", typeof(TextForTrailer)).GetComponent<TextForTrailer>();
		trailer.text = "COMING SOON";
		trailer.hideCursor = true;
		// Finds the FloatingText that carries this message, or null when there is none.
		Func<FloatingText> line = () => UnityEngine.Object.FindObjectsOfType<FloatingText>().FirstOrDefault(t => t.message == "COMING SOON");
		Engine.RunSeconds(1);
		Assert.Null(line());
		// World.Run with "key KeypadEnter" presses the key, and the message's FloatingText exists
		// straight after.
		World.Run("key KeypadEnter");
		Assert.NotNull(line());
		// While the message plays, the gaze pointer's depth limit is 4; 2.6 s later it is back to
		// −1, and the line is gone 3 s after that.
		Assert.Equal(4f, HexControl.instance.gazePointer.pointerDepthLimit);
		Engine.RunSeconds(2.6f);
		Assert.Equal(-1f, HexControl.instance.gazePointer.pointerDepthLimit);
		Engine.RunSeconds(3);
		Assert.Null(line());
	}

	[Fact]
	public void MainMenuFadesOutThenLoadsTheChosenStage()
	{
		World.Start("HexGame");
		Engine.RunSeconds(1);
		HexControl first = HexControl.instance;
		// The scene's own fader is handed to the menu, so its alpha can be read mid-fade.
		var fader = UnityEngine.Object.FindObjectOfType<OVRScreenFade2>();
		var menu = World.Object("MainMenu", typeof(MainMenu)).GetComponent<MainMenu>();
		menu.fader = fader;
		Engine.RunFrames(1);
		menu.StartGame(2);
		// Halfway through fadeTime the alpha is near 0.5 and the energy cursor is hidden, but the
		// old HexControl is still live.
		Engine.RunSeconds(fader.fadeTime / 2);
		Assert.InRange(fader.currentAlpha, 0.3f, 0.7f);
		Assert.False(first.eneryCursor.activeSelf);
		Assert.Same(first, HexControl.instance);
		// Once the fade is complete, plus 0.1 s, the scene has reloaded: a new HexControl, the
		// menu destroyed with the old scene, levelToLoad 3 for StartGame(2), and the new game on
		// stage 1.
		Engine.RunSeconds(fader.fadeTime / 2 + 0.1f);
		Assert.NotSame(first, HexControl.instance);
		Assert.True(menu == null);
		Assert.Equal(3, AppState.instance.levelToLoad);
		Assert.Equal(1, HexControl.instance.currentStage);
	}

	// ---- read-outs ----

	[Fact]
	public void FpsReadoutsShowSixtyFramesASecond()
	{
		// FPSGUIText writes into a child Text, made here as it would sit in the scene.
		GameObject counter = World.Object("FPS", typeof(FPSGUIText));
		Text shown = Child(counter, "Text", typeof(Text)).GetComponent<Text>();
		GameObject window = Placed("Log", typeof(Text), typeof(LogWindow));
		window.GetComponent<LogWindow>().numLines = 2;
		// UnityLog false keeps this window from also catching Debug output, so it holds only what
		// the FPS logger sends it.
		window.GetComponent<LogWindow>().UnityLog = false;
		window.SetActive(true);
		World.Object("FPSLogger", typeof(FPSLogger)).GetComponent<FPSLogger>().logger = window.GetComponent<LogWindow>();
		// This second FPSLogger has no window, and its report is expected in the Debug log
		// instead.
		World.Object("FPSToLog", typeof(FPSLogger));
		// Nothing is shown before the first full second; by 2.1 s the read-outs show 60, the
		// engine's fixed frame rate.
		Until(0.9f);
		Assert.Equal("", shown.text);
		Until(2.1f);
		Assert.InRange(float.Parse(shown.text, System.Globalization.CultureInfo.InvariantCulture), 59.5f, 60.5f);
		Assert.EndsWith("\n60 FPS\n", window.GetComponent<Text>().text);
		Assert.Contains("60 FPS", World.Log.ToString());
	}

	[Fact]
	public void LogWindowRingShowsTheLastLinesOldestFirst()
	{
		GameObject go = Placed("Log", typeof(Text), typeof(LogWindow));
		var log = go.GetComponent<LogWindow>();
		log.numLines = 3;
		log.UnityLog = false;
		go.SetActive(true);
		Engine.RunFrames(1);
		log.Customlog("a");
		log.Customlog("b");
		// Each line ends with a newline, the last one included.
		Assert.Equal("a\nb\n", go.GetComponent<Text>().text);
		// Five lines in a ring of three leave the last three, oldest first.
		foreach (string line in new[] { "c", "d", "e" }) log.Customlog(line);
		Assert.Equal("c\nd\ne\n", go.GetComponent<Text>().text);
	}

	[Fact]
	public void LogWindowIsTheLogSinkWhileEnabled()
	{
		GameObject go = Placed("Log", typeof(Text), typeof(LogWindow));
		go.GetComponent<LogWindow>().numLines = 2;
		// With UnityLog left at its default, Debug messages of any level feed the window while it
		// is active.
		go.SetActive(true);
		Debug.Log("first");
		Debug.LogWarning("second");
		Debug.Log("third");
		// Three messages, a warning among them, leave the last two.
		Assert.Equal("second\nthird\n", go.GetComponent<Text>().text);
		// Once deactivated, the window takes no more messages and keeps its text.
		go.SetActive(false);
		Debug.Log("fourth");
		Assert.Equal("second\nthird\n", go.GetComponent<Text>().text);
	}

	[Fact]
	public void EnergyIndicatorShowsTheCurrentCharge()
	{
		HexControl control = Control();
		// The indicator shows HexControl.instance.currentEnergy as plain digits and picks up a
		// change on the next frame.
		control.currentEnergy = 42;
		var indicator = World.Object("Indicator", typeof(EnergyIndicator)).GetComponent<EnergyIndicator>();
		indicator.numberText = World.Object("Number", typeof(Text)).GetComponent<Text>();
		Engine.RunFrames(1);
		Assert.Equal("42", indicator.numberText.text);
		control.currentEnergy = 7;
		Engine.RunFrames(1);
		Assert.Equal("7", indicator.numberText.text);
	}

	[Fact]
	public void InterestingMeterCountsTowardItsValueFlashesWarningsAndTimesOut()
	{
		HexControl control = Control();
		// The meter also writes _AlphaCutoff on the energy cursor's material, so the cursor is
		// given a renderer and a material.
		control.eneryCursor = World.Object("EnergyCursor", typeof(MeshRenderer));
		control.eneryCursor.GetComponent<MeshRenderer>().sharedMaterial = Mat("Cursor");
		var meter = World.Object("Meter", typeof(InterestingMeter)).GetComponent<InterestingMeter>();
		// At rate 70 counts a second, 15 frames (0.25 s) bring the display near 17.5, hence the
		// range 16 to 18.
		meter.rate = 70;
		var display = World.Object("Display", typeof(Text), typeof(MeterDisplay)).GetComponent<MeterDisplay>();
		display.normalColor = Color.white;
		display.warningColor = Color.red;
		display.timeOut = 1;
		meter.meters = new[] { display };
		Text text = display.GetComponent<Text>();
		Engine.RunFrames(1);

		meter.SetValue(30);
		Engine.RunFrames(15);
		Assert.InRange(int.Parse(text.text), 16, 18);
		Until(1);
		// By one second it has reached 30, and the cursor's cutoff reads 0.7 for that value.
		Assert.Equal("30", text.text);
		Assert.True(text.enabled);
		Assert.Equal(0.7f, control.eneryCursor.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_AlphaCutoff"), 4);
		// At rate 70, 30 is reached after about 0.43 s; timeOut 1 then hides the display near 1.43
		// s, so it is off by 1.6.
		Until(1.6f);
		Assert.False(text.enabled);

		// A warning turns the text red and blinks it: on at +0.1 s, off at +0.3, on at +0.5, and
		// off again by +1.1.
		meter.IssueWarning();
		Assert.Equal(Color.red, text.color);
		float warned = Time.time;
		Until(warned + 0.1f);
		Assert.True(text.enabled);
		Until(warned + 0.3f);
		Assert.False(text.enabled);
		Until(warned + 0.5f);
		Assert.True(text.enabled);
		Until(warned + 1.1f);
		Assert.False(text.enabled);
		// A new value ends the warning colour at once; counting down from 30 at 70 a second, two
		// frames (1/30 s) bring it to about 27.7, shown as 27.
		meter.SetValue(10);
		Assert.Equal(Color.white, text.color);
		Engine.RunFrames(2);
		Assert.True(text.enabled);
		Assert.Equal("27", text.text);
	}

	// ---- buttons ----

	static SlowButton Button(out Material progress)
	{
		GameObject go = World.Object("Button", typeof(SlowButton));
		var button = go.GetComponent<SlowButton>();
		button.movingButton = Child(go, "Cap").transform;
		button.progressMaterial = progress = Mat("Progress");
		button.moveAmount = 0.1f;
		// Progress texture offsets: 0 when a press starts, 1 when full, −1 while idle; with
		// fillTime 1 a hold of one second fires.
		button.initialOffset = 0;
		button.finalOffset = 1;
		button.idleOffset = -1;
		button.fillTime = 1;
		Engine.RunFrames(1);
		// The pointer rests on the button when it is handed back, so a test only has to press.
		PointerInput.PointAt(go);
		return button;
	}

	[Fact]
	public void SlowButtonFiresAfterAHoldAndLeavingResetsIt()
	{
		Material progress;
		SlowButton button = Button(out progress);
		GameObject fired = null;
		button.onClick.AddListener(g => fired = g);
		PointerInput.Press();
		Engine.RunSeconds(0.5f);
		// Half a hold: the cap has sunk by moveAmount and the progress offset is halfway from 0 to
		// 1.
		Near(new Vector3(0, -0.1f, 0), button.movingButton.localPosition);
		Assert.Equal(0.5f, progress.GetTextureOffset("_MainTex").x, 1);
		// Pointing away mid-press cancels: the cap returns and the offset goes to idleOffset −1.
		PointerInput.PointAt(null);
		Near(Vector3.zero, button.movingButton.localPosition);
		Assert.Equal(-1f, progress.GetTextureOffset("_MainTex").x);
		PointerInput.PointAt(button.gameObject);
		PointerInput.Press();
		// A new press starts the fill from zero, so 0.7 s is not enough but 1.1 s is.
		Engine.RunSeconds(0.7f);
		Assert.Null(fired);
		Engine.RunSeconds(0.4f);
		Assert.Same(button.gameObject, fired);
		// After firing, the cap is back up.
		Near(Vector3.zero, button.movingButton.localPosition);
	}

	[Fact]
	public void SlowButtonFiresOncePerPress()
	{
		Material progress;
		SlowButton button = Button(out progress);
		int clicks = 0;
		button.onClick.AddListener(g => clicks++);
		PointerInput.Press();
		// Holding for 3.5 s, more than three fill times, still fires only once and returns the
		// progress to idle; only a release and a new press fire again.
		Engine.RunSeconds(3.5f);
		Assert.Equal(1, clicks);
		Assert.Equal(-1f, progress.GetTextureOffset("_MainTex").x);
		PointerInput.Release();
		PointerInput.Press();
		Engine.RunSeconds(1.1f);
		Assert.Equal(2, clicks);
	}

	[Fact]
	public void MenuItemBracketsWhilePointedAtAndClicksWithItsObject()
	{
		GameObject item = World.Object("Continue", typeof(Text), typeof(MenuItemControl));
		Text text = item.GetComponent<Text>();
		text.text = "Continue";
		GameObject clicked = null;
		item.GetComponent<MenuItemControl>().onClick.AddListener(g => clicked = g);
		Engine.RunFrames(1);
		// Pointing brackets the text; a press and release over the item clicks with the item's own
		// GameObject; pointing away restores the text.
		PointerInput.PointAt(item);
		Assert.Equal("[Continue]", text.text);
		PointerInput.Press();
		PointerInput.Release();
		Assert.Same(item, clicked);
		PointerInput.PointAt(null);
		Assert.Equal("Continue", text.text);
	}

	[Fact]
	public void FloatClickHandleReportsTapsAndLaserSightingsOfItsFloater()
	{
		HexControl control = Control();
		// The drill effect starts inactive; the second half of the test turns it on.
		control.drillEffect = new HexControl.TempEffect { duration = 3 };
		// Placed leaves the floater asleep, so only the handle's reporting is under test.
		GameObject floater = Placed("Floater", typeof(HexFloater));
		GameObject tile = World.Object("Tile", typeof(FloatClickHandle));
		tile.GetComponent<FloatClickHandle>().hexFloater = floater.GetComponent<HexFloater>();
		// tappedFloater is private, so the test reads it through reflection.
		FieldInfo tapped = typeof(HexControl).GetField("tappedFloater", BindingFlags.Instance | BindingFlags.NonPublic);
		Engine.RunFrames(1);
		PointerInput.PointAt(tile);
		Assert.Null(tapped.GetValue(control));
		// A press that is released after the pointer has left the tile is not a tap.
		PointerInput.Press();
		PointerInput.PointAt(null);
		PointerInput.Release();
		Assert.Null(tapped.GetValue(control));
		PointerInput.PointAt(tile);
		PointerInput.Press();
		PointerInput.Release();
		Assert.Same(floater.GetComponent<HexFloater>(), tapped.GetValue(control));
		// A tap only records the floater, which survives the next frame.
		PointerInput.PointAt(null);
		Engine.RunFrames(1);
		Assert.True(floater != null);

		// With the drill effect forced active and marked used, merely pointing at the tile
		// destroys the floater within a frame.
		control.drillEffect.activeOverride = true;
		control.drillEffect.used = true;
		PointerInput.PointAt(tile);
		Engine.RunFrames(1);
		Assert.True(floater == null);
	}

	// ---- power network ----

	static PowerUnit Unit(string name, bool source = false)
	{
		var unit = World.Object(name, typeof(PowerUnit)).GetComponent<PowerUnit>();
		unit.powerSource = source;
		return unit;
	}

	static PowerSwitch Switch(bool on)
	{
		GameObject go = World.Object("Switch", typeof(PowerSwitch));
		Child(go, "on");
		Child(go, "off");
		// The switch shows its state by toggling its children named on and off, which the tests
		// read back with Find.
		go.GetComponent<PowerSwitch>().on = on;
		return go.GetComponent<PowerSwitch>();
	}

	static MeshRenderer Indicator(Component unit)
	{
		// The indicator sits on a child, and its renderer's material shows the parent unit's
		// state.
		return Child(unit.gameObject, "Indicator", typeof(MeshRenderer), typeof(PowerIndicator)).GetComponent<MeshRenderer>();
	}

	[Fact]
	public void PowerFlowsThroughASwitchedOnNetworkAndIndicatorsShowIt()
	{
		Material powered = Mat("powered"), unpowered = Mat("unpowered");
		// The tests expect the indicators to use exactly these registered materials, so they are
		// registered under their paths first and checked by reference.
		Resources.Register("Materials/powered", powered);
		Resources.Register("Materials/unpowered", unpowered);
		PowerUnit lamp = Unit("Lamp");
		PowerSwitch sw = Switch(true);
		PowerUnit source = Unit("Source", true);
		// Source → switch → lamp; the lamp gets an empty list rather than null.
		source.connections = new PowerUnit[] { sw };
		sw.connections = new[] { lamp };
		lamp.connections = new PowerUnit[0];
		MeshRenderer lampLight = Indicator(lamp), switchLight = Indicator(sw);
		// Two frames let power reach the lamp from the source through the switch.
		Engine.RunFrames(2);
		Assert.True(lamp.powered);
		Assert.Same(powered, lampLight.sharedMaterial);
		Assert.True(sw.transform.Find("on").gameObject.activeSelf);
		Assert.False(sw.transform.Find("off").gameObject.activeSelf);

		// OnClick turns the switch off: the lamp loses power and its indicator material, while the
		// switch itself stays powered and swaps its on and off children.
		sw.OnClick();
		Engine.RunFrames(3);
		Assert.False(lamp.powered);
		Assert.Same(unpowered, lampLight.sharedMaterial);
		Assert.Same(powered, switchLight.sharedMaterial);
		Assert.False(sw.transform.Find("on").gameObject.activeSelf);
		Assert.True(sw.transform.Find("off").gameObject.activeSelf);
	}

	[Fact]
	public void PowerSwitchOffCutsEverythingBehindItOnly()
	{
		PowerUnit source = Unit("Source", true), near = Unit("Near"), far = Unit("Far"), other = Unit("Other");
		PowerSwitch sw = Switch(true);
		// Two branches leave the source, and a loop runs from far back to the source, which must
		// not keep power behind an open switch.
		source.connections = new PowerUnit[] { sw, other };
		sw.connections = new[] { near };
		near.connections = new[] { far };
		far.connections = new[] { source };
		other.connections = new PowerUnit[0];
		Engine.RunFrames(2);
		Assert.True(near.powered && far.powered && other.powered);
		// Setting on directly rather than through OnClick: two frames later only the branch behind
		// the switch is dark.
		sw.on = false;
		Engine.RunFrames(2);
		Assert.False(near.powered);
		Assert.False(far.powered);
		Assert.True(other.powered);
		Assert.True(sw.powered);
		Assert.True(source.powered);
		// OnClick turns it back on, and one frame restores the branch.
		sw.OnClick();
		Engine.RunFrames(1);
		Assert.True(near.powered && far.powered);
	}

	// ---- visuals ----

	[Fact]
	public void MeshFlasherCyclesItsPeriodsWithASoundOnEachShow()
	{
		GameObject go = Placed("Flasher", typeof(MeshRenderer), typeof(MeshFlasher), typeof(AudioSource));
		var flasher = go.GetComponent<MeshFlasher>();
		// The checks fit periods alternating shown 0.5 s and hidden 0.2 s from the start: on until
		// 0.5, off until 0.7, on until 1.2, off until 1.4, sampled at 0.3, 0.6, 0.78, 1.3 and 1.5.
		flasher.periods = new[] { 0.5f, 0.2f };
		flasher.audioSource = go.GetComponent<AudioSource>();
		// 4410 samples at 44100 Hz make a 0.1 s clip, so the sound from the show at 0 is over by
		// 0.6 and the one from 0.7 is still playing at 0.78.
		flasher.audioSource.clip = AudioClip.Create("beep", 4410, 1, 44100, false);
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		mr.enabled = false;
		go.SetActive(true);
		Until(0.3f);
		Assert.True(mr.enabled);
		Until(0.6f);
		Assert.False(mr.enabled);
		Assert.False(flasher.audioSource.isPlaying);
		Until(0.78f);
		Assert.True(mr.enabled);
		Assert.True(flasher.audioSource.isPlaying);
		Until(1.3f);
		Assert.False(mr.enabled);
		Until(1.5f);
		Assert.True(mr.enabled);
	}

	[Fact]
	public void MaterialSettersWriteProgressUnscaledTimeAndPlacement()
	{
		MeshRenderer image = World.Object("Progress", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		image.sharedMaterial = Mat("Bar");
		var progress = World.Object("Indicator", typeof(ProgressIndicator)).GetComponent<ProgressIndicator>();
		progress.progressImage = image;
		// A progress of 0.25 is expected to give an alpha cutoff of 0.75.
		progress.currentProgress = 0.25f;
		Image panel = World.Object("Panel", typeof(Image), typeof(panelAnimator)).GetComponent<Image>();
		panel.material = Mat("PanelFx");
		panel.GetComponent<panelAnimator>().timeScale = 2;
		GameObject quad = World.Object("Quad", typeof(MeshRenderer), typeof(ScaleSizeMatSetter));
		quad.GetComponent<MeshRenderer>().sharedMaterial = Mat("Sized");
		quad.transform.localScale = new Vector3(2, 3, 1);
		quad.transform.localPosition = new Vector3(4, 5, 0);
		Engine.RunFrames(1);
		Assert.Equal(0.75f, image.sharedMaterial.GetFloat("_AlphaCutoff"));
		// Time.timeScale 0 stops scaled time, but the panel's value still tracks unscaled time,
		// times its own timeScale of 2.
		Time.timeScale = 0;
		Engine.RunFrames(30);
		Assert.Equal(Time.unscaledTime * 2, panel.material.GetFloat("_unscaledTime"), 4);
		Assert.True(Time.unscaledTime > 0.5f);
		// DoSet writes the quad's local scale and position into the material, together with two
		// size values.
		quad.GetComponent<ScaleSizeMatSetter>().DoSet();
		Material sized = quad.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Equal(new[] { 2f, 3f, 4f, 5f, 1.34f, 0.7f }, new[] { "scaleX", "scaleY", "posX", "posY", "sizeX", "sizeY" }.Select(sized.GetFloat));
	}

	[Fact]
	public void HexGridAnimatorAnimatesCoolsSurgesEndsAndTurnsOff()
	{
		// The head looks along +x, so the surge centre 50 units ahead lands at (50,0,0).
		Head();
		Look(90);
		var grid = World.Object("HexGridMesh", typeof(HexGridAnimator)).GetComponent<HexGridAnimator>();
		grid.gridSlim = World.Object("GridSlim", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		grid.gridFat = World.Object("GridFat", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		grid.gridMaterialAnim = Mat("GridAnim");
		grid.gridMaterialDef = Mat("GridDefault");
		grid.gridMaterialEnding = Mat("GridEnding");
		grid.animPeriod = 1;
		grid.coolDuration = 1;
		grid.slimUVScale = 1;
		grid.fatUVScale = 3;
		grid.initColor = new HexGridAnimator.ColorParam { h = 0.5f, s = 0.2f, i = 3 };
		grid.normalColor = new HexGridAnimator.ColorParam { h = 0.1f, s = 0.8f, i = 1 };
		grid.madeLineColor = new HexGridAnimator.ColorParam { h = 0.9f, s = 0.9f, i = 2 };
		grid.alphaTweak1 = 1;
		grid.alphaTweak2 = 0.6f;
		// After one frame each grid renderer has its own copy of the animated material, fat with
		// fatUVScale 3 and slim with normalColor's hue 0.1.
		Engine.RunFrames(1);
		Material slim = grid.gridSlim.sharedMaterial, fat = grid.gridFat.sharedMaterial;
		Assert.NotSame(slim, fat);
		Assert.NotSame(grid.gridMaterialAnim, slim);
		Assert.Equal(3f, fat.GetFloat("uvYSscale"));
		Assert.Equal(0.1f, slim.GetFloat("hue"));

		// AnimateOn shows only the fat grid, in initColor's hue, and starts its animTime from 0.
		grid.AnimateOn();
		Assert.True(grid.gridFat.enabled && !grid.gridSlim.enabled);
		Assert.Equal(0.5f, fat.GetFloat("hue"));
		Engine.RunSeconds(0.5f);
		Assert.Equal(0.5f, fat.GetFloat("animTime"), 1);
		// At 1.25 s, past animPeriod 1, both grids show while cooling; 1.5 s later the fat grid is
		// off and the slim grid has the normal hue and alphaTweak2.
		Engine.RunSeconds(0.75f);
		Assert.True(grid.gridSlim.enabled && grid.gridFat.enabled);
		Assert.InRange(slim.GetFloat("intensTweak"), 0.5f, 2.5f);
		Engine.RunSeconds(1.5f);
		Assert.False(grid.gridFat.enabled);
		Assert.Equal(0.1f, slim.GetFloat("hue"), 3);
		Assert.Equal(0.6f, slim.GetFloat("alphaTweak"), 3);
		// A makeLineIntensity of 1 switches the slim grid to madeLineColor's hue 0.9 within a
		// frame.
		grid.makeLineIntensity = 1;
		Engine.RunFrames(1);
		Assert.Equal(0.9f, slim.GetFloat("hue"));
		grid.makeLineIntensity = 0;

		// Surge centres on the point ahead of the head and goes back to the fat grid alone.
		grid.Surge();
		Vector4 centre = fat.GetVector("centre");
		Near(new Vector3(50, 0, 0), new Vector3(centre.x, centre.y, centre.z));
		Assert.True(grid.gridFat.enabled && !grid.gridSlim.enabled);
		// A surge while the last one cools: the old cool-down stops, the new surge keeps its grid.
		Engine.RunSeconds(1.25f);
		grid.Surge();
		Engine.RunSeconds(1.5f);
		Assert.True(grid.gridFat.enabled);

		// DoEnding gives the fat grid the ending material; its alphaTweak is about 0.5 at half a
		// second, and cutoffHeight falls from 1000 to about −20 by 4 s.
		grid.StartCoroutine(grid.DoEnding());
		Material ending = grid.gridFat.sharedMaterial;
		Assert.NotSame(fat, ending);
		Engine.RunSeconds(0.5f);
		Assert.Equal(0.5f, ending.GetFloat("alphaTweak"), 1);
		Assert.Equal(1000f, ending.GetFloat("cutoffHeight"));
		Engine.RunSeconds(3.5f);
		Assert.Equal(-20f, ending.GetFloat("cutoffHeight"), 0);
		// Off hides both grids at once.
		grid.Off();
		Assert.False(grid.gridFat.enabled || grid.gridSlim.enabled);
	}

	[Fact]
	public void CraterPlanetDrawsADiscWithCratersOnlyOnIt()
	{
		// A fixed seed makes the crater layout repeatable.
		UnityEngine.Random.seed = 3;
		GameObject go = World.Object("Planet", typeof(SpriteRenderer), typeof(CraterPlanet));
		var planet = go.GetComponent<CraterPlanet>();
		planet.generateDelay = 0.5f;
		planet.mainColor = Color.red;
		planet.craterColor = Color.blue;
		planet.craterAmount = 0.05f;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		// There is no sprite before generateDelay 0.5, and there is one by 0.6.
		Until(0.4f);
		Assert.Null(sr.sprite);
		Until(0.6f);
		Texture2D tex = sr.sprite.texture;
		Assert.Equal(32, tex.width);
		Color[] pixels = tex.GetPixels();
		Assert.Equal(Color.clear, tex.GetPixel(0, 0));
		Assert.Contains(Color.blue, pixels);
		Assert.Contains(Color.red, pixels);
		// Every pixel whose centre is within 16 of the texture's centre must be red or blue, and
		// every other must be clear: pixel (0,0) sits at (−15.5,−15.5), and 480.5 > 256, so it is
		// clear.
		for (int y = 0; y < 32; y++)
			for (int x = 0; x < 32; x++)
			{
				float dx = x + 0.5f - 16, dy = y + 0.5f - 16;
				Assert.Contains(tex.GetPixel(x, y), dx * dx + dy * dy <= 256 ? new[] { Color.red, Color.blue } : new[] { Color.clear });
			}
	}

	[Fact]
	public void QuadRenderWritesAPngOfTheRenderTexture()
	{
		GameObject go = World.Object("QuadRender", typeof(QuadRender));
		Child(go, "Quad", typeof(MeshRenderer));
		var qr = go.GetComponent<QuadRender>();
		// An 8 × 4 render texture, so the PNG header can be checked for those sizes.
		qr.rt = new RenderTexture(8, 4, 0);
		Engine.RunFrames(1);
		// The PNG is written as p.png in Application.dataPath; any old copy is deleted first, so
		// the read sees this one.
		string file = Application.dataPath + "/p.png";
		File.Delete(file);
		qr.MakeSquarePngFromOurVirtualThingy(qr.rt);
		byte[] png = File.ReadAllBytes(file);
		File.Delete(file);
		// A PNG starts with 137 and the letters PNG; bytes 16 to 23 are the IHDR width and height
		// as big-endian 32-bit integers, here 8 and 4.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
		Assert.Equal(new byte[] { 0, 0, 0, 8, 0, 0, 0, 4 }, png.Skip(16).Take(8));
		// The method must set RenderTexture.active back to null after reading.
		Assert.Null(RenderTexture.active);
	}
}
