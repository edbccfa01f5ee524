// Stand-in for UnityEngine.Texture2D: an RGBA image in memory that loads PNG/JPEG bytes and encodes PNG.
namespace UnityEngine
{
	/// <summary>
	/// A 2D texture. LoadImage takes the size from the PNG or JPEG header; PNG pixels are decoded for real,
	/// JPEG pixels are left a flat grey. EncodeToPNG writes a real PNG of the pixels held.
	/// </summary>
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			pixelWidth = width;
			pixelHeight = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
			: this(width, height)
		{
			this.format = format;
		}

		public TextureFormat format { get; private set; } = TextureFormat.ARGB32;

		/// <summary>Replaces the texture with the image in the bytes; false when they are not a PNG or JPEG.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			byte[] pixels;
			if (ImageCodec.TryDecodePng(data, out w, out h, out pixels))
			{
				Resize(w, h, pixels);
				return true;
			}
			if (ImageCodec.TryReadSize(data, out w, out h))
			{
				Resize(w, h, null);
				Fill(128, 128, 128, 255);
				return true;
			}
			return false;
		}

		public byte[] EncodeToPNG()
		{
			return ImageCodec.EncodePng(pixelWidth, pixelHeight, Pixels);
		}

		public void SetPixels32(Color32[] colors)
		{
			byte[] p = Pixels;
			int n = System.Math.Min(colors == null ? 0 : colors.Length, p.Length / 4);
			for (int i = 0; i < n; i++)
			{
				p[i * 4] = colors[i].r;
				p[i * 4 + 1] = colors[i].g;
				p[i * 4 + 2] = colors[i].b;
				p[i * 4 + 3] = colors[i].a;
			}
		}

		public Color32[] GetPixels32()
		{
			byte[] p = Pixels;
			var result = new Color32[p.Length / 4];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = new Color32(p[i * 4], p[i * 4 + 1], p[i * 4 + 2], p[i * 4 + 3]);
			}
			return result;
		}

		/// <summary>Copies a rectangle of the active render texture into this texture at (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			if (from == null) return;
			CopyBlock(from, (int)source.x, (int)source.y, (int)source.width, (int)source.height, this, destX, destY);
		}

		/// <summary>Uploads the pixels to the graphics card; they are already where they are read from here.</summary>
		public void Apply() { }

		/// <summary>GPU block compression; the pixels are kept as they are.</summary>
		public void Compress(bool highQuality) { }
	}
}
