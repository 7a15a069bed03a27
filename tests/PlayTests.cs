using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 2 (tutorial), 3 (a level) and 4 (losing and help), played in the HexGame scene with the
// host's input, then the rules they rest on.
public class PlayTests : System.IDisposable
{
	// The game's own code logs an exception and goes on, as in Unity: none may occur.
	public void Dispose() { Assert.DoesNotContain("Exception", Log); }

	static HexControl H { get { return HexControl.instance; } }

	// The look that rests the gaze on a cell: 12 degrees a column; the pitch reaches the cell's
	// height on the grid cylinder (odd columns sit half a row lower).
	static string Look(int col, int row)
	{
		float lat = 2 * Mathf.PI * H.gridRadius / H.numColumns / 1.5f * HexControl.root3;
		float y = (row - (col % 2 == 0 ? 2.25f : 2.75f)) * lat;
		return string.Format(CultureInfo.InvariantCulture, "look {0} {1}", col * 12, -Mathf.Atan2(y, H.workingDistance) * Mathf.Rad2Deg);
	}

	static bool Shown(string line)
	{
		return Object.FindObjectsOfType<FloatingText>().Any(t => t.message == line && t.GetComponent<MeshRenderer>().enabled);
	}

	// Runs the game until a message line shows.
	static void Await(string line, float limit = 60)
	{
		float end = Time.unscaledTime + limit;
		while (!Shown(line)) { Assert.True(Time.unscaledTime < end, "not shown: " + line); Engine.Frame(); }
	}

	static int Num(HexFloater f) { return int.Parse(f.name.Split('_')[0].Substring(7)); }

	static bool Playing(AudioClip clip) { return H.audioSources.Any(a => a.isPlaying && a.clip == clip); }
	static bool Held { get { return H.HaveFloaterSelected(); } }
	static string Log { get { return World.Log.ToString(); } }

	// A save with stages unlocked: the level select, a stage panel pointed at and tapped. Stage ONE
	// would replay the tutorial: AppState's skipTutorial switch skips it.
	static void PlayStage(string panel, int unlocked, int seed)
	{
		World.Start("HexGame", ("UNLOCKED_STAGE", unlocked));
		Random.seed = seed;
		World.Run("wait 6", "look 0 5", "point " + panel, "tap");
		if (panel == "ONE") AppState.instance.skipTutorial = true;
		World.Run("wait 3", "point none");
		Assert.False(AppState.instance.levelSelect);
	}

	// One-cell pieces landed at once through the game's own SpawnFloaterScripted, as its
	// PrespawnCells does; cells are column, row pairs.
	static void Land(int color, params int[] cells)
	{
		for (int i = 0; i < cells.Length; i += 2) H.SpawnFloaterScripted(cells[i], cells[i + 1], 1, new[] { color }, 0, 0.01f);
		Engine.RunFrames(2);
	}

	// Every free cell filled, each row in one colour, alternating: no chain joins top and bottom.
	static void Fill(int rows = 6)
	{
		for (int r = 0; r < rows; r++)
			for (int c = 0; c < H.numColumns; c++)
				if (!H.GetCell(c, r).occupied) H.SpawnFloaterScripted(c, r, 1, new[] { r % 2 }, 0, 0.01f);
		Engine.RunFrames(2);
	}

	static void HoldButton(string name) { World.Run("look 0 60", "point " + name, "down", "wait 1.6", "up", "point none"); }

	// A column landed up to row 4; its top cell comes from a piece grabbed as it approaches, carried
	// by the gaze and dropped there.
	static HexControl.CellInfo[] Line(int color)
	{
		int c = Enumerable.Range(0, 30).First(x => Enumerable.Range(0, 6).All(r => !H.GetCell(x, r).occupied && H.GetCell(x, r).floaters.Count == 0));
		Land(color, c, 0, c, 1, c, 2, c, 3, c, 4);
		H.SpawnFloaterScripted(c, 5, 1, new[] { color }, 0);
		World.Run(Look(c, 5), "tap", Look((c + 8) % 30, 2));
		Assert.True(Held);
		World.Run(Look(c, 5), "tap");
		return Enumerable.Range(0, 6).Select(r => H.GetCell(c, r)).ToArray();
	}

	// The demo chains: tiles on the grid that are no landed cell.
	static int Ghosts(int color)
	{
		var landed = H.CellMap.Cast<HexControl.CellInfo>().Select(c => c.cellObject).ToList();
		return H.hexGrid.transform.Cast<Transform>().Count(t => t.name == "Tile" + color + "(Clone)" && !landed.Contains(t.gameObject));
	}

	static void StartTutorial()
	{
		World.Start("HexGame");
		Await("I'll make your training quick");
		Assert.Contains("You're just in time - the Hexoids are coming", World.Run("screen"));
		Await("Tap to activate shield grid...");
		Assert.False(H.hexGridMesh.gridFat.enabled || H.hexGridMesh.gridSlim.enabled);
		World.Run("wait 0.5", "tap");
		Assert.True(H.hexGridMesh.gridFat.enabled);
		Await("Don't let them overwhelm it");
		World.Run("wait 0.5", "tap");
	}

	// Job 2: from an empty save the tutorial runs to free play.
	[Fact]
	public void TutorialRunsToFreePlay()
	{
		StartTutorial();
		int[] most = new int[4];
		while (!Shown("Look at it and tap your touchpad"))
		{
			Engine.Frame();
			foreach (int c in new[] { 0, 1, 3 }) most[c] = Mathf.Max(most[c], Ghosts(c));
		}
		Assert.Equal(new[] { 3, 5, 0, 10 }, most);
		Assert.Equal(0, Ghosts(0) + Ghosts(1) + Ghosts(3));
		World.Run(Look(2, 3), "tap");
		Await("Place it in the highlighted space");
		Assert.Equal(1, H.overlaysAnchor.transform.childCount);
		World.Run(Look(29, 2), "tap", "frames 2");
		Assert.True(H.GetCell(29, 2).occupied && H.GetCell(29, 2).color == 0);
		Assert.Equal(0, H.overlaysAnchor.transform.childCount);
		Await("Now grab the hexoid approaching on the left");
		World.Run(Look(27, 3), "tap");
		Await("Drop this in the highlighted space");
		Assert.Equal(1, H.overlaysAnchor.transform.childCount);
		World.Run(Look(28, 4), "tap");
		Await("Use this approaching Hexoid");
		World.Run(Look(2, 4), "tap");
		Await("Use it to continue the red chain");
		World.Run("wait 2", Look(29, 3), "tap");
		Assert.True(Playing(H.clip_nope_badplacement) && Held);
		Await("Make sure you don't block yourself");
		World.Run(Look(27, 3), "tap", "tap");
		Await("Try to add to the red chain");
		World.Run(Look(0, 2), "tap");
		Await("Finish it!");
		Assert.True(H.tutorial);
		World.Run(Look(26, 2), "tap", "wait 0.5", Look(28, 3), "tap", "wait 3");
		Assert.False(H.tutorial);
		Assert.Contains("Complete line final", Log);
	}

	// Job 2's branch: the piece to grab lands first: "Oh Dear", it is cleared and sent again.
	[Fact]
	public void TutorialPieceLeftToLandBringsOhDear()
	{
		StartTutorial();
		Await("Look at it and tap your touchpad");
		Await("Oh Dear");
		Await("Please do as I say");
		Await("Look at this Hexoid and tap your touchpad");
		Assert.False(H.GetCell(2, 3).occupied);
		World.Run(Look(2, 3), "tap");
		Assert.True(Held);
		Await("Use this Hexoid to help make a red chain");
	}

	// Job 3: a level from the level select: floaters spawn in shuffled cells, approach and land; a
	// grabbed one follows the gaze and drops on a free cell; a line flashes and completes the level,
	// whose tiles flip; the next level shows 1-2; its line brings charge vessels that add charge.
	[Fact]
	public void LevelPlaysToTheNextWithCharge()
	{
		PlayStage("ONE", 1, 7);
		Assert.Equal("1-1", H.levelCounter.text);
		int first = Object.FindObjectsOfType<HexFloater>().Max(Num);
		World.Run("wait 16");
		var spawned = Object.FindObjectsOfType<HexFloater>().Where(f => Num(f) > first).OrderBy(Num).Select(f => (int)(f.cell.y * 30 + f.cell.x)).ToList();
		Assert.True(spawned.Count >= 4 && spawned.Distinct().Count() == spawned.Count);
		Assert.NotEqual(spawned.OrderBy(i => i), spawned);

		HexFloater near = Object.FindObjectsOfType<HexFloater>().Where(f => f.numSegments == 1).OrderBy(f => f.distance).First();
		float d = near.distance;
		World.Run("wait 1");
		Assert.True(near.distance < d);
		var nearCell = H.GetCell(near.cell);
		World.Run("wait " + ((d - 1) / H.approachSpeed).ToString(CultureInfo.InvariantCulture));
		Assert.True(near == null && nearCell.occupied);

		HexFloater grab = Object.FindObjectsOfType<HexFloater>().Where(f => f.numSegments == 1 && f.cell.x != 3).First();
		int color = grab.segments[0].color;
		World.Run(Look((int)grab.cell.x, (int)grab.cell.y), "tap", Look(3, 2));
		Assert.True(Held);
		Assert.True(Vector3.Dot(grab.transform.localPosition.normalized, H.GetCentre(3, 2).normalized) > 0.99f);
		World.Run("tap");
		Assert.True(!Held && H.GetCell(3, 2).occupied && H.GetCell(3, 2).color == color);

		var line = Line(2);
		Assert.Contains("Complete line final", Log);
		GameObject tile = line[0].cellObject;
		Assert.True(line.All(c => c.used && c.cellObject.transform.Find("GameObject").GetComponent<MeshRenderer>().sharedMaterial == H.hexMaterialFlash));
		Vector3 facing = tile.transform.localRotation * Vector3.forward;
		float flash = 0;
		for (int i = 0; i < 300; i++) { Engine.Frame(); flash = Mathf.Max(flash, H.hexMaterialFlash.GetFloat("saturation")); }
		Assert.True(flash > 0.5f);
		World.Run("wait 3");
		Assert.True(Vector3.Dot(facing, tile.transform.localRotation * Vector3.forward) < -0.99f);
		World.Run("wait 8");
		Assert.Contains("LevelCounter: 1-2", World.Run("screen"));
		Assert.Contains("EnergyCounter: 50", World.Run("screen"));

		Line(1);
		Await("Future upgrades will rely on charge");
		World.Run("wait 1", "tap", "wait 3");
		int vessels = GameObject.FindGameObjectsWithTag("ChargePS").Length;
		Assert.True(vessels >= 2);
		World.Run("wait 8");
		Assert.Equal(50 + 10 * vessels, H.currentEnergy);
		Assert.Contains("EnergyCounter: " + H.currentEnergy, World.Run("screen"));
	}

	// Job 4: a full grid with charge asks for the blast until it is used; full again with no charge:
	// the lose effect, "Oh Dear", and the held restart button restarts the stage.
	[Fact]
	public void StuckGridAsksForTheBlastThenLosesAndRestarts()
	{
		PlayStage("THREE", 2, 3);
		Fill();
		Assert.Equal(180, H.occupiedCells);
		Await("Press and hold the blast button to destroy the Hexoids");
		Assert.Contains("You're lucky you've got some charge left", World.Run("wait 4", "screen"));
		HoldButton("BlastButton");
		Assert.Equal(0, H.currentEnergy);
		Assert.True(H.occupiedCells < 20);
		World.Run("wait 1");
		Assert.False(Shown("You're lucky you've got some charge left"));
		Fill();
		Assert.Contains("No way out!", Log);
		Assert.True(H.whiteOutQuad.activeSelf);
		Await("Oh Dear - Looks like things didn't go to plan");
		HexControl lost = H;
		HoldButton("RestartButton");
		World.Run("wait 5");
		Assert.NotSame(lost, H);
		Assert.Equal(0, H.occupiedCells);
		Assert.Contains("LevelCounter: 3-1", World.Run("screen"));
	}

	// Job 4: in an early stage a long line that misses top or bottom, then a crowded grid, each
	// pause the game with their messages until tapped away.
	[Fact]
	public void LongLineAndCrowdedGridPauseWithAdvice()
	{
		PlayStage("TWO", 1, 5);
		Land(0, 0, 2, 1, 2, 2, 2, 3, 2, 4, 2, 5, 2, 6, 2, 7, 2, 8, 2);
		Assert.True(H.gamePaused);
		HexFloater f = Object.FindObjectsOfType<HexFloater>().First(x => x.flying);
		float d = f.distance;
		Await("the top and bottom of the grid");
		Assert.Equal(d, f.distance);
		Assert.Contains("That's a pretty long line you've made there.", World.Run("wait 2", "screen"));
		World.Run("tap", "wait 1");
		Assert.False(H.gamePaused || Shown("That's a pretty long line you've made there."));
		Fill(4);
		Assert.True(H.gamePaused && H.occupiedCells > 108);
		Await("on the control panel in front of you");
		World.Run("wait 2", "tap");
		Await("only use it if you're really stuck");
		World.Run("wait 2", "tap", "wait 1");
		Assert.False(H.gamePaused);
	}

	// Lines: column 29 joins column 0, and side neighbours sit half a row apart by column parity:
	// odd (29,2) touches (0,1) and (0,2), not (0,3); so (29,0-2) and (0,3-5) make no line, while
	// (0,0-2) and (29,3-5) do.
	[Fact]
	public void LinesJoinAcrossTheWrapByTheOddColumnOffset()
	{
		PlayStage("TWO", 1, 11);
		H.preventSpawn = true;
		Land(3, 29, 0, 29, 1, 29, 2, 0, 3, 0, 4, 0, 5);
		Assert.DoesNotContain("Complete line", Log);
		Land(1, 0, 0, 0, 1, 0, 2, 29, 3, 29, 4, 29, 5);
		Assert.Contains("Complete line final", Log);
		Assert.True(H.GetCell(0, 0).used && H.GetCell(29, 5).used && !H.GetCell(0, 5).used);
	}

	// A held piece: a drop where any part lands on an occupied cell or off the grid is refused with
	// the nope and the piece stays held; a free place takes all its parts; a piece held too long
	// breaks up.
	[Fact]
	public void HeldPiecesDropOnlyOnFreeCellsAndTimeOut()
	{
		PlayStage("TWO", 1, 13);
		H.preventSpawn = true;
		Land(2, 6, 3, 5, 4);
		H.SpawnFloaterScripted(10, 1, 3, new[] { 0, 1, 2 }, 0);
		World.Run("frames 2", Look(10, 1), "tap");
		foreach (string look in new[] { Look(6, 3), "look 72 -60", Look(8, 5), Look(6, 4) })
		{
			World.Run(look, "tap");
			Assert.True(Held && Playing(H.clip_nope_place));
			World.Run("wait 0.5");
		}
		World.Run(Look(12, 4), "tap");
		Assert.False(Held);
		Assert.True(H.GetCell(12, 4).occupied && H.GetCell(11, 4).occupied && H.GetCell(11, 5).occupied);

		HexFloater f = H.SpawnFloaterScripted(20, 1, 1, new[] { 1 }, 0);
		World.Run("frames 2", Look(20, 1), "tap", "wait 6.5");
		Assert.True(Held);
		World.Run("wait 1");
		Assert.Contains("Piece Timeout", Log);
		Assert.True(!Held && f == null && !H.GetCell(20, 1).occupied);

		// A crosshair put on a piece that has its colliders already goes when the piece lands.
		f = H.SpawnFloaterScripted(25, 1, 1, new[] { 2 }, 0, 0.5f);
		World.Run("frames 2");
		GameObject crosshair = f.AddCrosshair();
		World.Run("wait 8");
		Assert.True(f == null && crosshair == null && H.GetCell(25, 1).occupied);
	}
}
