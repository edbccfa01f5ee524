// Stand-in for UnityEngine.Graphics and UnityEngine.GL: immediate drawing calls, which draw nothing; Blit and
// GL.Clear write the pixels of render textures so they can be read back.
namespace UnityEngine
{
	/// <summary>Drawing of meshes and textures (a sink), and texture copies.</summary>
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }

		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }

		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex) { }

		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }

		/// <summary>Copies the source's pixels, scaled, into the destination; a null destination is the screen.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest != null) Texture.Stretch(source, dest);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest);
		}
	}

	/// <summary>Low-level drawing state (a sink), and clearing of the active render texture.</summary>
	public static class GL
	{
		private static int depth;

		public static void PushMatrix() { depth++; }

		public static void PopMatrix() { if (depth > 0) depth--; }

		public static void LoadPixelMatrix() { }

		/// <summary>Fills the active render texture with the colour when clearColor is set.</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			RenderTexture target = RenderTexture.active;
			if (clearColor && target != null)
			{
				target.Fill(Texture.ToByte(backgroundColor.r), Texture.ToByte(backgroundColor.g), Texture.ToByte(backgroundColor.b), Texture.ToByte(backgroundColor.a));
			}
		}
	}
}
