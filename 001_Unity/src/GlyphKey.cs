/*
 * Identifies a cached glyph by code point, font and size; GlyphKeyComparer compares all three,
 * using == for the font.
 */
using System.Collections.Generic;

public struct GlyphKey
{
	public readonly uint CharUnicode;

	public readonly AgeFont Font;

	public readonly uint FontSize;

	public GlyphKey(uint charUnicode, AgeFont font, uint fontSize)
	{
		CharUnicode = charUnicode;
		Font = font;
		FontSize = fontSize;
	}
}

public class GlyphKeyComparer : IEqualityComparer<GlyphKey>
{
	public bool Equals(GlyphKey x, GlyphKey y)
	{
		return x.CharUnicode == y.CharUnicode && x.FontSize == y.FontSize && x.Font == y.Font;
	}

	public int GetHashCode(GlyphKey obj)
	{
		// Shifting FontSize by 24 moves its low byte into the top bits before mixing.
		return (int)obj.CharUnicode ^ (int)(obj.FontSize << 24) ^ obj.Font.GetHashCode();
	}
}
