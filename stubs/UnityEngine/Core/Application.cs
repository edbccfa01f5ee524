// Stand-in for UnityEngine.Application and UnityEngine.RuntimePlatform: platform facts, the data folder and quitting.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>Platforms the code compares against; the stand-in reports LinuxPlayer.</summary>
	public enum RuntimePlatform
	{
		WindowsEditor = 7,
		WindowsPlayer = 2,
		LinuxPlayer = 13,
	}

	/// <summary>
	/// The running player. Always playing, never the editor, on a non-Windows platform (so quitting only sets a
	/// flag the engine loop reads). persistentDataPath can be pointed elsewhere by the host or a test.
	/// </summary>
	public static class Application
	{
		static string dataPath;
		internal static bool quitRequested;

		public static bool isPlaying { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// The folder for saved data (PlayerPrefs, user files, databases). Defaults to a folder under the user's
		/// local application data. Setting it makes PlayerPrefs load again from the new folder.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					if (string.IsNullOrEmpty(root))
						root = Directory.GetCurrentDirectory();
					dataPath = Path.Combine(root, "UnityPlayer", "PersistentData");
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set
			{
				string full = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
				if (full == dataPath)
					return;
				dataPath = full;
				PlayerPrefs.Unload();
			}
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}
	}
}
