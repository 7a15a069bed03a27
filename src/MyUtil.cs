/*
 * Static helpers for timing, random picks without repetition, layer setting, and debug logging
 * that exists only when DEEPDEBUG is defined. SkipWait sets the shared static SkipWaitFlag, and
 * both SkippableWait and skippable Progress objects end early while it is set; their resetSkip
 * option clears it when they start. StartFileLogging opens a timestamped file and hooks HandleLog
 * onto Unity's log event, so later log messages are written there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public class MyUtil : MonoBehaviour
{
	/// <summary>
	/// Measures elapsed time against a duration on the scaled or unscaled clock, counting from
	/// construction or the last Reset.
	/// </summary>
	public class Progress
	{
		float duration;
		float startTime;
		bool unscaled;
		bool skippable;

		bool returnedOne;
		bool requireReturnedOne;

		public Progress(float d, bool unscaled=false, bool skippable=false,
		                bool requireReturnedOne = false, bool resetSkip = false )
		{
			this.unscaled = unscaled;
			duration = d;
			startTime = rightTime;
			this.skippable = skippable;
			if (skippable && resetSkip)
			{
				SkipWaitFlag = false;
			}
			returnedOne = false;
			this.requireReturnedOne = requireReturnedOne;
		}

		public void Reset()
		{
			startTime = rightTime;
		}

		float rightTime
		{
			get{
				return unscaled? Time.unscaledTime : Time.time;
			}
		}

		public float fraction
		{
			get{
				float f = 0;
				if (SkipWaitFlag && skippable)
				{
					f = 1;
				}
				else
				{
					f = (rightTime - startTime)/duration;
				}
				// returnedOne latches once any read reaches 1, so with requireReturnedOne,
				// finished turns true only after fraction itself has been read at or past 1; for
				// example, a duration of 2 with 3 s elapsed gives 1.5.
				returnedOne |= f >= 1;
				return f;
			}
		}
		public bool finished 
		{
			get{
				if (requireReturnedOne)
				{
					return returnedOne;
				}
				// The comparison is strictly greater, so exactly 1 is not yet finished on this
				// path.
				return fraction > 1;
			}
		}
		public float time
		{
			get{
				return rightTime - startTime;
			}
		}
	}

	public static float lastFlushTime;
	public static bool SkipWaitFlag;

	void Start ()
	{
	
	}
	

	void Update ()
	{
	
	}


	/// <summary>
	/// Partial Fisher-Yates: copy keeps the unpicked indices in its first maxValue slots, and each
	/// pick moves the last live index into the picked slot, so no index repeats. With length 3,
	/// picking slot 0 leaves [2,1] live. n must not exceed src.Length.
	/// </summary>
	public static T[] GetRandomChoice<T>(T[] src, int n)
	{
		int maxValue = src.Length; 
		int[] copy = new int[maxValue]; 
		for (var i = 0; i < maxValue; ++i)
		{
			copy[i] = i;
		}
		T[] result = new T[n];
		for (var i = 0; i < n; ++i)
		{
			int choiceIndex = UnityEngine.Random.Range(0, maxValue);
			result[i] = src[copy[choiceIndex]];
			copy[choiceIndex] = copy[maxValue-1];
			maxValue--; // decrease maxValue each draw, so the range of chosen indices decrease by 1
		}
		return result;
	}
	/// <summary>
	/// Uses the same scheme over 0..max-1 and returns the indices themselves.
	/// </summary>
	public static int[] GetRandomChoice(int max, int n)
	{
		int maxValue = max; 
		int[] copy = new int[maxValue]; 
		for (var i = 0; i < maxValue; ++i)
		{
			copy[i] = i;
		}
		int[] result = new int[n];
		for (var i = 0; i < n; ++i)
		{
			int choiceIndex = UnityEngine.Random.Range(0, maxValue);
			result[i] = copy[choiceIndex];
			copy[choiceIndex] = copy[maxValue-1];
			maxValue--; // decrease maxValue each draw, so the range of chosen indices decrease by 1
		}
		return result;
	}

	/// <summary>
	/// Recurses depth-first, so every descendant ends up on the layer.
	/// </summary>
	public static void RecursiveLayerSet(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		foreach (Transform t2 in t)
		{
			RecursiveLayerSet(t2, layer);
		}
	}

	/// <summary>
	/// The Conditional attribute removes calls to this method unless DEEPDEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEEPDEBUG")]
	public static void DeepLog(string s)
	{
		Debug.Log(s);
	}
	[System.Diagnostics.Conditional("DEEPDEBUG")]
	public static void DeepLog(string s, string s2)
	{
		Debug.Log(s+s2);
	}

	static StreamWriter file = null;

	[System.Diagnostics.Conditional("DEEPDEBUG")]
	public static void StartFileLogging()
	{
		string[] files = Directory.GetFiles(Application.persistentDataPath);
		string filename = Application.persistentDataPath
		+ Path.DirectorySeparatorChar + "gamelog_"  + System.DateTime.Now.ToString("yy_MM_dd_HH_mm_ss") 
		 + ".txt";

		Debug.Log(filename);
		
		// The handler is registered before the file is opened.
		Application.logMessageReceived += HandleLog;
		try
		{
			file = File.CreateText(filename);
		}
		catch (System.Exception e)
		{
			Debug.Log(e.Message);
		}
		file.WriteLine("Beginning of file");
		file.Flush();
	}

	public static void HandleLog(string logString, string stackTrace, LogType type)
	{
		{
			file.Write(System.DateTime.Now.ToString("HH:mm:ss") + " > " +logString+ "\n");
		}

		// Flushes at most once per 10 seconds of real time, so up to that much output can sit in
		// the buffer.
		if (Time.realtimeSinceStartup > lastFlushTime + 10)
		{
			file.Flush();
			lastFlushTime = Time.realtimeSinceStartup;
		}
	}

	public static IEnumerator WaitUnscaledTime(float t)
	{
		float startTime = Time.unscaledTime;
		while (Time.unscaledTime < startTime + t)
		{
			yield return null;
		}
	}

	public static IEnumerator WaitTime(bool unscaled, float t)
	{
		if (unscaled)
		{
			float startTime = Time.unscaledTime;
			while (Time.unscaledTime < startTime + t)
			{
				yield return null;
			}
		}
		else
		{
			float startTime = Time.time;
			while (Time.time < startTime + t)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Ends after t scaled seconds, or in the first frame after SkipWait sets the flag.
	/// </summary>
	public static IEnumerator SkippableWait(float t, bool resetSkip=true)
	{
		if (resetSkip)
		{
			SkipWaitFlag = false;
		}
		float startTime = Time.time;
		while (Time.time < startTime + t && !SkipWaitFlag)
		{
			yield return null;
		}
	}

	public static void SkipWait()
	{
		SkipWaitFlag = true;
	}

	public static Material InstantiateMaterial(MeshRenderer mr)
	{
		// Copies the renderer's material and assigns the copy back, so later edits affect only
		// this renderer.
		Material m = (Material)Material.Instantiate(mr.material);
		mr.material = m;
		return m;
	}
}
