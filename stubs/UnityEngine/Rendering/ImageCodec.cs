// Part of the engine stand-in (stubs/UnityEngine): the PNG coding behind Texture2D.EncodeToPNG and LoadImage (not a
// type of the engine's API): 8-bit RGBA written; 8-bit grey, grey+alpha, RGB and RGBA read (not interlaced).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class ImageCodec
	{
		private static readonly byte[] Signature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static uint[] crcTable;

		/// <summary>Rows are stored bottom first in the texture and top first in the file.</summary>
		internal static byte[] EncodePng(int width, int height, Color32[] pixels)
		{
			byte[] raw = new byte[height * (width * 4 + 1)];
			int offset = 0;
			for (int row = height - 1; row >= 0; row--)
			{
				raw[offset++] = 0;
				for (int column = 0; column < width; column++)
				{
					Color32 pixel = pixels[row * width + column];
					raw[offset++] = pixel.r;
					raw[offset++] = pixel.g;
					raw[offset++] = pixel.b;
					raw[offset++] = pixel.a;
				}
			}

			using (MemoryStream output = new MemoryStream())
			{
				output.Write(Signature, 0, Signature.Length);
				byte[] header = new byte[13];
				WriteInt(header, 0, width);
				WriteInt(header, 4, height);
				header[8] = 8;
				header[9] = 6;
				WriteChunk(output, "IHDR", header);
				using (MemoryStream compressed = new MemoryStream())
				{
					using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
					{
						zlib.Write(raw, 0, raw.Length);
					}

					WriteChunk(output, "IDAT", compressed.ToArray());
				}

				WriteChunk(output, "IEND", new byte[0]);
				return output.ToArray();
			}
		}

		internal static Color32[] DecodePng(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			// Only PNG data gets past this point, so JPEG bytes give null here, while Unity's
			// LoadImage also reads JPG.
			if (data == null || data.Length < 8)
			{
				return null;
			}

			for (int index = 0; index < Signature.Length; index++)
			{
				if (data[index] != Signature[index])
				{
					return null;
				}
			}

			int bitDepth = 0;
			int colorType = 0;
			int interlace = 0;
			MemoryStream idat = new MemoryStream();
			int position = 8;
			while (position + 8 <= data.Length)
			{
				int length = ReadInt(data, position);
				string type = Encoding.ASCII.GetString(data, position + 4, 4);
				int start = position + 8;
				if (type == "IHDR")
				{
					width = ReadInt(data, start);
					height = ReadInt(data, start + 4);
					bitDepth = data[start + 8];
					colorType = data[start + 9];
					interlace = data[start + 12];
				}
				else if (type == "IDAT")
				{
					idat.Write(data, start, length);
				}
				else if (type == "IEND")
				{
					break;
				}

				position = start + length + 4;
			}

			int channels = colorType == 0 ? 1 : colorType == 4 ? 2 : colorType == 2 ? 3 : colorType == 6 ? 4 : 0;
			if (bitDepth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0)
			{
				return null;
			}

			byte[] raw;
			idat.Position = 0;
			using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
			using (MemoryStream inflated = new MemoryStream())
			{
				zlib.CopyTo(inflated);
				raw = inflated.ToArray();
			}

			int stride = width * channels;
			byte[] previous = new byte[stride];
			byte[] current = new byte[stride];
			Color32[] pixels = new Color32[width * height];
			int offset = 0;
			for (int row = 0; row < height; row++)
			{
				int filter = raw[offset++];
				Array.Copy(raw, offset, current, 0, stride);
				offset += stride;
				Unfilter(filter, current, previous, channels);
				int target = (height - 1 - row) * width;
				for (int column = 0; column < width; column++)
				{
					int at = column * channels;
					switch (channels)
					{
					case 1:
						pixels[target + column] = new Color32(current[at], current[at], current[at], 255);
						break;
					case 2:
						pixels[target + column] = new Color32(current[at], current[at], current[at], current[at + 1]);
						break;
					case 3:
						pixels[target + column] = new Color32(current[at], current[at + 1], current[at + 2], 255);
						break;
					default:
						pixels[target + column] = new Color32(current[at], current[at + 1], current[at + 2], current[at + 3]);
						break;
					}
				}

				byte[] swap = previous;
				previous = current;
				current = swap;
			}

			return pixels;
		}

		private static void Unfilter(int filter, byte[] line, byte[] previous, int bytesPerPixel)
		{
			for (int index = 0; index < line.Length; index++)
			{
				int left = index >= bytesPerPixel ? line[index - bytesPerPixel] : 0;
				int up = previous[index];
				int upLeft = index >= bytesPerPixel ? previous[index - bytesPerPixel] : 0;
				int value;
				switch (filter)
				{
				case 1: value = left; break;
				case 2: value = up; break;
				case 3: value = (left + up) / 2; break;
				case 4: value = Paeth(left, up, upLeft); break;
				default: value = 0; break;
				}

				line[index] = (byte)(line[index] + value);
			}
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a);
			int pb = Math.Abs(p - b);
			int pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
			{
				return a;
			}

			return pb <= pc ? b : c;
		}

		private static void WriteChunk(Stream output, string type, byte[] content)
		{
			byte[] length = new byte[4];
			WriteInt(length, 0, content.Length);
			output.Write(length, 0, 4);
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			output.Write(typeBytes, 0, 4);
			output.Write(content, 0, content.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), content) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			WriteInt(crcBytes, 0, (int)crc);
			output.Write(crcBytes, 0, 4);
		}

		private static uint Crc(uint crc, byte[] bytes)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}

					table[n] = c;
				}

				crcTable = table;
			}

			foreach (byte value in bytes)
			{
				crc = crcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
			}

			return crc;
		}

		private static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static int ReadInt(byte[] buffer, int offset)
		{
			return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
		}
	}
}
