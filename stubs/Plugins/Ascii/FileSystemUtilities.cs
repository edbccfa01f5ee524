// Stand-in for Ascii.Core.FileSystemUtilities: path, folder and file helpers, done with System.IO.
namespace Ascii.Core
{
	/// <summary>
	/// File-system helpers grouped as Path, Directory and File, each doing the System.IO operation of the same name.
	/// </summary>
	public static class FileSystemUtilities
	{
		public static class Path
		{
			public static string Combine(string path1, string path2)
			{
				return System.IO.Path.Combine(path1, path2);
			}

			public static string GetFileNameWithoutExtension(string path)
			{
				return System.IO.Path.GetFileNameWithoutExtension(path);
			}
		}

		public static class Directory
		{
			public static bool Exists(string path)
			{
				return System.IO.Directory.Exists(path);
			}

			public static void CreateDirectory(string path)
			{
				System.IO.Directory.CreateDirectory(path);
			}

			public static string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption)
			{
				return System.IO.Directory.GetFiles(path, searchPattern, searchOption);
			}
		}

		public static class File
		{
			public static bool Exists(string path)
			{
				return System.IO.File.Exists(path);
			}

			public static byte[] ReadAllBytes(string path)
			{
				return System.IO.File.ReadAllBytes(path);
			}
		}
	}
}
