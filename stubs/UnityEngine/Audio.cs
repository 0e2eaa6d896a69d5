// Stand-in for the Unity engine (not Unity itself): audio clips and sources. No sound is made;
// a playing source's time advances each frame and wraps when it loops.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public float length { get; private set; }
	}

	public class AudioSource : Behaviour
	{
		static List<AudioSource> playing = new List<AudioSource>();

		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		[System.NonSerialized] public float time;

		public bool isPlaying
		{
			get { return playing.Contains(this); }
		}

		public void Play()
		{
			if (!playing.Contains(this))
			{
				playing.Add(this);
			}
		}

		public void Stop()
		{
			playing.Remove(this);
			time = 0f;
		}

		public void Pause()
		{
			playing.Remove(this);
		}

		public void PlayOneShot(AudioClip oneShot)
		{
		}

		internal static void Advance(float deltaTime)
		{
			foreach (AudioSource source in playing.ToArray())
			{
				if (source == null || source.clip == null)
				{
					playing.Remove(source);
					continue;
				}
				source.time += deltaTime;
				if (source.time >= source.clip.length)
				{
					if (source.loop && source.clip.length > 0f)
					{
						source.time %= source.clip.length;
					}
					else
					{
						source.Stop();
					}
				}
			}
		}
	}
}
