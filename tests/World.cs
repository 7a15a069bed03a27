using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A clean world for each test: a fresh save folder, the engine reset, the host's commands.
public static class World
{
	public static StringWriter Log = new StringWriter();

	public static string FreshSave(params (string key, int value)[] prefs)
	{
		string dir = Path.Combine(Path.GetTempPath(), "hexgame-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), prefs.Select(p => p.key + "\t" + p.value));
		Log = new StringWriter();
		Debug.output = Log;
		Engine.Reset();
		return dir;
	}

	// Starts the player loop on a scene, as the host does on scene 0.
	public static void Start(string scene, params (string key, int value)[] prefs)
	{
		FreshSave(prefs);
		Engine.Start(scene);
	}

	// Starts the player loop again on the same save folder, as the game's next run would.
	public static void Restart(string scene)
	{
		Log = new StringWriter();
		Debug.output = Log;
		Engine.Reset();
		Engine.Start(scene);
	}

	// Runs host command lines and returns what they printed.
	public static string Run(params string[] lines)
	{
		var output = new StringWriter();
		foreach (string line in lines) Commands.Run(line, output);
		return output.ToString();
	}

	// An empty GameObject in a clean world, for the parts that a scene places on objects.
	public static GameObject Object(string name = "Test", params Type[] components)
	{
		return new GameObject(name, components);
	}
}
