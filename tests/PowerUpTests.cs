using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 5, 6 and 14: power-ups and charge, between levels, the controls diagrams and panels, played
// through the HexGame scene with host-like input.
public class PowerUpTests
{
	static HexControl hc { get { return HexControl.instance; } }

	// A stage picked in the level select of a save with FIVE unlocked (stages named as the panels
	// and the HUD number them, ONE to FIVE).
	static void Stage(string panel)
	{
		World.Start("HexGame", ("UNLOCKED_STAGE", 4));
		Random.seed = 3;
		World.Run("look 0 5", "wait 5", "point " + panel, "tap", "point none", "wait 3");
	}

	// A level started through AppState's levelToLoad, on an empty save (no level select).
	static void Level(int level)
	{
		World.Start("HexGame");
		Random.seed = 3;
		Object.FindObjectOfType<AppState>().levelToLoad = level;
		World.Run("wait 3");
	}

	// The head's angles that put the gaze on a cell: 12 degrees a column on the cylinder of radius
	// 4.06, rows 0.982 high, odd columns half a row lower.
	static string Look(int x, int row)
	{
		double y = (row - 2.25 - (x % 2) * 0.5) * 0.982;
		return string.Format(CultureInfo.InvariantCulture, "look {0} {1:F2}", x * 12, -System.Math.Atan(y / 4.06) * 180 / System.Math.PI);
	}

	static string[] Swipe(int x1, int y1, int x2, int y2)
	{
		return new[] { "mouse " + x1 + " " + y1, "down", "mouse " + x2 + " " + y2, "up" };
	}

	static string[] SwipeUp = Swipe(0, 0, 0, 200), SwipeDown = Swipe(0, 200, 0, 0), SwipeForward = Swipe(200, 0, 0, 0);

	static bool Playing(string clip)
	{
		return hc.audioSources.Any(s => s.isPlaying && s.clip.name == clip);
	}

	// Looks at the cell of an incoming floater of that many parts, away from column col, and taps.
	static HexFloater Grab(int parts, int col = 0)
	{
		for (int n = 0; n < 300; n++)
		{
			for (int x = 0; x < 30; x++) for (int y = 0; y < 6; y++)
			{
				var c = hc.CellMap[x, y];
				HexFloater f = c.floaters.FirstOrDefault();
				if ((x - col + 32) % 30 > 4 && !c.occupied && f != null && f.segments != null && f.segments.Length == parts && f.distance > 2)
				{
					World.Run(Look(x, y), "tap");
					if (hc.HaveFloaterSelected()) return f;
				}
			}
			World.Run("frames 10");
		}
		Assert.Fail("nothing to grab");
		return null;
	}

	// Runs frames until done (a minute of game time at most).
	static void Until(System.Func<bool> done)
	{
		for (int i = 0; i < 720 && !done(); i++) World.Run("frames 5");
		Assert.True(done());
	}

	// A line up column col: a single tile is grabbed, its colour is laid up the column with the
	// game's piecePlacingMode, and the held tile is dropped beside it.
	static void MakeLine(int col = 0)
	{
		hc.piecePlacingColor = Grab(1, col).segments[0].color;
		hc.piecePlacingMode = true;
		for (int r = 0; r < 6; r++) World.Run(Look(col, r), "tap");
		hc.piecePlacingMode = false;
		for (int r = 2; r < 8 && hc.HaveFloaterSelected(); r++) World.Run(Look(col + 1, r % 6), "tap");
	}

	// Plays on, tapping when a "TO CONTINUE" appears, until the screen has shown the text (or
	// done); returns all that was shown.
	static string PlayUntil(string text, System.Func<bool> done = null)
	{
		string all = "", last = "";
		for (int i = 0; i < 1500 && !(done != null ? done() : all.Contains(text)); i++)
		{
			string now = World.Run("frames 5", "screen");
			if (now.Contains("TO CONTINUE") && !last.Contains("TO CONTINUE")) World.Run("tap");
			all += now;
			last = now;
		}
		Assert.True(done != null ? done() : all.Contains(text), text);
		return all;
	}

	static void AssertWarningFlash()
	{
		var meter = GameObject.Find("ChargeMeter").GetComponent<MeshRenderer>();
		Assert.Equal(Color.red, meter.material.GetColor("_FaceColor"));
		var shown = new HashSet<bool>();
		for (int i = 0; i < 30; i++) { World.Run("frames 1"); shown.Add(meter.enabled); }
		Assert.Equal(2, shown.Count);
	}

	// Job 5: the blast button held for its fill time clears the grid, line tiles too, for 50; the
	// counter counts down to 0; then EMP, short of charge, gives the nope and the meter's flash.
	[Fact]
	public void HeldBlastButtonClearsTheGridForItsCharge()
	{
		Stage("FIVE");
		MakeLine();
		World.Run("point BlastButton", "down", "wait 1.4");
		Assert.True(hc.occupiedCells >= 7);
		Assert.Equal(50, hc.currentEnergy);
		World.Run("frames 10", "up", "point none");
		Assert.Equal(0, hc.occupiedCells);
		Assert.Equal(0, hc.currentEnergy);
		Assert.True(Playing("useBomb"));
		var counter = GameObject.Find("ChargeMeter").GetComponent<TMPro.TextMeshPro>();
		Assert.InRange(int.Parse(counter.text), 1, 49);
		World.Run("wait 2");
		Assert.Equal("0", counter.text);
		World.Run(Look(15, 3));
		World.Run(SwipeDown);
		Assert.False(hc.EMPEffect.IsActive());
		Assert.True(Playing("nope_powerup"));
		AssertWarningFlash();
	}

	// Stage 5: EMP on a swipe down strikes after its flight: the tiles in the cone looked at go,
	// those away from it stay; 30 of the 50 charge. The blast (50) is then short: nope, flash.
	[Fact]
	public void EmpBlastsTheConeLookedAtThenTheBlastIsShortOfCharge()
	{
		Stage("FIVE");
		hc.piecePlacingMode = true;
		foreach (int x in new[] { 10, 11, 14, 25 }) World.Run(Look(x, 3), "tap");
		hc.piecePlacingMode = false;
		World.Run(Look(10, 3));
		World.Run(SwipeDown);
		Assert.Equal(20, hc.currentEnergy);
		Assert.True(hc.CellMap[10, 3].occupied);
		World.Run("wait 1.6");
		Assert.False(hc.CellMap[10, 3].occupied || hc.CellMap[11, 3].occupied);
		Assert.True(hc.CellMap[14, 3].occupied && hc.CellMap[25, 3].occupied);
		World.Run("point BlastButton", "down", "wait 1.6", "up", "point none");
		Assert.True(hc.CellMap[14, 3].occupied);
		Assert.Equal(20, hc.currentEnergy);
		Assert.True(Playing("nope_powerup"));
		AssertWarningFlash();
	}

	// Stage 4: the laser on a swipe forward removes the tile looked at for 10, but a tile in a line
	// is protected (nope, no charge); EMP, from stage 5, is locked: its swipe does nothing.
	[Fact]
	public void LaserRemovesALooseTileButNotALineTileAndEmpIsLocked()
	{
		Stage("FOUR");
		MakeLine();
		World.Run(Look(0, 3));
		World.Run(SwipeForward);
		Assert.True(hc.CellMap[0, 3].occupied);
		Assert.Equal(50, hc.currentEnergy);
		Assert.True(Playing("nope_powerup"));
		hc.piecePlacingMode = true;
		World.Run(Look(10, 3), "tap");
		hc.piecePlacingMode = false;
		World.Run(SwipeForward);
		Assert.False(hc.CellMap[10, 3].occupied);
		Assert.Equal(40, hc.currentEnergy);
		Assert.True(Playing("drill"));
		World.Run("wait 1", Look(0, 3));
		World.Run(SwipeDown);
		World.Run("wait 2");
		Assert.True(hc.CellMap[0, 3].occupied);
		Assert.Equal(40, hc.currentEnergy);
		Assert.False(Playing("nope_powerup"));
	}

	// Stage 3: Twist turns a held two-part piece on a swipe for 10 and back again free while it
	// lasts; Freeze on a swipe up holds the approach for its 10 s, for 20; laser and EMP are locked.
	[Fact]
	public void TwistAndFreezeWorkFromStageThreeWhileLaserAndEmpAreLocked()
	{
		Stage("THREE");
		HexFloater held = Grab(2);
		Vector2 part = held.GetSegmentPosition(1);
		World.Run("mouse 0 0", "down", "mouse 0 200", "frames 1", "up");
		Assert.NotEqual(part, held.GetSegmentPosition(1));
		Assert.Equal(40, hc.currentEnergy);
		World.Run("mouse 0 200", "down", "mouse 0 0", "frames 1", "up");
		Assert.Equal(part, held.GetSegmentPosition(1));
		Assert.Equal(40, hc.currentEnergy);
		World.Run("wait 7");
		Assert.False(hc.HaveFloaterSelected());
		World.Run(SwipeUp);
		Assert.Equal(20, hc.currentEnergy);
		HexFloater f = Object.FindObjectsOfType<HexFloater>().First(x => x.flying && x.distance > 3);
		float d = f.distance;
		World.Run("wait 9.5");
		Assert.Equal(d, f.distance);
		World.Run("wait 1");
		Assert.True(f == null || f.distance < d);
		World.Run(Look(10, 3));
		World.Run(SwipeForward);
		World.Run(SwipeDown);
		World.Run("wait 2");
		Assert.Equal(20, hc.currentEnergy);
		Assert.False(Playing("nope_powerup") || Playing("drill"));
	}

	// Job 6: the last level of stage 1 completed with no charge left: the charge is topped up to
	// 50, the system map phases in with its planets drawn one after another and its text typed, a
	// tap continues and it phases out; Twist is announced with the touchpad diagram; stage 2 starts.
	[Fact]
	public void StageEndTopsUpChargeShowsTheMapAndAnnouncesTwist()
	{
		Level(2);
		World.Run("point BlastButton", "down", "wait 1.6", "up", "point none");
		Assert.Equal(0, hc.currentEnergy);
		MakeLine();
		Until(() => Object.FindObjectOfType<PlanetPanelControl>() != null);
		PlanetPanelControl map = Object.FindObjectOfType<PlanetPanelControl>();
		Assert.Contains("New stage energy 0 -> 50", World.Log.ToString());
		var drawn = new List<int> { 0 };
		var texts = new List<string>();
		Until(() =>
		{
			int n = Object.FindObjectsOfType<PixelPlanet>().Count(p => p.GetComponent<SpriteRenderer>().sprite != null);
			if (n != drawn.Last()) drawn.Add(n);
			texts.Add(map.text.text);
			return map.text.text.Contains("TAP TO CONTINUE");
		});
		Assert.Equal(new[] { 0, 1, 2, 3 }, drawn);
		Assert.Contains(texts, t => t.Length > 0 && t.Length < 20);
		Assert.StartsWith("You've rescued the system from\nthe Hexoids!\n", map.text.text);
		World.Run("tap", "wait 2");
		Assert.True(map == null);
		string shown = PlayUntil("LevelCounter: 2-1");
		Assert.Contains("New Ability Unlocked!", shown);
		Assert.Contains("SwipeToRotate: SWIPE TO ROTATE", shown);
		Assert.Contains("then swipe up or down to rotate", shown);
		Assert.Equal(1, PlayerPrefs.GetInt("UNLOCKED_STAGE"));
	}

	// Between later levels: the reminder of the power-up unlocked, Freeze announced with the
	// tracked remote's diagram and infinite mode unlocked, the two- and three-line warnings.
	[Fact]
	public void LaterLevelsRemindAnnounceWarnAndUnlock()
	{
		var cases = new (int level, int lines, bool remote, string[] texts)[] {
			(4, 1, false, new[] { "Don't forget your Rotation ability" }),
			(7, 1, true, new[] { "\"Hexoid Freeze\"", "SwipeToRotate: ROTATE WITH WRIST", "to freeze the Hexoid approach", "New Game Mode Unlocked!" }),
			(13, 1, false, new[] { "\"Hexoid Laser\"", "It now takes two lines to clear the grid" }),
			(27, 2, false, new[] { "three lines to clear the grid" }) };
		foreach (var c in cases)
		{
			Level(c.level);
			for (int i = 0; i < c.lines; i++) MakeLine(i * 15);
			if (c.remote) World.Run("controller remote");
			string shown = PlayUntil(c.texts.Last());
			foreach (string text in c.texts) Assert.Contains(text, shown);
			Assert.Equal(c.level == 7 ? 1 : 0, PlayerPrefs.GetInt("INF_MODE_UNLOCKED"));
		}
	}

	// Job 14: the controls diagrams from the menu at stage 4 turn in and show freeze and laser and
	// a "?" for the locked EMP, the touchpad's and the remote's; a tap turns each away, the menu
	// returns.
	[Fact]
	public void ControlsDiagramsShowTheUnlockedPowerUpsAndTurnAwayOnATap()
	{
		Stage("FOUR");
		World.Run("key Escape", "wait 2");
		foreach (string controller in new[] { "touchpad", "remote" })
		{
			World.Run("controller " + controller, "point Controls", "tap", "point none", "wait 1");
			var diagram = Object.FindObjectOfType<ControlsAnimationBase>();
			Assert.Equal(controller == "remote", diagram is ControlsAnimationMalibu);
			string shown = "";
			for (int i = 0; i < 40; i++) shown += World.Run("frames 10", "screen");
			Assert.Contains("Freeze: FREEZE", shown);
			Assert.Contains("Laser: LASER", shown);
			Assert.Contains(": ?", shown);
			Assert.DoesNotContain("EMP: EMP", shown);
			World.Run("tap", "frames 70");
			Assert.True(diagram == null);
			Assert.Contains("Controls", World.Run("wait 2", "screen"));
		}
	}

	// Job 14: a diagram that runs on, not once only, with no rotation display and Freeze still
	// locked hands each frame back to the game; dismissed, it goes.
	[Fact]
	public void ControlsDiagramWithNothingUnlockedToShowLetsTheGameRun()
	{
		Level(1);
		ControlsAnimationBase diagram = hc.SummonControlDiagram();
		diagram.showRotation = false;
		Assert.True(System.Threading.Tasks.Task.Run(() => World.Run("wait 3")).Wait(20000));
		hc.DismissControlDiagram();
		World.Run("wait 3");
		Assert.True(diagram == null);
	}

	// Job 14: the map's PanelRotate turns its panel in; not dismissable, it stays facing the player,
	// the map objects shown on its panel, through the tap to continue while the current icon moves
	// on; the next level starts.
	[Fact]
	public void MapPanelTurnsInAndStaysThroughItsTapWhileTheMapGoesOn()
	{
		Level(1);
		MakeLine();
		PlayUntil(null, () => Object.FindObjectOfType<PanelRotate>() != null);
		PanelRotate panel = Object.FindObjectOfType<PanelRotate>();
		var angles = new List<float>();
		Until(() => { angles.Add(panel.panelRotator.localEulerAngles.y); return panel.hasArrived; });
		Assert.Contains(angles, a => a > 190 && a < 350);
		Assert.Equal(0, angles.Last());
		var map = panel.GetComponent<PlanetPanelControl>();
		Assert.Same(panel.panel.transform, map.mapObjects.parent);
		Until(() => map.text.text.Contains("TAP TO CONTINUE"));
		Transform icon = GameObject.Find("CurrentPlanet(Clone)").transform;
		Vector3 from = icon.position;
		World.Run("tap", "wait 3");
		Assert.True(panel.panel.activeInHierarchy);
		Assert.Equal(0, panel.panelRotator.localEulerAngles.y);
		Assert.NotEqual(from, icon.position);
		PlayUntil("LevelCounter: 1-3");
	}

	// A dismissable PanelRotate, as a caller sets one up: a tap before it has arrived does nothing;
	// a tap after turns it away to the other side and hides its panel.
	[Fact]
	public void DismissablePanelIgnoresATapUntilItArrivesThenTurnsAway()
	{
		Level(1);
		GameObject go = World.Object("Panel");
		Transform rotator = World.Object("ControlPanelRotator").transform;
		GameObject panel = World.Object("ControlsPanel");
		rotator.SetParent(go.transform);
		panel.transform.SetParent(rotator);
		PanelRotate pr = go.AddComponent<PanelRotate>();
		pr.dismissable = true;
		pr.rotateInCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
		pr.rotateDuration = 1;
		World.Run("frames 10", "tap", "wait 1");
		Assert.True(pr.hasArrived);
		Assert.Equal(0, rotator.localEulerAngles.y);
		World.Run("tap", "wait 1.1");
		Assert.False(panel.activeSelf);
		Assert.InRange(rotator.localEulerAngles.y, 179f, 181f);
	}
}
