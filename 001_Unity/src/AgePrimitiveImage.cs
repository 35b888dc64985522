/*
 * Draws the texture into the element's rectangle as one quad, or as one quad per tile in Tile
 * mode. CENTERED moves the quad's corners and PRESERVE_RATIO changes its texture coordinates. y is
 * flipped against the render area's height before RenderQuad. When CheckMaterialSwitch returns no
 * mesh, RenderTexturedRectangleGL draws the image instead, and a mesh with no dirty flags gets no
 * new quads.
 */
using UnityEngine;

/// <summary>
/// An image: its texture drawn over the transform's rectangle, tinted, as StretchMode says
/// (stretched, centred at its own size, cropped to keep its ratio, or repeated).
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveImage : AgePrimitive
{
	public AgeImageStretchMode StretchMode = AgeImageStretchMode.STRETCH;

	/// <summary>
	/// The image is drawn upside down.
	/// </summary>
	public bool FlipVertical;

	[SerializeField]
	private Texture2D image;

	public Texture2D Image
	{
		get
		{
			return this.image;
		}

		set
		{
			// A different texture marks the existing mesh's structure dirty; setting the same
			// texture again changes nothing.
			if (this.image != value)
			{
				this.image = value;
				if (this.AgeMesh != null)
				{
					this.AgeMesh.MarkDirtyStructure();
				}
			}
		}
	}

	public override void Render(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (this.image == null)
		{
			return;
		}

		AgeMeshBuilder meshBuilder = renderInfo.MeshBuilder;
		Material material = (this.Material != null) ? meshBuilder.RegisterDynamicTexture(this.image, this.Material) : meshBuilder.RegisterDynamicTexture(this.image);
		this.AgeMesh = meshBuilder.CheckMaterialSwitch(material, this);
		Rect uv = Rect.MinMaxRect(0f, 0f, 1f, 1f);
		if (this.AgeMesh == null)
		{
			meshBuilder.RenderTexturedRectangleGL(renderInfo, this.TintColor, this.StretchMode, alpha, z, uv, this.image.width, this.image.height, this.FlipVertical);
			return;
		}

		if (this.AgeMesh.DirtyFlags == 0)
		{
			return;
		}

		Rect position = renderInfo.RenderPosition;
		Color color = this.TintColor;
		color.a *= alpha;
		// Tiling needs a positive image size, or the loops would never advance; an image of zero
		// size falls through to the single quad.
		if (this.StretchMode == AgeImageStretchMode.Tile && this.image.width > 0 && this.image.height > 0)
		{
			// One quad a tile; the last row and column are cut, with their uvs.
			for (float top = position.yMin; top < position.yMax; top += this.image.height)
			{
				float tileHeight = Mathf.Min(this.image.height, position.yMax - top);
				for (float left = position.xMin; left < position.xMax; left += this.image.width)
				{
					float tileWidth = Mathf.Min(this.image.width, position.xMax - left);
					// A cut tile keeps the top part of the texture: a 64 pixel image in a 100
					// pixel row gives a last tile 36 pixels wide, with u up to 0.5625.
					Rect tileUv = new Rect(0f, 1f - tileHeight / this.image.height, tileWidth / this.image.width, tileHeight / this.image.height);
					this.RenderQuad(renderInfo, left, renderInfo.RenderArea.height + 1f - (top + tileHeight), left + tileWidth, renderInfo.RenderArea.height + 1f - top, -z, color, tileUv, this.FlipVertical);
				}
			}

			return;
		}

		float xMin = position.xMin;
		float xMax = position.xMax;
		float yMin = position.yMin;
		float yMax = position.yMax;
		if (this.StretchMode == AgeImageStretchMode.CENTERED)
		{
			// Only an image smaller than the rectangle is inset, by half the difference truncated
			// to whole pixels: 100 against 64 gives 18 on each side. A larger image stays
			// stretched on that axis.
			if (this.image.width < position.width)
			{
				xMin += (int)((position.width - this.image.width) * 0.5f);
				xMax -= (int)((position.width - this.image.width) * 0.5f);
			}

			if (this.image.height < position.height)
			{
				yMin += (int)((position.height - this.image.height) * 0.5f);
				yMax -= (int)((position.height - this.image.height) * 0.5f);
			}
		}
		else if (this.StretchMode == AgeImageStretchMode.PRESERVE_RATIO)
		{
			float renderRatio = (position.height != 0f) ? (position.width / position.height) : 1f;
			float textureRatio = (this.image.height != 0) ? ((float)this.image.width / this.image.height) : 1f;
			// A rectangle wider than the texture's ratio crops the texture's top and bottom,
			// otherwise its sides: a 200 by 100 rectangle with a square image gives v from 0.25 to
			// 0.75.
			if (renderRatio > textureRatio)
			{
				float cut = 0.5f * uv.height * (1f - textureRatio / renderRatio);
				uv.yMin += cut;
				uv.yMax -= cut;
			}
			else
			{
				float cut = 0.5f * uv.width * (1f - renderRatio / textureRatio);
				uv.xMin += cut;
				uv.xMax -= cut;
			}
		}

		this.RenderQuad(renderInfo, xMin, renderInfo.RenderArea.height + 1f - yMax, xMax, renderInfo.RenderArea.height + 1f - yMin, -z, color, uv, this.FlipVertical);
	}
}
