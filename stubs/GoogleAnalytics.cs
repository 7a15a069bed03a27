// Stand-in for the Google Analytics client plugin (GoogleAnalytics): the analytics service; each
// event hit is logged ("GA event: ...") and kept in the stand-in-only list SentHits.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalytics
{
	public class Hit
	{
		public string category, action, label;
		public long value;
	}

	public static readonly List<Hit> SentHits = new List<Hit>();
	public static readonly GoogleAnalytics Client = new GoogleAnalytics();

	public static void StartTracking()
	{
		Debug.Log("GA tracking started");
	}

	public void SendEventHit(string category, string action, string label, long value)
	{
		SentHits.Add(new Hit { category = category, action = action, label = label, value = value });
		Debug.Log(string.Format("GA event: {0} / {1} / {2} = {3}", category, action, label, value));
	}
}
