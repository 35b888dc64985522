using UnityEngine;

/// <summary>
/// During the text computation we don't know the glyph content. The system only knows on which font and size the glyph is, and its
/// unicode code value. To render a glyph on surface a structure that holds these information is required.
///
/// Actually we need only the char unicode value because the font and the size is useless at the rendering time. Slot and glyph
/// texture coordinates are also unused in the computation process but they are needed by the renderer. That is why they will remains
/// here. If they were removed, during the computation, those informations could be "uncomputed" to avoid allocate a dedicated structure.
/// </summary>
public struct GlyphRenderInfo
{
        /// <summary>
        /// Callers supply the font, size and char. The renderer turns these into pixels itself.
        /// </summary>
        public readonly uint CharUnicode;
        /// <summary>
        /// Normalised atlas rectangle the rasterised glyph is drawn into. RenderGlyphs multiplies
        /// it by the atlas size.
        /// </summary>
        public readonly Rect GlyphTexCoords;
        public readonly Rect SlotTexCoords;
        public readonly AgeFont Font;
        public readonly uint FontSize;   
        
        //*** Constructor
        public GlyphRenderInfo(uint charUnicode, Rect glyphTexCoord, Rect slotTexCoords, AgeFont font, uint fontSize)
        {
                CharUnicode = charUnicode;
                GlyphTexCoords = glyphTexCoord;
                SlotTexCoords = slotTexCoords;
                Font  = font;
                FontSize = fontSize;
        }
}
