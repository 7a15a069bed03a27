// Stand-in for Unity's audio (AudioClip, AudioSource, AudioMixerGroup): silent; playback position follows game time.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.samples = lengthSamples;
			c.frequency = frequency;
			return c;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		[NonSerialized] bool m_Playing, m_Paused;
		[NonSerialized] float m_Start, m_PausedAt, m_OneShotEnd = float.NegativeInfinity;

		float Elapsed { get { return Time.time - m_Start; } }
		bool ClipPlaying { get { return m_Playing && clip != null && (loop || Elapsed < clip.length); } }

		public bool isPlaying { get { return ClipPlaying || Time.time < m_OneShotEnd; } }

		public float time
		{
			get
			{
				if (m_Paused)
					return m_PausedAt;
				if (!ClipPlaying)
					return 0f;
				return loop ? Elapsed % clip.length : Elapsed;
			}
		}

		public int timeSamples { get { return clip == null ? 0 : (int)(time * clip.frequency); } }

		public void Play()
		{
			m_Start = Time.time - (m_Paused ? m_PausedAt : 0f);
			m_Paused = false;
			m_Playing = true;
		}

		public void Pause()
		{
			if (ClipPlaying)
			{
				m_PausedAt = time;
				m_Paused = true;
			}
			m_Playing = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			// This only stretches isPlaying to the clip's end. volumeScale is ignored and no sound
			// plays, unlike Unity.
			m_OneShotEnd = Math.Max(m_OneShotEnd, Time.time + clip.length);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
