using System;
using System.Globalization;
using System.Linq;
using Oculus.Platform;
using UnityEngine;
using Xunit;

// Jobs 9 (infinite mode and its leaderboard) and 10 (winning the game), played through the scenes.
public class InfiniteTests
{
	// The look that rests the gaze on cell (x, y), by HexControl's gaze maths (30 columns).
	static string Look(int x, int y)
	{
		HexControl hc = HexControl.instance;
		double step = 2 * Math.PI * hc.gridRadius / 30 / 1.5 * 1.7320508;
		double pitch = -Math.Atan((y - 2.25 - x % 2 * 0.5) * step / hc.workingDistance) * 180 / Math.PI;
		return string.Format(CultureInfo.InvariantCulture, "look {0} {1}", x * 12, pitch);
	}

	// HexControl's piecePlacingMode switch: a tap puts a tile of piecePlacingColor where the gaze is.
	static void Place(int x, int y, int color)
	{
		HexControl.instance.piecePlacingMode = true;
		HexControl.instance.piecePlacingColor = color;
		World.Run(Look(x, y), "tap");
		HexControl.instance.piecePlacingMode = false;
	}

	// A line up column x: five tiles placed, then the player grabs an incoming one-tile floater of
	// their colour and drops it in the gap; a tile of colour + shift goes beside row bumpRow first.
	static void Line(int x, int bumpRow = -1, int shift = 0)
	{
		HexControl hc = HexControl.instance;
		var f = Enumerable.Range(0, 180).Select(i => new { x = i / 6, y = i % 6, c = hc.GetCell(i / 6, i % 6) })
			.FirstOrDefault(a => a.x != x && !a.c.occupied && a.c.floaters.Count > 0 && a.c.floaters[0].numSegments == 1 && a.c.floaters[0].distance > 2);
		if (f == null) { World.Run("wait 0.2"); Line(x, bumpRow, shift); return; }
		int color = f.c.floaters[0].segments[0].color;
		for (int y = 1; y < 6; y++) Place(x, y, color);
		if (bumpRow >= 0) Place(x + 1, bumpRow, (color + shift) % 5);
		World.Run(Look(f.x, f.y), "tap", Look(x, 0), "tap");
	}

	static string[] Lines(string screen) { return screen.Split('\n', StringSplitOptions.RemoveEmptyEntries); }

	// A save with every stage and infinite mode open; INF (an image panel) is pointed at and tapped.
	static HexControl StartInfinite(string user, params (string, int)[] prefs)
	{
		World.Start("HexGame", new[] { ("UNLOCKED_STAGE", 5), ("INF_MODE_UNLOCKED", 1), ("INF_MODE_TRIED", 1) }.Concat(prefs).ToArray());
		UnityEngine.Random.seed = 3;
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", user);
		World.Run("wait 6", "look 0 5", "point SelectLevelPanel(Clone)/Canvas/Image", "tap", "wait 4");
		return HexControl.instance;
	}

	// Fills the grid but column 0 by the switch (no line: a colour a row) and plays on to the
	// full grid, noting the near-full speed-up; the screen a moment later, then with the scores
	// panel built.
	static float speedUpAtEnd;
	static string[] ToScores()
	{
		for (int c = 6; c < 180; c++)
			if (!HexControl.instance.GetCell(c / 6, c % 6).occupied) Place(c / 6, c % 6, c % 6 % 5);
		while (!World.Log.ToString().Contains("InfiniteEnd")) World.Run("wait 1");
		speedUpAtEnd = HexControl.instance.spawnApproachSpeedUpFactor;
		return Lines(World.Run("wait 3", "screen", "wait 9", "screen"));
	}

	[Fact]
	public void InfiniteModeScoresLinesEndsOnAFullGridAndShowsTheBoard()
	{
		HexControl hc = StartInfinite("ace");
		Core.Initialize();
		Assert.True(hc.infiniteMode);
		Assert.Equal(5, hc.numColors);
		Place(23, 3, 0);
		Line(20, 3, 1);
		Assert.Contains("LevelCounter: 6", Lines(World.Run("screen")));
		Assert.True(hc.spawnInterval < hc.infiniteStartSpawnInterval && hc.approachSpeed > hc.infiniteStartApproachSpeed);
		World.Run("wait 1");
		Assert.All(Enumerable.Range(0, 6), y => Assert.False(hc.GetCell(20, y).occupied));
		Assert.False(hc.GetCell(21, 3).occupied);
		Assert.True(hc.GetCell(23, 3).occupied);

		string[] s = ToScores();
		Assert.Equal(hc.infiniteModeSpeedUp, speedUpAtEnd);
		Assert.Contains("TextLine(Clone): Game Over", s);
		int score = int.Parse(s.Last(l => l.StartsWith("LevelCounter: ")).Substring(14));
		Assert.True(score >= 6);
		Assert.Equal(score, AppState.instance.maxLocalScore);
		Assert.Equal(score, PlayerPrefs.GetInt("MAX_LOCAL_SCORE"));
		Assert.Contains("Heading: AROUND ME", s);
		int me = Array.FindIndex(s, l => l.EndsWith(".  ace"));
		Assert.Equal("ScoreText(Clone): " + score, s[me + 1]);

		s = Lines(World.Run("point ScoresPanel(Clone)", "tap", "wait 2", "screen"));
		Assert.Contains("Heading: FRIENDS", s);
		Assert.Contains("ScoreText(Clone): 1.  ace", s);
		s = Lines(World.Run("tap", "wait 2", "screen"));
		Assert.Contains("Heading: TOP SCORES", s);
		Assert.Contains(s, l => l.StartsWith("ScoreText(Clone): 1.  "));
		World.Run("tap", "wait 3");
		Assert.NotSame(hc, HexControl.instance);
		Assert.True(HexControl.instance.infiniteMode);
		Assert.Contains("LevelCounter: 0", Lines(World.Run("screen")));
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);
	}

	[Fact]
	public void WinningTheLastLevelPlaysTheEndingAndReturnsToTheIntro()
	{
		World.Start("HexGame", ("UNLOCKED_STAGE", 6));
		UnityEngine.Random.seed = 3;
		World.Run("wait 7", "look 0 5", "point SOL", "tap", "wait 4");
		HexControl hc = HexControl.instance;
		Assert.Equal(6, hc.currentStage);
		hc.winGameThisTime = true;
		Line(10); Line(16); Line(22);
		string seen = "";
		bool cleared = false, earth = false, streaks = false, white = false;
		for (int i = 0; i < 300 && Engine.LoadedScene == 1; i++)
		{
			string s = World.Run("wait 0.5", "screen");
			seen += s;
			if (s.Contains("defeated")) cleared = Enumerable.Range(0, 180).All(c => !hc.GetCell(c / 6, c % 6).occupied);
			earth |= hc.earth.activeSelf;
			streaks |= UnityEngine.Object.FindObjectsOfType<StreakRiseUp>().Length > 0;
			white |= hc.fader.fadeColor.g > 0.99f && hc.fader.currentAlpha > 0.5f;
		}
		Assert.True(cleared && earth && streaks && white);
		Assert.Contains("TextLine(Clone): The Hexoids are defeated", seen);
		Assert.Contains("TextLine(Clone): Nice Work", seen);
		Assert.Contains("TextLine(Clone): Hard Mode Unlocked", seen);
		Assert.Equal(0, Engine.LoadedScene);
		Assert.True(AppState.instance.hardModeUnlocked);
		Assert.Equal(1, PlayerPrefs.GetInt("HARD_MODE_UNLOCKED"));
	}

	// Rule: AppState keeps and writes the best score only, and each view of the panel reads one
	// page of nine from the board (around me, friends: the player alone, top).
	[Fact]
	public void TheBestScoreIsKeptAndEachViewShowsOnePageOfTheBoard()
	{
		StartInfinite("me", ("MAX_LOCAL_SCORE", 1055));
		Core.Initialize();
		for (int i = 1; i <= 12; i++)
		{
			Environment.SetEnvironmentVariable("OCULUS_USER_ID", "u" + i);
			Leaderboards.WriteEntry(AppState.leaderboard, 1000 + 10 * i);
		}
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", "me");
		string[] s = ToScores();
		Assert.True(int.Parse(s.Last(l => l.StartsWith("LevelCounter: ")).Substring(14)) < 1055);
		Assert.Equal(1055, AppState.instance.maxLocalScore);
		Assert.Equal(1055, PlayerPrefs.GetInt("MAX_LOCAL_SCORE"));
		string[] rows = s.Where(l => l.StartsWith("ScoreText")).Select(l => l.Substring(18)).ToArray();
		Assert.Equal(new[] { "4.  u9", "1090" }, rows.Take(2));
		Assert.Equal(new[] { "8.  me", "1055" }, rows.Skip(8).Take(2));
		Assert.Equal(new[] { "12.  u2", "1020" }, rows.Skip(16));
		rows = Lines(World.Run("point ScoresPanel(Clone)", "tap", "wait 2", "screen")).Where(l => l.StartsWith("ScoreText")).ToArray();
		Assert.Equal(new[] { "ScoreText(Clone): 1.  me", "ScoreText(Clone): 1055" }, rows);
		rows = Lines(World.Run("tap", "wait 2", "screen")).Where(l => l.StartsWith("ScoreText")).Select(l => l.Substring(18)).ToArray();
		Assert.Equal(new[] { "1.  u12", "1120" }, rows.Take(2));
		Assert.Equal(new[] { "9.  u5", "1050" }, rows.Skip(16));
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);
	}

	// Rule: without the platform core no view has data: "?" rows; the local best is still kept.
	[Fact]
	public void WithoutThePlatformEachViewShowsQuestionRows()
	{
		StartInfinite("me");
		Line(20);
		string[] s = ToScores();
		Assert.Equal(6, AppState.instance.maxLocalScore);
		Assert.Equal(9, s.Count(l => l == "ScoreText(Clone): ?"));
		Assert.Equal(9, s.Count(l => l == "ScoreText(Clone): 0"));
		s = Lines(World.Run("point ScoresPanel(Clone)", "tap", "wait 2", "screen"));
		Assert.Contains("Heading: FRIENDS", s);
		Assert.Equal(9, s.Count(l => l == "ScoreText(Clone): ?"));
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);
	}

	// Rule: a line scores one a cell of its path (a bend of the same colour adds its cell), charge
	// likewise, and each line speeds play up again.
	[Fact]
	public void AnInfiniteLineScoresEachCellOfItsPath()
	{
		HexControl hc = StartInfinite("me");
		Line(20, 3, 0);
		Assert.Contains("LevelCounter: 7", Lines(World.Run("screen")));
		Assert.Equal(hc.newStageEnergy + 7 * hc.infiniteModeChargePerCell, hc.currentEnergy);
		World.Run("wait 1");
		Line(8);
		Assert.Contains("LevelCounter: 13", Lines(World.Run("screen")));
		Assert.Equal(hc.infiniteStartSpawnInterval / hc.infinitePower / hc.infinitePower, hc.spawnInterval, 4);
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);
	}
}
