// Stand-in for UnityEngine.Shader: shader property names mapped to stable integer ids.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Shader asset: its render queue, and the global property name to id table.
	/// </summary>
	public class Shader : Object
	{
		/// <summary>The render queue of materials that use this shader and set none of their own.</summary>
		public int renderQueue { get { return 2000; } }

		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		private static readonly object idsLock = new object();

		/// <summary>Returns the id for a property name; the same name always gives the same id.</summary>
		public static int PropertyToID(string name)
		{
			lock (idsLock)
			{
				int id;
				if (!ids.TryGetValue(name ?? string.Empty, out id))
				{
					id = ids.Count + 1;
					ids.Add(name ?? string.Empty, id);
				}
				return id;
			}
		}
	}
}
