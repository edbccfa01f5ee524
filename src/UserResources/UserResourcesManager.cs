/*
 * Stores user-created resources as files in a UserResources folder under Unity's persistent data
 * path, and keeps loaded ones in per-type in-memory caches keyed by a string key. SaveResource
 * serializes through a handler found by reflection among the nested types marked with
 * IsResourceHandler. It reuses the key of any stored file whose MD5 matches the new bytes, and
 * otherwise makes a random key. LoadResource checks the cache before reading and decoding the
 * file. Awake must run before any static call, because it sets the folder path every method uses.
 */
namespace UserResources {
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Text;
	using Ascii.Core;
	using Common;
	using UnityEngine;

	public class UserResourcesManager : Singleton<UserResourcesManager> {
		/// <summary>
		/// A key maps to the file name key + this token + "." + extension, e.g. key "k3f9a2bqx1z"
		/// with extension "png" gives "k3f9a2bqx1z_userresource.png". GenerateFilename strips the
		/// token to get a key back from an existing file name.
		/// </summary>
		private static readonly string userResourceToken = "_userresource";
		private static readonly string userResourceFilenamePattern = "{0}" + userResourceToken + ".{1}";

		private static string resourcesPath;

		/// <summary>
		/// Holds one Dictionary&lt;string, T&gt; per resource type T, stored untyped and cast back
		/// by the generic helpers.
		/// </summary>
		private Dictionary<System.Type, System.Collections.IDictionary> cachedResources = new Dictionary<System.Type, System.Collections.IDictionary>(32, ReflectionUtilities.TypeComparer.Comparer);
		private Dictionary<System.Type, ResourceHandler> resourceHandlers = new Dictionary<System.Type, ResourceHandler>(8, ReflectionUtilities.TypeComparer.Comparer);

		private static MD5CryptoServiceProvider hasher;
		private static StringBuilder stringBuilder = new StringBuilder(2048);

		void Awake() {
			resourcesPath = FileSystemUtilities.Path.Combine(Application.persistentDataPath, "UserResources");
		}

		/// <summary>
		/// When identical bytes are already stored, the returned key is that file's key and
		/// existingReplaced is true. The old file and its cache entry are removed before the bytes
		/// are written again.
		/// </summary>
		public static string SaveResource<T>(T resource, out bool existingReplaced) {
			string key = "";
			if (!FileSystemUtilities.Directory.Exists(resourcesPath)) {
				FileSystemUtilities.Directory.CreateDirectory(resourcesPath);
			}

			ResourceHandler resourceHandler = GetResourceHandlerForType<T>();
			byte[] bytes = resourceHandler.SaveResource(resource);
			string filename = GenerateFilename(resourceHandler.FileExtension, bytes, out key);
			existingReplaced = false;
			if (FileSystemUtilities.File.Exists(filename)) {
				existingReplaced = true;
				DeleteResource(key);
			}
			File.WriteAllBytes(filename, bytes);
			SaveToResourceDictionary(key, resource);
			return key;
		}

		/// <summary>
		/// Returns false only when the resource is neither cached nor on disk. A resource read from
		/// disk is cached, so later calls for the same key skip the file.
		/// </summary>
		public static bool LoadResource<T>(string key, out T resource) {
			if (!LoadFromResourceDictionary(key, out resource)) {
				ResourceHandler resourceHandler = GetResourceHandlerForType<T>();
				string filename = KeyToFilename(key, resourceHandler.FileExtension);
				if (!FileSystemUtilities.File.Exists(filename)) {
					return false;
				}
				byte[] bytes = File.ReadAllBytes(filename);
				resource = resourceHandler.LoadResource<T>(bytes);
				SaveToResourceDictionary(key, resource);
			}
			return true;
		}

		public static void DeleteResource(string key) {
			// The "*" extension lets the search pattern match the key's file whatever its
			// extension. Only the first match is deleted, and the key is removed from the first
			// type cache that holds it.
			string filename = KeyToFilename(key, "*");
			string[] matchingFiles = Directory.GetFiles(resourcesPath, Path.GetFileName(filename));
			if (matchingFiles.Length > 0) {
				File.Delete(matchingFiles[0]);
			}

			foreach (var resources in Instance.cachedResources.Values) {
				if (resources.Contains(key)) {
					resources.Remove(key);
					break;
				}
			}
		}

		/// <summary>
		/// Handlers are found once per type by scanning this class's nested types for an
		/// IsResourceHandler whose HandlesType equals T exactly, then cached. When none matches,
		/// null is returned and nothing is cached.
		/// </summary>
		private static ResourceHandler GetResourceHandlerForType<T>() {
			System.Type resourceType = typeof(T);
			ResourceHandler handler;
			UserResourcesManager me = Instance;
			if (!me.resourceHandlers.TryGetValue(resourceType, out handler)) {
				System.Type[] resourceHandlerTypes = Instance.GetType().GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				for (int i = 0; i < resourceHandlerTypes.Length; i++) {
					System.Type resourceHandlerType = resourceHandlerTypes[i];
					var attribute = System.Attribute.GetCustomAttribute(resourceHandlerType, typeof(IsResourceHandler)) as IsResourceHandler;
					if (attribute != null && attribute.HandlesType == resourceType) {
						handler = System.Activator.CreateInstance(resourceHandlerType) as ResourceHandler;
						me.resourceHandlers.Add(resourceType, handler);
						break;
					}
				}
			}
			return handler;
		}

		private static void SaveToResourceDictionary<T>(string key, T resource) {
			System.Type resourceType = typeof(T);
			System.Collections.IDictionary resources;
			UserResourcesManager me = Instance;
			if (!me.cachedResources.TryGetValue(resourceType, out resources)) {
				resources = new Dictionary<string, T>();
				me.cachedResources.Add(resourceType, resources);
			}
			// The cast succeeds because each type's dictionary is created above as
			// Dictionary<string, T> for that same T. An existing entry for the key is kept, not
			// overwritten.
			var typedResources = (resources as Dictionary<string, T>);  // Wasted cost for typed version
			if (!typedResources.ContainsKey(key)) {
				typedResources.Add(key, resource);
			}
		}

		private static bool LoadFromResourceDictionary<T>(string key, out T resource) {
			System.Type resourceType = typeof(T);
			System.Collections.IDictionary resources;
			UserResourcesManager me = Instance;
			if (me.cachedResources.TryGetValue(resourceType, out resources)) {
				if ((resources as Dictionary<string, T>).TryGetValue(key, out resource)) {
					return true;
				}
			}
			resource = default(T);
			return false;
		}

		/// <summary>
		/// A key from an existing file is its name without extension and with the token removed. A
		/// new key is a random file name with its dot removed, e.g. "k3f9a2bq.x1z" becomes
		/// "k3f9a2bqx1z".
		/// </summary>
		private static string GenerateFilename(string extension, byte[] bytes, out string key) {
			string filename = "";
			if (FindIdenticalFilenameForBytes(bytes, out filename)) {
				key = filename.Replace(userResourceToken, "");
				return FileSystemUtilities.Path.Combine(resourcesPath, string.Format("{0}.{1}", filename, extension));
			}
			key = Path.GetRandomFileName().Replace(".", "");
			return FileSystemUtilities.Path.Combine(resourcesPath, string.Format(userResourceFilenamePattern, key, extension));
		}

		private static string KeyToFilename(string key, string extension) {
			return FileSystemUtilities.Path.Combine(resourcesPath, string.Format(userResourceFilenamePattern, key, extension));
		}

		/// <summary>
		/// Every file in the folder is read and hashed on each call, so a save costs one full read
		/// per stored resource. The MD5 provider is created on first use and reused.
		/// </summary>
		private static bool FindIdenticalFilenameForBytes(byte[] bytes, out string filename) {
			if (hasher == null) {
				hasher = new MD5CryptoServiceProvider();
			}
			string[] files = FileSystemUtilities.Directory.GetFiles(resourcesPath, "*.*", SearchOption.TopDirectoryOnly);
			string hash = Hash(hasher.ComputeHash(bytes));
			for (int i = 0; i < files.Length; i++) {
				string file = files[i];
				byte[] fileBytes = FileSystemUtilities.File.ReadAllBytes(file);
				string fileHash = Hash(hasher.ComputeHash(fileBytes));
				if (hash == fileHash) {
					filename = FileSystemUtilities.Path.GetFileNameWithoutExtension(file);
					return true;
				}
			}
			filename = null;
			return false;
		}

		/// <summary>
		/// Writes two hex digits per byte into the shared builder after resetting it, so a 16-byte
		/// MD5 digest becomes a 32-character string.
		/// </summary>
		private static string Hash(byte[] bytes) {
			bool lowercaseHash = true;
			stringBuilder.Length = 0;
			for (int i = 0; i < bytes.Length; i++) {
				stringBuilder.Append(bytes[i].ToString(lowercaseHash ? "X2" : "x2"));
			}
			return stringBuilder.ToString();
		}

		[System.AttributeUsage(System.AttributeTargets.Class)]
		public class IsResourceHandler : System.Attribute {
			public readonly System.Type HandlesType;

			public IsResourceHandler(System.Type handlesType) {
				HandlesType = handlesType;
			}
		}

		private abstract class ResourceHandler {
			public abstract string FileExtension { get; }

			public abstract byte[] SaveResource<T>(T resource);
			public abstract T LoadResource<T>(byte[] bytes);
		}

		[IsResourceHandler(typeof(Texture2D))]
		private class Texture2DResourceHandler : ResourceHandler {
			/// <summary>
			/// The extension follows the encrypt flag, so files saved by development and
			/// non-development builds get different names.
			/// </summary>
			public override string FileExtension { get { return encrypt ? "img" : "png"; } }

			internal int key = 56;
			internal bool encrypt = Game.Build != BuildType.Development;

			public Texture2DResourceHandler() : base() { }

			/// <summary>
			/// When encrypt is set, each byte of the PNG is XORed with key and then SlimReverse is
			/// applied to the array.
			/// </summary>
			public override byte[] SaveResource<T>(T resource) {
				byte[] bytes = (resource as Texture2D).EncodeToPNG();
				if (encrypt) {
					for (int i = 0; i < bytes.Length; i++) {
						bytes[i] = (byte)(bytes[i] ^ key);
					}
					bytes.SlimReverse();
				}

				return bytes;
			}

			/// <summary>
			/// XOR with the same key undoes the save-side XOR, and SlimReverse is applied again.
			/// Both steps change the passed array in place. LoadImage resizes the 4x4 texture to
			/// the image's own size.
			/// </summary>
			public override T LoadResource<T>(byte[] bytes) {
				if (encrypt) {
					for (int i = 0; i < bytes.Length; i++) {
						bytes[i] = (byte)(bytes[i] ^ key);
					}
					bytes.SlimReverse();
				}

				Texture2D texture = new Texture2D(4, 4);
				texture.LoadImage(bytes);

				return Cast<T>.From(texture);
			}
		}
	}
}
