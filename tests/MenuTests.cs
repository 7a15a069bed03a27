using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Jobs 7, 8 and 11: the in-game menu, the level select, saved progress and analytics.
public class MenuTests
{
	// The texts that the commands leave on screen (the part after "name: ").
	static List<string> Shown(params string[] commands)
	{
		return World.Run(commands).Split('\n').Where(l => l.Contains(": ")).Select(l => l.Substring(l.IndexOf(": ") + 2).TrimEnd()).ToList();
	}

	// The text lines shown after the commands (the back button when none) and a second's wait.
	static List<string> Menu(params string[] commands)
	{
		return World.Run((commands.Length > 0 ? commands : new[] { "key Escape" }).Concat(new[] { "wait 1", "screen" }).ToArray())
			.Split('\n').Where(l => l.StartsWith("TextLine(Clone): ")).Select(l => l.Substring(17).TrimEnd()).ToList();
	}

	// HexGame on a fresh save, with the headset on and the touchpad (the host's input outlives a test).
	static void Start(params (string, int)[] prefs)
	{
		World.Start("HexGame", prefs);
		World.Run("controller touchpad", "headset on");
	}

	// The level select of a save, shown and ready.
	static List<string> LevelSelect(params (string, int)[] prefs)
	{
		Start(prefs);
		return Shown("look 0 5", "wait 6", "screen");
	}

	// Seeds Random so that AppState's first draw of the A/B experiment comes out as `moreDifficult`.
	static void SeedExperiment(bool moreDifficult)
	{
		int s = 1;
		for (Random.seed = s; Random.Range(0f, 1f) > .5f != moreDifficult; Random.seed = ++s) { }
		Random.seed = s;
	}

	// Job 7: the back button pauses and shows the menu; each line in play does its part.
	[Fact]
	public void BackButtonPausesAndEachMenuLineWorks()
	{
		OVRPlatformMenu2.ConfirmQuitShown = false;
		LevelSelect(("UNLOCKED_STAGE", 2));
		World.Run("point TWO", "tap", "wait 4");
		Assert.Equal(new[] { "Menu", "Continue", "Controls", "Restart System", "Main Menu", "Quit" }, Menu());
		Assert.True(HexControl.instance.gamePaused);
		Assert.Equal(0, Time.timeScale);

		Assert.Equal(new[] { "SWIPE TO ROTATE" }, Shown("point Controls", "tap", "wait 3", "screen"));
		Assert.Equal(new[] { "Menu", "Continue", "Controls", "Restart System", "Main Menu", "Quit" }, Menu("tap", "wait 2"));
		Assert.Null(Object.FindObjectOfType<ControlsAnimation>());
		Assert.Contains("LevelCounter: 2-1", World.Run("point Continue", "tap", "wait 1", "screen"));
		Assert.False(HexControl.instance.gamePaused);
		Assert.Equal(1, Time.timeScale);

		Assert.Contains("Restart System", Menu("headset off"));
		World.Run("headset on", "point Quit", "tap", "wait 1");
		Assert.True(OVRPlatformMenu2.ConfirmQuitShown);
		Assert.False(Engine.QuitRequested);

		HexControl played = HexControl.instance;
		Assert.Contains("LevelCounter: 2-1", World.Run("point Restart System", "tap", "wait 4", "screen"));
		Assert.NotSame(played, HexControl.instance);
		Assert.Contains("Restart stage 1", World.Log.ToString());
		Assert.Contains("Select System", Shown("key Escape", "wait 1", "point Main Menu", "tap", "wait 8", "screen"));
		Assert.True(AppState.instance.levelSelect);

		HexControl.instance.MenuItem_Quit();
		Assert.True(Engine.QuitRequested);
		// The run is over; the next starts as a new process would, with singletons that may start.
		foreach (var t in typeof(HexControl).Assembly.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
		{
			var singleton = typeof(SA_Singleton<>).MakeGenericType(t);
			if (singleton.IsAssignableFrom(t)) singleton.GetField("applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}
	}

	// Which lines the menu shows for which save and where: Controls once Twist is unlocked, Main
	// Menu once a stage is passed or hard mode unlocked; the level select's lines and its swap
	// menu from the EASY/HARD panel; NO in the confirmation brings the menu back.
	[Fact]
	public void MenuLinesFollowTheSave()
	{
		Start();
		Assert.Equal(new[] { "Menu", "Continue", "Restart System", "Quit" }, Menu("wait 3", "key Escape"));
		Start(("HARD_MODE_UNLOCKED", 1));
		Assert.Equal(new[] { "Menu", "Continue", "Restart System", "Main Menu", "Quit" }, Menu("wait 3", "key Escape"));

		LevelSelect(("UNLOCKED_STAGE", 1));
		Assert.Equal(new[] { "Menu", "Continue", "Start New Game", "Quit" }, Menu());
		Assert.Equal(new[] { "Erase all progress and start again?", "YES", "NO" }, Menu("point Start New Game", "tap"));
		Assert.Equal(new[] { "Menu", "Continue", "Start New Game", "Quit" }, Menu("point NO", "tap"));
		Assert.Equal(1, Engine.LoadedScene);

		Assert.Contains("HARD", LevelSelect(("UNLOCKED_STAGE", 1), ("HARD_MODE_UNLOCKED", 1)));
		Assert.Equal(new[] { "Menu", "Back", "Start New Hard Game" }, Menu("point HARD", "tap"));
		Assert.Equal(new[] { "Are you sure you want to start again in hard mode?", "YES", "NO" }, Menu("point Start New Hard Game", "tap"));
		Assert.Contains("EASY", LevelSelect(("UNLOCKED_STAGE", 1), ("HARD_MODE_UNLOCKED", 1), ("HARD_MODE_ACTIVE", 1)));
		Assert.Equal(new[] { "Menu", "Back", "Start New Easy Game" }, Menu("point EASY", "tap"));
		Assert.Contains("Select System - HARD MODE", Shown("point Back", "tap", "wait 1", "screen"));
	}

	// Job 8: the stage panels fly in with SOL, HARD and INF; a panel loads its stage's first level.
	[Fact]
	public void LevelSelectPanelsLoadTheirStage()
	{
		LevelSelect(("UNLOCKED_STAGE", 6), ("HARD_MODE_UNLOCKED", 1), ("INF_MODE_UNLOCKED", 1), ("INF_MODE_TRIED", 1));
		Assert.Equal(new[] { "Select System - EASY MODE", "ONE", "TWO", "THREE", "FOUR", "FIVE", "FINAL", "SOL", "HARD" }, Shown("wait 2", "screen"));
		var panels = Object.FindObjectsOfType<LevelSelectTarget>();
		Assert.Equal(9, panels.Length);
		Assert.Same(HexControl.instance.infiniteModeSprite, panels[8].GetComponentInChildren<UnityEngine.UI.Image>().sprite);
		Assert.Contains("4-1", Shown("point FOUR", "tap", "wait 4", "screen"));
		Assert.False(AppState.instance.levelSelect);
		Assert.Contains("Load stage 3", World.Log.ToString());
	}

	// Locked panels are blank and ignore clicks; a panel click just after the menu closes and a
	// menu click within 0.3 s of the last one are dropped.
	[Fact]
	public void LockedPanelsAndEarlyClicksAreIgnored()
	{
		Assert.Equal(new[] { "Select System", "ONE", "TWO", "THREE" }, LevelSelect(("UNLOCKED_STAGE", 2)));
		var panels = Object.FindObjectsOfType<LevelSelectTarget>();
		Assert.Equal(6, panels.Length);
		PointerInput.PointAt(panels[3].gameObject);
		World.Run("tap", "wait 4");
		World.Run("key Escape", "wait 1", "point Menu", "tap", "tap", "wait 0.4", "tap");
		Assert.Equal(2, HexControl.instance.MenuPanel.GetComponent<InGameMenu>().clickedOnTitle);
		World.Run("wait 0.4", "point Continue", "tap", "wait 0.35", "point TWO", "tap", "wait 4");
		Assert.DoesNotContain("Load stage", World.Log.ToString());
		Assert.True(AppState.instance.levelSelect);
		World.Run("tap", "wait 4");
		Assert.Contains("Load stage 1", World.Log.ToString());
	}

	// The first time after infinite mode unlocks, its panel flies to the middle with "Infinite Mode
	// Unlocked!", then to its place; picking it starts infinite mode and marks it tried for good.
	[Fact]
	public void InfinitePanelIsPromotedOnceAndStartsInfiniteMode()
	{
		Start(("UNLOCKED_STAGE", 2), ("INF_MODE_UNLOCKED", 1));
		World.Run("look 0 5", "wait 5");
		var inf = Object.FindObjectsOfType<LevelSelectTarget>().Last();
		Assert.Equal(new Vector3(0, -0.37f, 2.7f), inf.transform.position);
		Assert.Contains("Infinite Mode Unlocked!", Shown("wait 0.5", "screen"));
		Assert.Contains("Select System", Shown("wait 5", "screen"));
		Assert.Equal(new Vector3(-1.7f, 1.22f, 4), inf.transform.position);
		PointerInput.PointAt(inf.gameObject);
		Assert.Contains("SCORE:", Shown("tap", "wait 4", "screen"));
		Assert.True(AppState.instance.infiniteMode);
		World.Restart("HexGame");
		Assert.DoesNotContain("Infinite Mode Unlocked!", Shown("look 0 5", "wait 9", "screen"));
		Assert.Equal(new Vector3(-1.7f, 1.22f, 4), Object.FindObjectsOfType<LevelSelectTarget>().Last().transform.position);
	}

	// The cheat: four taps on the menu title, then Continue, three times in a row, and the next
	// level's end wins the game; another count of taps starts over.
	[Fact]
	public void FourTitleTapsAndThreeContinuesWinTheGame()
	{
		Start();
		World.Run("wait 3");
		foreach (int taps in new[] { 4, 4, 3, 4, 4, 4 })
		{
			Assert.False(HexControl.instance.winGameThisTime);
			World.Run("key Escape", "wait 1", "point Menu");
			for (int i = 0; i < taps; i++) World.Run("tap", "wait 0.35");
			World.Run("point Continue", "tap", "wait 1");
		}
		Assert.True(HexControl.instance.winGameThisTime);
	}

	// The EASY/HARD panel's menu starts a new game in the other mode, kept for the next run.
	[Fact]
	public void HardPanelStartsANewHardGame()
	{
		LevelSelect(("UNLOCKED_STAGE", 3), ("HARD_MODE_UNLOCKED", 1));
		World.Run("point HARD", "tap", "wait 1", "point Start New Hard Game", "tap", "wait 1", "point YES", "tap", "wait 4");
		Assert.Equal(0, Engine.LoadedScene);
		World.Restart("HexGame");
		Assert.Contains("1-1", Shown("wait 3", "screen"));
		Assert.True(AppState.instance.hardModeActive);
		Assert.Equal(0, AppState.instance.unlockedStage);
		Assert.Equal(Color.red, HexControl.instance.thingsToMakeRed[0].GetComponent<UnityEngine.UI.Text>().color);
	}

	// Job 11: the save keeps the unlocked stage, the hard and infinite flags, the attempts, the best
	// score and the A/B experiment (drawn once) across runs; Start New Game erases the progress;
	// every analytics event goes out with the experiment's prefix.
	[Fact]
	public void ProgressPersistsAcrossRunsAndStartNewGameErasesIt()
	{
		int sent = GoogleAnalytics.SentHits.Count;
		Start(("UNLOCKED_STAGE", 2), ("HARD_MODE_UNLOCKED", 1), ("INF_MODE_UNLOCKED", 1), ("INF_MODE_TRIED", 1), ("MAX_LOCAL_SCORE", 120));
		SeedExperiment(true);
		World.Run("look 0 5", "wait 6", "point THREE", "tap", "wait 4", "key Escape", "wait 1", "point Restart System", "tap", "wait 4");
		string log = World.Log.ToString();
		World.Restart("HexGame");
		SeedExperiment(false);
		World.Run("look 0 5", "wait 6");
		AppState app = AppState.instance;
		Assert.Equal(2, app.unlockedStage);
		Assert.True(app.hardModeUnlocked && app.infiniteModeUnlocked && app.infiniteModeTried && app.experimentMoreDifficult);
		Assert.Equal(2, app.GetStageAttempts());
		Assert.Equal(120, app.maxLocalScore);

		World.Run("key Escape", "wait 1", "point Start New Game", "tap", "wait 1", "point YES", "tap", "wait 4");
		Assert.Equal(0, Engine.LoadedScene);
		Assert.False(AppState.instance.levelSelect);
		PlayerPrefs.Reload();
		Assert.Equal(new[] { 0, 0, 1, 1, 120 }, new[] { "UNLOCKED_STAGE", "ATTEMPTS_AT_LATEST_STAGE", "HARD_MODE_UNLOCKED", "EXPERIMENT", "MAX_LOCAL_SCORE" }.Select(k => PlayerPrefs.GetInt(k, -1)));

		var events = Regex.Matches(log + World.Log, @"Analytics event: (.+) = (-?\d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value + " = " + m.Groups[2].Value).ToList();
		Assert.Equal(events, GoogleAnalytics.SentHits.Skip(sent).Select(h => h.action + " = " + h.value));
		Assert.Contains("B_StageStart2 = 2", events);
		Assert.Contains("B_EraseGame = 0", events);
		Assert.All(events, e => Assert.StartsWith("B_", e));
	}
}
