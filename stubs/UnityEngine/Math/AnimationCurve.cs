// Stand-in for Unity's AnimationCurve and Keyframe: keys with tangents, Hermite evaluation, clamped at both ends.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keys stay sorted by time, and Evaluate blends the two keys around t.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set { m_Keys = (Keyframe[])value.Clone(); Array.Sort(m_Keys, (p, q) => p.time.CompareTo(q.time)); }
		}

		public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
		{
			// Unity returns a single key when t0 equals t1; here that case gives an infinite or
			// NaN slope.
			float s = (v1 - v0) / (t1 - t0);
			return new AnimationCurve(new Keyframe(t0, v0, s, s), new Keyframe(t1, v1, s, s));
		}
		public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1)
		{
			return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		}

		public float Evaluate(float t)
		{
			Keyframe[] k = m_Keys;
			if (k.Length == 0) return 0f;
			if (t <= k[0].time) return k[0].value;
			int n = k.Length - 1;
			if (t >= k[n].time) return k[n].value;
			int i = 0;
			while (t >= k[i + 1].time) i++;
			Keyframe a = k[i], b = k[i + 1];
			float d = b.time - a.time, s = (t - a.time) / d, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * d * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * d * b.inTangent;
		}
	}
}
