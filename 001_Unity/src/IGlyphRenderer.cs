using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Measures glyphs and draws them into a glyph atlas.
/// </summary>
public interface IGlyphRenderer
{
	/// <summary>
	/// Pixels of padding the atlas keeps around each glyph slot.
	/// </summary>
	uint SlotBorderThickness { get; }

	Vector2 GlyphSlotSizeInPixels(uint charUnicode, AgeFont font, uint fontSize);

	void GlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, out Vector2 bearing, out Vector2 widthHeight, out float advance);

	void RenderGlyphs(List<GlyphRenderInfo> glyphs, RenderTexture texture);
}
