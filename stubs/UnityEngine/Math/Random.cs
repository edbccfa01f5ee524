// Stand-in for UnityEngine.Random: the engine's global random stream (xorshift128) and its range rules.
using System;

namespace UnityEngine
{
	/// <summary>
	/// One global xorshift128 stream. Range(int, int) excludes max; Range(float, float) and value include both ends.
	/// Seeded from the clock on first use; a host can fix the seed with InitState for a reproducible run.
	/// </summary>
	public static class Random
	{
		private static uint s0, s1, s2, s3;
		private static bool seeded;
		private static readonly object sync = new object();

		/// <summary>
		/// Restarts the stream from the given seed.
		/// </summary>
		public static void InitState(int seed)
		{
			lock (sync)
			{
				s0 = (uint)seed;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
				seeded = true;
			}
		}

		private static uint Next()
		{
			lock (sync)
			{
				if (!seeded)
				{
					seeded = true;
					InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
				}
				uint t = s0 ^ (s0 << 11);
				s0 = s1;
				s1 = s2;
				s2 = s3;
				s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
				return s3;
			}
		}

		/// <summary>
		/// A float in [0, 1], both ends included.
		/// </summary>
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / (float)0x7FFFFF; }
		}

		/// <summary>
		/// A float between min and max, both ends included.
		/// </summary>
		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		/// <summary>
		/// An int in [min, max) (or (max, min] when min is greater); min when they are equal.
		/// </summary>
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max)
			{
				uint span = (uint)((long)max - min);
				return (int)(min + Next() % span);
			}
			uint back = (uint)((long)min - max);
			return (int)(min - Next() % back);
		}
	}
}
