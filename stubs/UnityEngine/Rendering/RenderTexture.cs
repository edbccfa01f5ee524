// Stand-in for UnityEngine.RenderTexture: an off-screen target holding RGBA pixels that Blit and GL.Clear write.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A render target. Nothing is rendered into it, but Blit copies and GL.Clear fills it, so ReadPixels reads
	/// back what was put there.
	/// </summary>
	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> pool = new List<RenderTexture>();

		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			pixelWidth = width;
			pixelHeight = height;
			this.depth = depth;
		}

		public int depth { get; set; }

		public bool IsCreated() { return created; }
		private bool created;

		public bool Create()
		{
			created = true;
			return true;
		}

		public void Release() { created = false; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
		{
			for (int i = 0; i < pool.Count; i++)
			{
				RenderTexture rt = pool[i];
				if (rt != null && rt.pixelWidth == width && rt.pixelHeight == height && rt.depth == depthBuffer)
				{
					pool.RemoveAt(i);
					return rt;
				}
			}
			var created = new RenderTexture(width, height, depthBuffer);
			created.Create();
			return created;
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !pool.Contains(temp)) pool.Add(temp);
		}
	}
}
