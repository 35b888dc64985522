// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Texture, the base of
// textures: it keeps its size and sampling settings (nothing is uploaded to a graphics card here).
namespace UnityEngine
{
	public class Texture : Object
	{
		protected int textureWidth;
		protected int textureHeight;

		public virtual int width
		{
			get { return this.textureWidth; }
			set { this.textureWidth = value; }
		}

		public virtual int height
		{
			get { return this.textureHeight; }
			set { this.textureHeight = value; }
		}

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

		public int anisoLevel { get; set; } = 1;

		public float mipMapBias { get; set; }

		public virtual int mipmapCount
		{
			get { return 1; }
		}

		public Vector2 texelSize
		{
			get { return new Vector2(this.textureWidth == 0 ? 0f : 1f / this.textureWidth, this.textureHeight == 0 ? 0f : 1f / this.textureHeight); }
		}
	}
}
