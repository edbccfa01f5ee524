// Stand-in for UnityEngine.MovieTexture: a video texture whose Play/Stop only change its playing state.
namespace UnityEngine
{
	/// <summary>A movie played onto a texture; no video is decoded.</summary>
	public class MovieTexture : Texture
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }

		public void Stop() { isPlaying = false; }
	}
}
