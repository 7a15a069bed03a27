// Stand-in for Unity's Random: static and seedable (seed), drawing from a System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s = Environment.TickCount;
		static System.Random rng = new System.Random(s);

		/// <summary>
		/// Draws come from System.Random, so a seed repeats this stub's sequence, not the numbers
		/// Unity would give.
		/// </summary>
		public static int seed { get { return s; } set { s = value; rng = new System.Random(value); } }

		// 0..1, both ends included
		public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max > min ? min + rng.Next(max - min) : min; }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
