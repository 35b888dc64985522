using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// A font renderer.
/// Glyphs are rendered with a software-raster-based glyph rendering filling an atlas texture.
/// </summary>
public class FontAtlasRenderer : MonoBehaviour
{
	// The 'software' raster atlas.
	private GlyphAtlas	softwareRasterAtlas = null;

	[SerializeField]
	private GlyphSoftwareRasterRenderer	softwareRasterRenderer = new GlyphSoftwareRasterRenderer();

	[SerializeField]
	private uint defaultAtlasWidth = 2048;
	[SerializeField]
	private uint defaultAtlasHeight = 1024;
	
	/// <summary>
	/// From a char, a font and a font size (expressed in pixel), get an UV rectangle in an atlas (internat renderer)
	/// Requested char glyph is either created on the fly or just returned (cache)
	/// </summary>
	/// <param name="charUnicode"></param>
	/// <param name="font"></param>
	/// <param name="fontSize"></param>
	/// <returns></returns>
	public Rect GetOrCreateInAtlas(uint charUnicode, AgeFont font, uint fontSize)
	{
		// Callers must pass a non-zero size; the atlas cannot hold glyphs of size 0.
		Diagnostics.Assert(fontSize != 0);//Glyph atlas based on the static FreeTypeFont's GlyphInfoMap size cannot work with a font size of 0

		// SoftwareRenderer.
		Rect pos = softwareRasterAtlas.GetOrCreateGlyph(charUnicode, font, fontSize);

		return pos;
	}

	/// <summary>
	/// The atlas texture, or null if the atlas is not loaded.
	/// </summary>
	/// <returns>The texture.</returns>
	public Texture Texture()
	{
		if (softwareRasterAtlas != null)
		{
			return softwareRasterAtlas.Texture;
		}
		return null;
	}

	/// <summary>
	/// Offset in pixel and width and height of a character and an advance (must be used after GetOrCreateInAtlas or the data won't be there)
	/// </summary>
	/// <param name="bearing"></param>
	/// <param name="widthHeight"></param>
	/// <param name="advance"></param>
	public void GetGlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, out Vector2 bearing, out Vector2 widthHeight, out float advance)
	{
		Diagnostics.Assert(fontSize != 0);//Glyph atlas based on the static FreeTypeFont's GlyphInfoMap size cannot work with a font size of 0
		
		// Metrics are cached per character, font and size as one key, so each size is measured
		// once.
		GlyphKey key = new GlyphKey(charUnicode, font, fontSize);

		GlyphPositioning glyp;
		bool hasValue = glyphPositioningCache.TryGetValue(key, out glyp);

		// With the cache disabled every call asks the renderer again and nothing is stored, so
		// turning it on at runtime starts from an empty cache.
		if (hasValue && !disableGlyphPositioningCache)
		{
			bearing		= glyp.Bearing;
			widthHeight	= glyp.WidthHeigh;
			advance		= glyp.Advance;
		}
		else
		{
			softwareRasterRenderer.GlyphPositioning(charUnicode, font, fontSize, out bearing, out widthHeight, out advance);
			
			if (!disableGlyphPositioningCache)
			{
				// Add, not an indexer set, so a duplicate key would throw; this is reached only on
				// a miss.
				glyphPositioningCache.Add(key, new GlyphPositioning(bearing, widthHeight, advance));
			}
		}
	}

	[SerializeField]
	private bool disableGlyphPositioningCache = false;

	private struct GlyphPositioning
	{
		public readonly Vector2 Bearing;
		public readonly Vector2 WidthHeigh;
		public readonly float Advance;

		public GlyphPositioning(Vector2 bearing, Vector2 widthHeigh, float advance)
		{
			Bearing = bearing;
			WidthHeigh = widthHeigh;
			Advance = advance;
		}
	}

	private Dictionary<GlyphKey, GlyphPositioning> glyphPositioningCache = new Dictionary<GlyphKey, GlyphPositioning>(64, new GlyphKeyComparer());

	/// <summary>
	/// Actually triggers atlas rendering
	/// </summary>
	public void PrepareGlyphs()
	{
		// Glyphs requested through GetOrCreateInAtlas appear in the texture only after this runs.
		softwareRasterAtlas.RenderRequestedGlyphs(AlwaysRedraw);
	}

	/// <summary>
	/// Repacking (and atlas growth status also)
	/// </summary>
	/// <param name="force"></param>
	public void RepackGlyphs(bool force)
	{
		softwareRasterAtlas.RepackGlyphs(force);
	}
	
	protected void OnEnable()
	{
		Load();
	}
	protected void OnDisable()
	{
		Unload();
	}
	/// <summary>
	/// Init Atlases if inexistent
	/// </summary>
	protected void Load()
	{
		// The atlas is built once and kept across disable and enable; only the renderer is
		// initialised each time.
		if (softwareRasterAtlas == null)
		{
			softwareRasterAtlas = new GlyphAtlas("Font:softwareRasterAtlas", defaultAtlasWidth, defaultAtlasHeight, RenderTextureFormat.ARGBFloat, softwareRasterRenderer);
		}

		softwareRasterRenderer.Init();
	}

	/// <summary>
	/// Intentionally empty, so the atlas and its texture stay alive while the component is
	/// disabled.
	/// </summary>
	protected void Unload()
	{
	}
	
	public bool AlwaysRedraw = false;

	#region debug
	/// <summary>
	/// Draws the atlas on screen for debugging.
	/// </summary>
	public bool ShowAtlas;

	enum ShowTextureEnum
	{
		Nothing,
		SoftwareRaster,
		DistanceField
	}
	private int debugShowAtlasTextureCurrentStatus;
	public Material ShowAtlasMaterial;

	private void OnGUI()
	{
		if (ShowAtlas && ShowAtlasMaterial != null && Event.current.type == EventType.Repaint)
		{
			// Only the software raster view draws; the other values draw nothing.
			var textureType = (ShowTextureEnum)this.debugShowAtlasTextureCurrentStatus;   

			switch (textureType)
			{
				case ShowTextureEnum.SoftwareRaster:
					if (softwareRasterAtlas != null)
					{
						ShowAtlasMaterial.EnableKeyword("RASTER_MODE");
						Graphics.DrawTexture(new Rect(50, 50, softwareRasterAtlas.Width, softwareRasterAtlas.Height), softwareRasterAtlas.Texture, ShowAtlasMaterial);
						ShowAtlasMaterial.DisableKeyword("RASTER_MODE");
					}
					break;
				default:
					break;
			}
		}
	}
	#endregion
}
