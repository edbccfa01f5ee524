// Stand-in for the engine's image import/export used by Texture2D: a small PNG decoder/encoder and JPEG size reader.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// PNG and JPEG handling for Texture2D. Pixels are 8-bit RGBA, bottom row first.
	/// </summary>
	internal static class ImageCodec
	{
		private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] crcTable;

		private static bool IsPng(byte[] d)
		{
			if (d == null || d.Length < 33) return false;
			for (int i = 0; i < 8; i++) if (d[i] != PngSignature[i]) return false;
			return true;
		}

		private static int ReadInt32BE(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

		/// <summary>Width and height from a PNG IHDR or a JPEG start-of-frame header.</summary>
		internal static bool TryReadSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (IsPng(d))
			{
				width = ReadInt32BE(d, 16);
				height = ReadInt32BE(d, 20);
				return width > 0 && height > 0;
			}
			// Unity's Texture2D.LoadImage decodes JPEG pixels as well, but this codec only walks
			// the JPEG markers to the first start-of-frame segment and reads the height and width
			// from it, and nothing here decodes JPEG image data.
			if (d != null && d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int o = 2;
				while (o + 4 <= d.Length)
				{
					if (d[o] != 0xFF) { o++; continue; }
					byte marker = d[o + 1];
					if (marker == 0xFF) { o++; continue; }
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { o += 2; continue; }
					if (marker == 0xD9 || marker == 0xDA) break;
					int length = (d[o + 2] << 8) | d[o + 3];
					bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (sof && o + 9 <= d.Length)
					{
						height = (d[o + 5] << 8) | d[o + 6];
						width = (d[o + 7] << 8) | d[o + 8];
						return width > 0 && height > 0;
					}
					o += 2 + length;
				}
			}
			return false;
		}

		/// <summary>Decodes a non-interlaced PNG of any colour type and bit depth; an interlaced one gives its size and grey pixels.</summary>
		internal static bool TryDecodePng(byte[] d, out int width, out int height, out byte[] rgba)
		{
			width = height = 0;
			rgba = null;
			if (!IsPng(d)) return false;
			try
			{
				int bitDepth = 8, colourType = 6, interlace = 0;
				byte[] palette = null, trns = null;
				var idat = new MemoryStream();
				int o = 8;
				while (o + 8 <= d.Length)
				{
					int len = ReadInt32BE(d, o);
					string type = System.Text.Encoding.ASCII.GetString(d, o + 4, 4);
					int data = o + 8;
					if (len < 0 || data + len > d.Length) break;
					if (type == "IHDR")
					{
						width = ReadInt32BE(d, data);
						height = ReadInt32BE(d, data + 4);
						bitDepth = d[data + 8];
						colourType = d[data + 9];
						interlace = d[data + 12];
					}
					else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, data, palette, 0, len); }
					else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, data, trns, 0, len); }
					else if (type == "IDAT") idat.Write(d, data, len);
					else if (type == "IEND") break;
					o = data + len + 4;
				}
				if (width <= 0 || height <= 0) return false;
				rgba = new byte[width * height * 4];
				// Unity decodes interlaced PNGs in full, but here such an image still returns true
				// with every pixel set to opaque mid-grey (128, 128, 128, 255), and its IDAT data
				// is never read.
				if (interlace != 0)
				{
					for (int i = 0; i < rgba.Length; i++) rgba[i] = (byte)((i & 3) == 3 ? 255 : 128);
					return true;
				}

				int channels = colourType == 0 ? 1 : colourType == 2 ? 3 : colourType == 3 ? 1 : colourType == 4 ? 2 : 4;
				int bitsPerPixel = channels * bitDepth;
				int bpp = Math.Max(1, bitsPerPixel / 8);
				int stride = (width * bitsPerPixel + 7) / 8;
				byte[] raw;
				idat.Position = 0;
				using (var z = new ZLibStream(idat, CompressionMode.Decompress))
				using (var outStream = new MemoryStream())
				{
					z.CopyTo(outStream);
					raw = outStream.ToArray();
				}
				if (raw.Length < (stride + 1) * height) return false;

				var prev = new byte[stride];
				var cur = new byte[stride];
				int maxSample = (1 << bitDepth) - 1;
				for (int y = 0; y < height; y++)
				{
					int rowStart = y * (stride + 1);
					byte filter = raw[rowStart];
					Array.Copy(raw, rowStart + 1, cur, 0, stride);
					for (int i = 0; i < stride; i++)
					{
						int a = i >= bpp ? cur[i - bpp] : 0;
						int b = prev[i];
						int c = i >= bpp ? prev[i - bpp] : 0;
						int add;
						switch (filter)
						{
							case 1: add = a; break;
							case 2: add = b; break;
							case 3: add = (a + b) >> 1; break;
							case 4:
								int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
								add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
								break;
							default: add = 0; break;
						}
						cur[i] = (byte)(cur[i] + add);
					}

					// PNG rows run top to bottom; the texture keeps the bottom row first.
					int outRow = (height - 1 - y) * width * 4;
					for (int x = 0; x < width; x++)
					{
						int r, g, bl, al = 255;
						int s0 = Sample(cur, x, 0, channels, bitDepth);
						if (colourType == 3)
						{
							int idx = s0 * 3;
							r = palette != null && idx + 2 < palette.Length ? palette[idx] : 0;
							g = palette != null && idx + 2 < palette.Length ? palette[idx + 1] : 0;
							bl = palette != null && idx + 2 < palette.Length ? palette[idx + 2] : 0;
							if (trns != null && s0 < trns.Length) al = trns[s0];
						}
						else
						{
							r = Scale(s0, maxSample);
							if (colourType == 0 || colourType == 4)
							{
								g = bl = r;
								if (colourType == 4) al = Scale(Sample(cur, x, 1, channels, bitDepth), maxSample);
								else if (trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == s0) al = 0;
							}
							else
							{
								int s1 = Sample(cur, x, 1, channels, bitDepth), s2 = Sample(cur, x, 2, channels, bitDepth);
								g = Scale(s1, maxSample);
								bl = Scale(s2, maxSample);
								if (colourType == 6) al = Scale(Sample(cur, x, 3, channels, bitDepth), maxSample);
								else if (trns != null && trns.Length >= 6 && ((trns[0] << 8) | trns[1]) == s0
									&& ((trns[2] << 8) | trns[3]) == s1 && ((trns[4] << 8) | trns[5]) == s2) al = 0;
							}
						}
						int q = outRow + x * 4;
						rgba[q] = (byte)r; rgba[q + 1] = (byte)g; rgba[q + 2] = (byte)bl; rgba[q + 3] = (byte)al;
					}
					var t = prev; prev = cur; cur = t;
				}
				return true;
			}
			catch (Exception)
			{
				rgba = null;
				return false;
			}
		}

		private static int Sample(byte[] row, int x, int channel, int channels, int bitDepth)
		{
			if (bitDepth == 8) return row[x * channels + channel];
			if (bitDepth == 16) { int i = (x * channels + channel) * 2; return (row[i] << 8) | row[i + 1]; }
			int bit = (x * channels + channel) * bitDepth;
			return (row[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
		}

		private static int Scale(int sample, int max) { return max == 255 ? sample : (sample * 255 + max / 2) / max; }

		/// <summary>An 8-bit RGBA PNG of the pixels.</summary>
		internal static byte[] EncodePng(int width, int height, byte[] rgba)
		{
			width = Math.Max(0, width);
			height = Math.Max(0, height);
			var raw = new byte[(width * 4 + 1) * height];
			for (int y = 0; y < height; y++)
			{
				// Top row of the image first.
				Array.Copy(rgba, (height - 1 - y) * width * 4, raw, y * (width * 4 + 1) + 1, width * 4);
			}
			byte[] compressed;
			using (var ms = new MemoryStream())
			{
				using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			using (var png = new MemoryStream())
			{
				png.Write(PngSignature, 0, 8);
				var ihdr = new byte[13];
				WriteInt32BE(ihdr, 0, width);
				WriteInt32BE(ihdr, 4, height);
				ihdr[8] = 8;
				ihdr[9] = 6;
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void WriteInt32BE(byte[] d, int o, int v)
		{
			d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			WriteInt32BE(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			WriteInt32BE(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		private static uint Crc(byte[] d, int offset, int count, uint crc)
		{
			if (crcTable == null)
			{
				var table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ d[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
