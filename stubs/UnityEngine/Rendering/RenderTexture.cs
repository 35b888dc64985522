// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.RenderTexture: a
// texture the engine would render into. Nothing is rendered here; it keeps its settings and the pixels blitted to it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();
		private Color[] pixels;
		private bool created;

		/// <summary>The pixels of the texture last copied in (with its size and wrap mode), which its copy was made of.</summary>
		private Color[] copiedPixels;
		private int copiedWidth;
		private int copiedHeight;
		private TextureWrapMode copiedWrapMode;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.textureWidth = width;
			this.textureHeight = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public RenderTextureReadWrite readWrite { get; private set; }

		public int antiAliasing { get; set; } = 1;

		public bool useMipMap { get; set; }

		public bool autoGenerateMips { get; set; } = true;

		[System.Obsolete("Use RenderTexture.autoGenerateMips instead (UnityUpgradable) -> autoGenerateMips")]
		public bool generateMips
		{
			get { return this.autoGenerateMips; }
			set { this.autoGenerateMips = value; }
		}

		public bool enableRandomWrite { get; set; }

		public bool isPowerOfTwo { get; set; }

		public static RenderTexture GetTemporary(int width, int height)
		{
			return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
		}

		/// <summary>A render texture from the pool of temporary ones (a released one of the same settings if any).</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
		{
			for (int index = 0; index < temporaryPool.Count; index++)
			{
				RenderTexture candidate = temporaryPool[index];
				if (!IsNull(candidate) && candidate.width == width && candidate.height == height && candidate.depth == depthBuffer && candidate.format == format && candidate.antiAliasing == antiAliasing)
				{
					temporaryPool.RemoveAt(index);
					return candidate;
				}
			}

			RenderTexture texture = new RenderTexture(width, height, depthBuffer, format, readWrite);
			texture.antiAliasing = antiAliasing;
			texture.name = "TempBuffer";
			return texture;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (!IsNull(temp) && !temporaryPool.Contains(temp))
			{
				temporaryPool.Add(temp);
			}
		}

		/// <summary>
		/// Only a flag is set and true is always returned: no texture memory is made, while the
		/// engine's Create can fail and then returns false.
		/// </summary>
		public bool Create()
		{
			this.created = true;
			return true;
		}

		public bool IsCreated()
		{
			return this.created;
		}

		public void Release()
		{
			this.created = false;
			this.pixels = null;
		}

		public void DiscardContents()
		{
			this.pixels = null;
		}

		public void MarkRestoreExpected()
		{
		}

		internal Color GetPixel(int x, int y)
		{
			if (this.pixels == null || x < 0 || y < 0 || x >= this.textureWidth || y >= this.textureHeight)
			{
				return Color.black;
			}

			return this.pixels[y * this.textureWidth + x];
		}

		/// <summary>Copies a texture's pixels in (what Graphics.Blit does with no material: a plain copy).</summary>
		internal void CopyPixelsFrom(Texture source)
		{
			this.created = true;
			Texture2D texture = source as Texture2D;
			RenderTexture renderTexture = source as RenderTexture;
			// The same pixels copied again give the same copy, which the texture holds already.
			Color[] sourcePixels = !IsNull(texture) ? texture.GetPixels() : ((!IsNull(renderTexture) && renderTexture.pixels != null) ? (Color[])renderTexture.pixels.Clone() : null);
			if (this.pixels != null && sourcePixels != null && this.copiedPixels != null && this.copiedWidth == source.width && this.copiedHeight == source.height && this.copiedWrapMode == source.wrapMode && System.Linq.Enumerable.SequenceEqual(this.copiedPixels, sourcePixels))
			{
				return;
			}

			this.copiedPixels = sourcePixels;
			this.copiedWidth = source.width;
			this.copiedHeight = source.height;
			this.copiedWrapMode = source.wrapMode;
			this.pixels = new Color[this.textureWidth * this.textureHeight];
			for (int y = 0; y < this.textureHeight; y++)
			{
				for (int x = 0; x < this.textureWidth; x++)
				{
					float u = (x + 0.5f) / this.textureWidth;
					float v = (y + 0.5f) / this.textureHeight;
					if (!IsNull(texture))
					{
						this.pixels[y * this.textureWidth + x] = texture.GetPixelBilinear(u, v);
					}
					else if (!IsNull(renderTexture))
					{
						// A render texture source is read at its nearest pixel whatever its
						// filterMode, while the engine's Blit samples it with its filter mode.
						this.pixels[y * this.textureWidth + x] = renderTexture.GetPixel((int)(u * renderTexture.width), (int)(v * renderTexture.height));
					}
				}
			}
		}

		internal void Fill(Color color)
		{
			this.created = true;
			this.copiedPixels = null;
			this.pixels = new Color[this.textureWidth * this.textureHeight];
			for (int index = 0; index < this.pixels.Length; index++)
			{
				this.pixels[index] = color;
			}
		}

		internal override void CopyFrom(Object original)
		{
			this.pixels = this.pixels == null ? null : (Color[])this.pixels.Clone();
		}
	}
}
