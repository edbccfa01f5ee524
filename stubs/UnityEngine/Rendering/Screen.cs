// Stand-in for UnityEngine.Screen and UnityEngine.Resolution: the window size and display mode as settable state.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A display size.</summary>
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	/// <summary>
	/// The game window. Starts at 1920x1080 full screen; SetResolution changes it at once.
	/// SetAvailableResolutions lets the host or a test choose what the display offers.
	/// </summary>
	public static class Screen
	{
		private static readonly List<Resolution> available = new List<Resolution>();

		static Screen()
		{
			SetAvailableResolutions(new[] { Make(1024, 768), Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) });
		}

		private static Resolution Make(int w, int h)
		{
			var r = new Resolution();
			r.width = w;
			r.height = h;
			return r;
		}

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		public static bool showCursor { get; set; } = true;

		/// <summary>The sizes the display offers, smallest first; a new array each time.</summary>
		public static Resolution[] resolutions { get { return available.ToArray(); } }

		public static Resolution currentResolution { get { return Make(width, height); } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		/// <summary>Host/test hook: replaces the list that <see cref="resolutions"/> returns.</summary>
		public static void SetAvailableResolutions(Resolution[] list)
		{
			available.Clear();
			if (list != null) available.AddRange(list);
		}
	}
}
