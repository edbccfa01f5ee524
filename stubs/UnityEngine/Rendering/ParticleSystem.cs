// Stand-in for UnityEngine.ParticleSystem: play state and a particle count; no particles are simulated.
namespace UnityEngine
{
	/// <summary>A particle emitter; Play/Stop/Clear/Emit change its state only.</summary>
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		/// <summary>Particles emitted by hand since the last Clear.</summary>
		public int particleCount { get; private set; }

		public void Play() { isPlaying = true; }

		public void Stop() { isPlaying = false; }

		public void Clear() { particleCount = 0; }

		public void Emit(int count)
		{
			if (count > 0) particleCount += count;
		}
	}
}
