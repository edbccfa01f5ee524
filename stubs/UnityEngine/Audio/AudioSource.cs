// Stand-in for UnityEngine.AudioSource: playback settings held, and a playing state that runs for the clip's
// length in game time, and the clips played once; no sound is made.
namespace UnityEngine
{
	/// <summary>
	/// Plays clips (here: keeps what it was asked to do). isPlaying stays true after Play until Stop, or until
	/// the clip's remaining length has passed in game time (a looping source plays until stopped).
	/// </summary>
	public class AudioSource : Behaviour
	{
		private bool playing;
		private float startedAt;
		private float startOffset;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float pan { get; set; }
		public bool loop { get; set; }

		/// <summary>Playback position in seconds.</summary>
		public float time
		{
			get
			{
				if (!playing) return startOffset;
				float t = startOffset + (Time.time - startedAt) * System.Math.Abs(pitch);
				if (clip != null && clip.length > 0f && loop) t %= clip.length;
				return t;
			}
			set
			{
				startOffset = value;
				startedAt = Time.time;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (clip == null) return false;
				if (loop) return true;
				return startOffset + (Time.time - startedAt) * System.Math.Abs(pitch) < clip.length;
			}
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time;
		}

		public void Stop()
		{
			playing = false;
			startOffset = 0f;
		}

		/// <summary>The clips played once, in order.</summary>
		public readonly System.Collections.Generic.List<AudioClip> oneShots = new System.Collections.Generic.List<AudioClip>();

		/// <summary>Plays a clip once over whatever is playing; only the clip is kept, in oneShots.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
	}
}
