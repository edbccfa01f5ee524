// Stand-in for UnityEngine.PlayerPrefs: typed key/value preferences kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Preferences by key, each an int, float or string. Loaded lazily from "PlayerPrefs.txt" in
	/// Application.persistentDataPath, written back by Save (and when the application quits).
	/// </summary>
	public static class PlayerPrefs
	{
		/// <summary>
		/// Unity keeps preferences in a per-platform store, such as the registry on Windows or a
		/// plist on macOS. This stub instead writes them to this text file, one line per key: a
		/// type letter, the URI-escaped key and the URI-escaped value, separated by tabs.
		/// </summary>
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, object> values;
		static readonly object gate = new object();

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = Load();
				return values;
			}
		}

		internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

		static Dictionary<string, object> Load()
		{
			Dictionary<string, object> loaded = new Dictionary<string, object>();
			string path = FilePath;
			if (!File.Exists(path))
				return loaded;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Uri.UnescapeDataString(parts[1]);
				string text = Uri.UnescapeDataString(parts[2]);
				switch (parts[0])
				{
					case "i":
						int i;
						if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
							loaded[key] = i;
						break;
					case "f":
						float f;
						if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
							loaded[key] = f;
						break;
					case "s":
						loaded[key] = text;
						break;
				}
			}
			return loaded;
		}

		public static void Save()
		{
			lock (gate)
			{
				if (values == null)
					return;
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, object> kv in values)
				{
					string type, text;
					if (kv.Value is int i) { type = "i"; text = i.ToString(CultureInfo.InvariantCulture); }
					else if (kv.Value is float f) { type = "f"; text = f.ToString("R", CultureInfo.InvariantCulture); }
					else { type = "s"; text = (string)kv.Value; }
					sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(text)).Append('\n');
				}
				File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (gate) Values[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (gate)
			{
				object v;
				return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (gate) Values[key] = value ?? "";
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (gate)
			{
				object v;
				return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static bool HasKey(string key)
		{
			lock (gate) return Values.ContainsKey(key);
		}

		/// <summary>Forgets the loaded values (unsaved changes included); the next access loads the file again.</summary>
		internal static void Unload()
		{
			lock (gate) values = null;
		}
	}
}
