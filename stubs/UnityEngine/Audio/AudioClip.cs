// Stand-in for UnityEngine.AudioClip: a sound asset known by its length; no samples are held.
namespace UnityEngine
{
	/// <summary>A sound. Its length in seconds is what the scripts read.</summary>
	public sealed class AudioClip : Object
	{
		private float seconds;

		private AudioClip() { }

		/// <summary>Length in seconds.</summary>
		public float length { get { return seconds; } }

		/// <summary>A clip of lengthSamples samples at frequency Hz (so lengthSamples / frequency seconds long).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			var clip = new AudioClip();
			clip.name = name;
			clip.seconds = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			return clip;
		}
	}
}
