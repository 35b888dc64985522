// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Texture2D: its pixels
// are kept in memory (as colors) and given back; Apply uploads nothing.
using System;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private static Texture2D white;
		private static Texture2D black;

		private Color[] pixels;
		private bool hasMipMaps;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.textureWidth = width;
			this.textureHeight = height;
			this.format = format;
			this.hasMipMaps = mipmap;
			this.pixels = new Color[Math.Max(0, width * height)];
		}

		public TextureFormat format { get; private set; }

		public override int mipmapCount
		{
			get
			{
				if (!this.hasMipMaps)
				{
					return 1;
				}

				int count = 1;
				for (int size = Math.Max(this.textureWidth, this.textureHeight); size > 1; size >>= 1)
				{
					count++;
				}

				return count;
			}
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (IsNull(white))
				{
					white = Filled(Color.white, "UnityWhite");
				}

				return white;
			}
		}

		public static Texture2D blackTexture
		{
			get
			{
				if (IsNull(black))
				{
					black = Filled(Color.black, "UnityBlack");
				}

				return black;
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (this.pixels.Length == 0)
			{
				return Color.clear;
			}

			x = this.Wrap(x, this.textureWidth);
			y = this.Wrap(y, this.textureHeight);
			return this.pixels[y * this.textureWidth + x];
		}

		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * this.textureWidth - 0.5f;
			float y = v * this.textureHeight - 0.5f;
			int x0 = Mathf.FloorToInt(x);
			int y0 = Mathf.FloorToInt(y);
			float fx = x - x0;
			float fy = y - y0;
			Color bottom = Color.LerpUnclamped(this.GetPixel(x0, y0), this.GetPixel(x0 + 1, y0), fx);
			Color top = Color.LerpUnclamped(this.GetPixel(x0, y0 + 1), this.GetPixel(x0 + 1, y0 + 1), fx);
			return Color.LerpUnclamped(bottom, top, fy);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= this.textureWidth || y >= this.textureHeight)
			{
				return;
			}

			this.pixels[y * this.textureWidth + x] = color;
		}

		public Color[] GetPixels()
		{
			return (Color[])this.pixels.Clone();
		}

		public Color[] GetPixels(int miplevel)
		{
			// Only one level of pixels is kept, so any miplevel gives the full-size pixels, while
			// the engine gives that mip level's smaller array.
			return this.GetPixels();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
			{
				for (int column = 0; column < blockWidth; column++)
				{
					result[row * blockWidth + column] = this.GetPixel(x + column, y + row);
				}
			}

			return result;
		}

		public Color32[] GetPixels32()
		{
			Color32[] result = new Color32[this.pixels.Length];
			for (int index = 0; index < result.Length; index++)
			{
				result[index] = this.pixels[index];
			}

			return result;
		}

		public void SetPixels(Color[] colors)
		{
			this.SetPixels(0, 0, this.textureWidth, this.textureHeight, colors);
		}

		public void SetPixels(Color[] colors, int miplevel)
		{
			// A miplevel other than 0 is ignored and nothing is written, while the engine writes
			// that mip level.
			if (miplevel == 0)
			{
				this.SetPixels(colors);
			}
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}

			for (int row = 0; row < blockHeight; row++)
			{
				for (int column = 0; column < blockWidth; column++)
				{
					this.SetPixel(x + column, y + row, colors[row * blockWidth + column]);
				}
			}
		}

		public void SetPixels32(Color32[] colors)
		{
			this.SetPixels32(0, 0, this.textureWidth, this.textureHeight, colors);
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			// As with SetPixels, a miplevel other than 0 writes nothing here, unlike the engine.
			if (miplevel == 0)
			{
				this.SetPixels32(colors);
			}
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Array size must be at least width*height");
			}

			for (int row = 0; row < blockHeight; row++)
			{
				for (int column = 0; column < blockWidth; column++)
				{
					this.SetPixel(x + column, y + row, colors[row * blockWidth + column]);
				}
			}
		}

		/// <summary>Would upload the pixels to the graphics card: there is none here, the pixels stay in memory.</summary>
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		/// <summary>
		/// Nothing is compressed and format stays as it was, while the engine switches the texture
		/// to a compressed format.
		/// </summary>
		public void Compress(bool highQuality)
		{
		}

		/// <summary>Resizes the texture; its pixels are undefined afterwards (cleared here).</summary>
		public bool Resize(int width, int height)
		{
			this.textureWidth = width;
			this.textureHeight = height;
			this.pixels = new Color[Math.Max(0, width * height)];
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.format = format;
			this.hasMipMaps = hasMipMap;
			return this.Resize(width, height);
		}

		/// <summary>Copies pixels from the active render target (RenderTexture.active); the screen holds nothing here.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			this.ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture active = RenderTexture.active;
			for (int row = 0; row < (int)source.height; row++)
			{
				for (int column = 0; column < (int)source.width; column++)
				{
					Color color = IsNull(active) ? Color.black : active.GetPixel((int)source.x + column, (int)source.y + row);
					this.SetPixel(destX + column, destY + row, color);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			return ImageCodec.EncodePng(this.textureWidth, this.textureHeight, this.GetPixels32());
		}

		/// <summary>Loads a PNG image into the texture (resized to it); false if the data is not one.</summary>
		public bool LoadImage(byte[] data)
		{
			int width;
			int height;
			Color32[] decoded = ImageCodec.DecodePng(data, out width, out height);
			if (decoded == null)
			{
				return false;
			}

			// The texture keeps its former format here, while the engine's LoadImage sets the
			// format from the image (ARGB32 for a PNG).
			this.Resize(width, height);
			this.SetPixels32(decoded);
			return true;
		}

		internal override void CopyFrom(Object original)
		{
			this.pixels = (Color[])this.pixels.Clone();
		}

		private int Wrap(int value, int size)
		{
			if (this.wrapMode == TextureWrapMode.Repeat)
			{
				value %= size;
				return value < 0 ? value + size : value;
			}

			return Mathf.Clamp(value, 0, size - 1);
		}

		private static Texture2D Filled(Color color, string name)
		{
			Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			texture.name = name;
			for (int index = 0; index < texture.pixels.Length; index++)
			{
				texture.pixels[index] = color;
			}

			return texture;
		}
	}
}
