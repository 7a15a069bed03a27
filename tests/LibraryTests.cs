/*
 * Exercises library helpers outside the game scenes: height-map generation and smoothing, MyUtil
 * timing, random choice, layer and material helpers, file logging, extension methods, the id
 * factory, singletons, name and path helpers, and leaderboard paging through the Windows platform.
 * Most tests begin with World.FreshSave so that PlayerPrefs and scene objects start empty. In the
 * leaderboard test, OCULUS_USER_ID picks the user a write is made as. Each leaderboard request
 * completes through an OnComplete callback after one engine frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MyExtensions;
using Oculus.Platform;
using Oculus.Platform.Models;
using UnityEngine;
using Xunit;

// Job 16: the library calls.
public class LibraryTests
{
	/// <summary>
	/// Nested types give these singletons their own type parameters, so their Instance state is
	/// kept apart from the game's singletons.
	/// </summary>
	public class TestSingleton : SA_Singleton<TestSingleton> { }
	public class TestPlainSingleton : SA_NonMonoSingleton<TestPlainSingleton> { }

	[Fact]
	public void HeightMapBuildsNormalizesAndBlurs()
	{
		// A fixed seed makes the generated map the same on every run.
		UnityEngine.Random.seed = 7;
		// Asking for 100 gives a side of 129, that is 2^7 + 1, so the map is larger than
		// requested.
		int[,] map = HeightMap.DiamondSquare(100, 0.5f);
		Assert.Equal(129, map.GetLength(0));
		Assert.Equal(128, map[0, 0]);
		// The last row and column wrap onto the first; the edges sit as high as the rest; the noise
		// shrinks pass by pass, so neighbours stay close.
		for (int i = 0; i < 129; i++) Assert.True(map[128, i] == map[0, i] && map[i, 128] == map[i, 0]);
		// Row 0 plus column 0 over 129 positions, halved, is the mean of those 258 edge cells,
		// which must sit within 15 of the whole map's mean.
		double edge = Enumerable.Range(0, 129).Average(i => map[0, i] + map[i, 0]) / 2;
		Assert.InRange(edge - map.Cast<int>().Average(), -15, 15);
		// For k from 0 to 128*129 - 1, k / 128 runs over rows 0 to 128 and k % 128 over columns 0
		// to 127. Each cell is compared with its right neighbour.
		Assert.InRange(Enumerable.Range(0, 128 * 129).Average(k => Math.Abs(map[k / 128, k % 128] - map[k / 128, k % 128 + 1])), 0, 20);
		float[,] normal = HeightMap.Normalize(map);
		// Normalize stretches the values to span exactly 0 to 1.
		Assert.Equal(0f, normal.Cast<float>().Min());
		Assert.Equal(1f, normal.Cast<float>().Max());

		int[,] idw = HeightMap.IDW(20, 10, 5);
		Assert.Equal(10, idw.GetLength(0));
		Assert.All(idw.Cast<int>(), v => Assert.InRange(v, 0, 255));

		int[,] blur = { { 9, 9, 9 }, { 9, 0, 9 }, { 9, 9, 9 } };
		// MeanBlur works in place and returns the array it was given.
		Assert.Same(blur, HeightMap.MeanBlur(blur));
		// The mean of eight 9s and the centre 0 is 72 / 9 = 8.
		Assert.Equal(8, blur[1, 1]);
	}

	[Fact]
	public void MyUtilProgressWaitsChoicesLayersAndMaterials()
	{
		World.FreshSave();
		var progress = new MyUtil.Progress(1f);
		Engine.RunSeconds(0.5f);
		// Half of the one-second span gives a fraction near 0.5. Finished turns true only after
		// 1.1 s in total.
		Assert.InRange(progress.fraction, 0.45f, 0.55f);
		Assert.False(progress.finished);
		Engine.RunSeconds(0.6f);
		Assert.True(progress.finished);

		GameObject go = World.Object("Waiter", typeof(MeshRenderer));
		var host = go.AddComponent<MyUtil>();
		bool waited = false;
		// The local iterator marks waited only once the nested one-second wait ends, so 0.9 s is
		// too early and 1.1 s is enough.
		IEnumerator Wait() { yield return host.StartCoroutine(MyUtil.WaitTime(false, 1f)); waited = true; }
		host.StartCoroutine(Wait());
		Engine.RunSeconds(0.9f);
		Assert.False(waited);
		Engine.RunSeconds(0.2f);
		Assert.True(waited);
		IEnumerator skippable = MyUtil.SkippableWait(100f);
		Assert.True(skippable.MoveNext());
		// Once skipped, the next step ends the 100-second wait at once.
		MyUtil.SkipWait();
		Assert.False(skippable.MoveNext());

		int[] picks = MyUtil.GetRandomChoice(10, 10);
		// Ten picks from ten come back as a permutation of 0 to 9, with no repeats.
		Assert.Equal(Enumerable.Range(0, 10), picks.OrderBy(i => i));
		Assert.Equal(3, MyUtil.GetRandomChoice(new[] { "a", "b", "c" }, 3).Distinct().Count());

		GameObject child = World.Object("Child");
		child.transform.SetParent(go.transform);
		// The layer is also set on the child.
		MyUtil.RecursiveLayerSet(go.transform, 5);
		Assert.Equal(5, child.layer);

		var renderer = go.GetComponent<MeshRenderer>();
		var shared = new Material(Shader.Find("Standard"));
		renderer.sharedMaterial = shared;
		// The renderer gets its own copy, and renderer.material then returns that copy rather than
		// making another.
		Material own = MyUtil.InstantiateMaterial(renderer);
		Assert.NotSame(shared, own);
		Assert.Same(own, renderer.material);
	}

	[Fact]
	public void MyUtilLogsToAFileUnderDeepDebug()
	{
		string dir = World.FreshSave();
		MyUtil.StartFileLogging();
		Engine.RunSeconds(11f);
		Debug.Log("written to the game log");
		string log = Directory.GetFiles(dir, "gamelog_*.txt").Single();
		// FileShare.ReadWrite lets the read succeed while the logger still holds the file open.
		using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
		{
			string text = reader.ReadToEnd();
			Assert.StartsWith("Beginning of file", text);
			Assert.Contains("> written to the game log", text);
		}
	}

	[Fact]
	public void ExtensionsEachFindResetAndMerge()
	{
		World.FreshSave();
		var seen = new List<string>();
		new[] { "x", "y" }.Each((s, i) => seen.Add(s + i));
		Assert.Equal(new[] { "x0", "y1" }, seen);

		GameObject parent = World.Object("Parent");
		GameObject hidden = World.Object("Hidden");
		hidden.transform.SetParent(parent.transform);
		hidden.SetActive(false);
		// Finds the child even though it is inactive.
		Assert.Same(hidden, parent.FindObject("Hidden"));
		hidden.transform.localPosition = Vector3.one;
		hidden.transform.Reset();
		Assert.Equal(Vector3.zero, hidden.transform.localPosition);

		IDictionary target = new Hashtable { { "a", 1 } };
		// Merge overwrites an existing key ("a" becomes 2) and adds a new one ("b").
		target.Merge(new Hashtable { { "a", 2 }, { "b", 3 } });
		Assert.Equal(2, target["a"]);
		Assert.Equal(3, target["b"]);
	}

	[Fact]
	public void IdFactoryCountsOnAcrossAFreshLoadOfPlayerPrefs()
	{
		World.FreshSave();
		// A fresh save starts the counter at 1.
		Assert.Equal(1, SA_IdFactory.NextId);
		Assert.Equal(2, SA_IdFactory.NextId);
		Application.Quit();
		// Quitting and reloading PlayerPrefs stands for a restart. The count goes on to 3, so it
		// is kept in PlayerPrefs.
		PlayerPrefs.Reload();
		Assert.Equal(3, SA_IdFactory.NextId);
		string random = SA_IdFactory.RandomString;
		Assert.Matches("^[A-Z0-9]{8}$", random);
	}

	[Fact]
	public void SingletonsAreMadeOnceAndFound()
	{
		World.FreshSave();
		Assert.False(SA_Singleton<TestSingleton>.HasInstance);
		// The first access creates a GameObject named after the type. Later accesses return that
		// same instance.
		TestSingleton made = SA_Singleton<TestSingleton>.Instance;
		Assert.Equal("TestSingleton", made.gameObject.name);
		Assert.Same(made, SA_Singleton<TestSingleton>.Instance);
		Assert.True(SA_Singleton<TestSingleton>.HasInstance);
		Assert.Same(TestPlainSingleton.Instance, TestPlainSingleton.Instance);
	}

	[Fact]
	public void SpritesNamesAndPaths()
	{
		World.FreshSave();
		var texture = new Texture2D(8, 4);
		Assert.Same(texture, texture.ToSprite().texture);

		// The name sits under Application.dataPath/screenshots and holds the size and a timestamp.
		Assert.Matches(@"/screenshots/screen_640x480_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", ScreenShotTaker.ScreenShotName(640, 480));
		Assert.StartsWith(Application.dataPath, ScreenShotTaker.ScreenShotName(640, 480));

		GameObject a = World.Object("a"), b = World.Object("b"), c = World.Object("c");
		b.transform.SetParent(a.transform);
		c.transform.SetParent(b.transform);
		// The path runs from the root with a leading slash on each name.
		Assert.Equal("/a/b/c", DebugDaemonObjectControl.GetGameObjectPath(c));
	}

	[Fact]
	public void LeaderboardsWriteAndPage()
	{
		World.FreshSave();
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);
		// Before the platform is initialised, WriteEntry returns null.
		Assert.Null(Leaderboards.WriteEntry("LIB_TEST", 5));
		Assert.True(new WindowsPlatform().Initialize("app"));
		Assert.True(Core.IsInitialized());
		foreach (var user in new[] { ("u1", 10), ("u2", 30), ("u3", 20) })
		{
			Environment.SetEnvironmentVariable("OCULUS_USER_ID", user.Item1);
			Leaderboards.WriteEntry("LIB_TEST", user.Item2);
		}
		// The user is still u3 from the loop. The pages below still show u3 at 20, so this lower
		// score does not replace the higher one.
		Leaderboards.WriteEntry("LIB_TEST", 5);
		Environment.SetEnvironmentVariable("OCULUS_USER_ID", null);

		LeaderboardEntryList page = null;
		// Two entries from the top. The callback fires during the next frame.
		Leaderboards.GetEntries("LIB_TEST", 2, LeaderboardFilterType.None, LeaderboardStartAt.Top).OnComplete(m => page = m.Data);
		Engine.RunFrames(1);
		Assert.Equal(new[] { "u2", "u3" }, page.Select(e => e.User.OculusID));
		Assert.Equal(new long[] { 30, 20 }, page.Select(e => e.Score));

		LeaderboardEntryList next = null;
		Leaderboards.GetNextEntries(page).OnComplete(m => next = m.Data);
		Engine.RunFrames(1);
		// After ranks 1 and 2 only u1 remains, at rank 3.
		Assert.Equal(3, next.Single().Rank);
		LeaderboardEntryList previous = null;
		Leaderboards.GetPreviousEntries(next).OnComplete(m => previous = m.Data);
		Engine.RunFrames(1);
		Assert.Equal(1, previous.First().Rank);

		LeaderboardEntryList after = null;
		// The limit is 5 and the start is after rank 1, so ranks 2 and 3 come back.
		Leaderboards.GetEntriesAfterRank("LIB_TEST", 5, 1).OnComplete(m => after = m.Data);
		Engine.RunFrames(1);
		Assert.Equal(new[] { 2, 3 }, after.Select(e => e.Rank));
	}

	[Fact]
	public void PlatformInitializeRefusesAnEmptyIdAndTokenIsEmpty()
	{
		// An empty app id throws instead of initialising.
		Assert.Throws<UnityException>(() => new WindowsPlatform().Initialize(""));
		Assert.Equal(string.Empty, StandalonePlatformSettings.OculusPlatformAccessToken);
	}
}
