using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A font at one pixel size: its face is read by FreeType from the font file, its glyphs are
/// drawn on demand into the atlas of the FontAtlasRenderer, and its metrics are given in pixels.
/// </summary>
public class AgeFont : MonoBehaviour
{
	/// <summary>
	/// The font file (TrueType or OpenType), absolute or relative to the data folder.
	/// </summary>
	public string FontPath = string.Empty;

	/// <summary>
	/// The size of the font in pixels (its em square).
	/// </summary>
	public uint FontSize = 16u;

	/// <summary>
	/// The renderer whose atlas holds this font's glyphs.
	/// </summary>
	public FontAtlasRenderer AtlasRenderer;

	/// <summary>
	/// The material text is drawn with; it samples the atlas texture.
	/// </summary>
	public Material Material;

	private FreeTypeFont freeTypeFont;
	private byte[] fontData;
	private float lineHeight;
	private float ascender;
	private float descender;
	private string failedPath;
	private Dictionary<KerningPairKey, float> kerningPairs = new Dictionary<KerningPairKey, float>(new KerningPairKeyComparer());

	/// <summary>
	/// The FreeType face of the font, loaded from FontPath the first time it is asked for.
	/// </summary>
	public FreeTypeFont FreeTypeFont
	{
		get
		{
			if (this.freeTypeFont == null)
			{
				this.Load();
			}

			return this.freeTypeFont;
		}
	}

	/// <summary>
	/// Distance between two baselines in pixels.
	/// </summary>
	public float LineHeight
	{
		get
		{
			this.EnsureLoaded();
			return this.lineHeight;
		}
	}

	/// <summary>
	/// Height of the tallest glyphs above the baseline, in pixels.
	/// </summary>
	public float Ascender
	{
		get
		{
			this.EnsureLoaded();
			return this.ascender;
		}
	}

	/// <summary>
	/// Depth of the lowest glyphs below the baseline, in pixels, as a positive value.
	/// </summary>
	public float Descender
	{
		get
		{
			this.EnsureLoaded();
			return this.descender;
		}
	}

	/// <summary>
	/// Gives the quad of one character: its size, its offset from the pen position on the
	/// baseline (y grows downward, so the top of a glyph is at -bearing), its rectangle in the
	/// atlas (0..1) and the pen advance, kerned with the next character ('\0' for none). Returns
	/// false for a character the font does not have; it takes no space.
	/// </summary>
	public bool GetCharInfo(char character, char nextCharacter, out Vector2 dimension, out Vector2 offset, out Rect textureCoordinates, out float advance)
	{
		FreeTypeFont face = this.FreeTypeFont;
		if (face == null || !face.IsGlyphDefined(character))
		{
			dimension = Vector2.zero;
			offset = Vector2.zero;
			textureCoordinates = new Rect(0f, 0f, 0f, 0f);
			advance = 0f;
			return false;
		}

		Vector2 bearing;
		Rect pixelRectangle = new Rect(0f, 0f, 0f, 0f);
		if (this.AtlasRenderer != null)
		{
			pixelRectangle = this.AtlasRenderer.GetOrCreateInAtlas(character, this, this.FontSize);
			this.AtlasRenderer.GetGlyphPositioning(character, this, this.FontSize, out bearing, out dimension, out advance);
		}
		else
		{
			FreeTypeFont.GlyphPositioningInformation information;
			face.GetGlyphPositioningInformation(character, this.FontSize, out information);
			bearing = new Vector2(information.BearingX, information.BearingY);
			dimension = new Vector2(information.Width, information.Height);
			advance = information.Advance;
		}

		offset = new Vector2(bearing.x, -bearing.y);
		textureCoordinates = new Rect(0f, 0f, 0f, 0f);
		Texture atlas = (this.AtlasRenderer != null) ? this.AtlasRenderer.Texture() : null;
		if (atlas != null && atlas.width > 0 && atlas.height > 0)
		{
			textureCoordinates = new Rect(pixelRectangle.x / atlas.width, pixelRectangle.y / atlas.height, pixelRectangle.width / atlas.width, pixelRectangle.height / atlas.height);
		}

		if (nextCharacter != '\0')
		{
			advance += this.GetKerning(character, nextCharacter);
		}

		return true;
	}

	/// <summary>
	/// Width in pixels of one line of text: the sum of its characters' kerned advances. With
	/// parseFormatting, colour tags and escapes are cleaned out first.
	/// </summary>
	public float ComputeTextWidth(string text, bool forceCaps, bool parseFormatting = false)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0f;
		}

		if (parseFormatting)
		{
			StringBuilder cleanLine = new StringBuilder(text.Length);
			AgeUtils.CleanLine(text, ref cleanLine);
			text = cleanLine.ToString();
		}

		if (forceCaps)
		{
			text = text.ToUpperInvariant();
		}

		float width = 0f;
		for (int index = 0; index < text.Length; index++)
		{
			width += this.ComputeAdvance(text[index], (index + 1 < text.Length) ? text[index + 1] : '\0');
		}

		return width;
	}

	public float ComputeTextWidth(StringBuilder text, bool forceCaps, bool parseFormatting = false)
	{
		return this.ComputeTextWidth((text != null) ? text.ToString() : null, forceCaps, parseFormatting);
	}

	/// <summary>
	/// Index of the character of a line under the pixel position x (from the line's start): a
	/// position past the middle of a character gives the index after it.
	/// </summary>
	public int GetCharIndexInLineAtPosition(string line, float x, bool forceCaps)
	{
		if (string.IsNullOrEmpty(line))
		{
			return 0;
		}

		if (forceCaps)
		{
			line = line.ToUpperInvariant();
		}

		float pen = 0f;
		for (int index = 0; index < line.Length; index++)
		{
			float advance = this.ComputeAdvance(line[index], (index + 1 < line.Length) ? line[index + 1] : '\0');
			if (x < pen + advance * 0.5f)
			{
				return index;
			}

			pen += advance;
		}

		return line.Length;
	}

	/// <summary>
	/// Loads the font file into a new FreeType face and computes the pixel metrics. A file that
	/// can't be read leaves the font without a face, and is not tried again.
	/// </summary>
	private void Load()
	{
		string path = this.FontPath;
		if (path == this.failedPath)
		{
			// Tried already: the font is tried again once given another file.
			return;
		}

		this.failedPath = path;
		if (string.IsNullOrEmpty(path))
		{
			Diagnostics.LogWarning("Font '{0}' has no font file.", this.name);
			return;
		}

		if (!Path.IsPathRooted(path))
		{
			path = Path.Combine(UnityEngine.Application.dataPath, path);
		}

		if (!File.Exists(path))
		{
			Diagnostics.LogError("Font file '{0}' not found.", path);
			return;
		}

		// The bytes are kept for the face's whole life: FreeType reads from them.
		this.fontData = File.ReadAllBytes(path);
		FreeTypeFont face = new FreeTypeFont();
		if (!face.LoadFontFromMemory(this.fontData, this.name))
		{
			return;
		}

		this.freeTypeFont = face;
		this.failedPath = null;
		this.lineHeight = Mathf.Ceil(face.ConvertToPixel(face.LineHeight, this.FontSize));
		this.ascender = Mathf.Ceil(face.ConvertToPixel(face.Ascender, this.FontSize));
		this.descender = Mathf.Ceil(Mathf.Abs(face.ConvertToPixel(face.Descender, this.FontSize)));
		if (this.Material != null && this.AtlasRenderer != null && this.AtlasRenderer.Texture() != null)
		{
			this.Material.mainTexture = this.AtlasRenderer.Texture();
		}
	}

	private void EnsureLoaded()
	{
		if (this.freeTypeFont == null)
		{
			this.Load();
		}
	}

	private float ComputeAdvance(char character, char nextCharacter)
	{
		Vector2 dimension;
		Vector2 offset;
		Rect textureCoordinates;
		float advance;
		if (this.FreeTypeFont == null || !this.freeTypeFont.IsGlyphDefined(character))
		{
			return 0f;
		}

		if (this.AtlasRenderer != null)
		{
			this.AtlasRenderer.GetGlyphPositioning(character, this, this.FontSize, out offset, out dimension, out advance);
		}
		else
		{
			FreeTypeFont.GlyphPositioningInformation information;
			this.freeTypeFont.GetGlyphPositioningInformation(character, this.FontSize, out information);
			advance = information.Advance;
		}

		if (nextCharacter != '\0')
		{
			advance += this.GetKerning(character, nextCharacter);
		}

		return advance;
	}

	private float GetKerning(char left, char right)
	{
		KerningPairKey key = new KerningPairKey(left, right, this, this.FontSize);
		float kerning;
		if (!this.kerningPairs.TryGetValue(key, out kerning))
		{
			kerning = this.freeTypeFont.ExtractKerning(left, right, this.FontSize);
			this.kerningPairs.Add(key, kerning);
		}

		return kerning;
	}

	private void OnDestroy()
	{
		if (this.freeTypeFont != null)
		{
			this.freeTypeFont.ReleaseFont();
			this.freeTypeFont.Release();
			this.freeTypeFont = null;
		}
	}
}
