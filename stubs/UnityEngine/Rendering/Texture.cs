// Stand-in for UnityEngine.Texture: size, sampling settings, and an RGBA pixel store shared by the texture kinds.
namespace UnityEngine
{
	/// <summary>
	/// Base of all textures. Pixels are kept as 8-bit RGBA rows, bottom row first, as the engine orders them.
	/// </summary>
	public class Texture : Object
	{
		internal int pixelWidth;
		internal int pixelHeight;
		internal byte[] rgba;

		public int width { get { return pixelWidth; } }
		public int height { get { return pixelHeight; } }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

		protected internal override void OnCloned()
		{
			base.OnCloned();
			if (rgba != null) rgba = (byte[])rgba.Clone();
		}

		/// <summary>The pixel store, made (transparent black) on first use.</summary>
		internal byte[] Pixels
		{
			get
			{
				int size = System.Math.Max(0, pixelWidth) * System.Math.Max(0, pixelHeight) * 4;
				if (rgba == null || rgba.Length != size) rgba = new byte[size];
				return rgba;
			}
		}

		internal void Resize(int w, int h, byte[] pixels)
		{
			pixelWidth = w;
			pixelHeight = h;
			rgba = pixels;
		}

		/// <summary>Copies a block of pixels from one texture to another; parts outside either texture are skipped.</summary>
		internal static void CopyBlock(Texture source, int srcX, int srcY, int w, int h, Texture dest, int dstX, int dstY)
		{
			byte[] s = source.Pixels;
			byte[] d = dest.Pixels;
			for (int row = 0; row < h; row++)
			{
				int sy = srcY + row, dy = dstY + row;
				if (sy < 0 || sy >= source.pixelHeight || dy < 0 || dy >= dest.pixelHeight) continue;
				for (int col = 0; col < w; col++)
				{
					int sx = srcX + col, dx = dstX + col;
					if (sx < 0 || sx >= source.pixelWidth || dx < 0 || dx >= dest.pixelWidth) continue;
					System.Buffer.BlockCopy(s, (sy * source.pixelWidth + sx) * 4, d, (dy * dest.pixelWidth + dx) * 4, 4);
				}
			}
		}

		/// <summary>Scales the whole source onto the whole destination, nearest pixel.</summary>
		internal static void Stretch(Texture source, Texture dest)
		{
			if (source == null || dest == null || source.pixelWidth <= 0 || source.pixelHeight <= 0) return;
			byte[] s = source.Pixels;
			byte[] d = dest.Pixels;
			for (int y = 0; y < dest.pixelHeight; y++)
			{
				int sy = (int)((long)y * source.pixelHeight / dest.pixelHeight);
				for (int x = 0; x < dest.pixelWidth; x++)
				{
					int sx = (int)((long)x * source.pixelWidth / dest.pixelWidth);
					System.Buffer.BlockCopy(s, (sy * source.pixelWidth + sx) * 4, d, (y * dest.pixelWidth + x) * 4, 4);
				}
			}
		}

		internal void Fill(byte r, byte g, byte b, byte a)
		{
			byte[] p = Pixels;
			for (int i = 0; i < p.Length; i += 4)
			{
				p[i] = r; p[i + 1] = g; p[i + 2] = b; p[i + 3] = a;
			}
		}

		internal static byte ToByte(float f)
		{
			if (f <= 0f) return 0;
			if (f >= 1f) return 255;
			return (byte)System.Math.Round(f * 255f);
		}
	}
}
