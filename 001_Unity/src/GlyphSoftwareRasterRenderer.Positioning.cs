using UnityEngine;

public partial class GlyphSoftwareRasterRenderer
{
        /// <summary>
        /// Bearing, size and advance of a glyph in pixels at the given size, read from the font's
        /// FreeType face. The bearing's y is the height of the glyph's top above the baseline.
        /// </summary>
        public void GlyphPositioning(uint charUnicode, AgeFont font, uint fontSize, out Vector2 bearing, out Vector2 widthHeight, out float advance)
        {
                FreeTypeFont.GlyphPositioningInformation information;
                if (font.FreeTypeFont.GetGlyphPositioningInformation(charUnicode, fontSize, out information))
                {
                        bearing = new Vector2(information.BearingX, information.BearingY);
                        widthHeight = new Vector2(information.Width, information.Height);
                        advance = information.Advance;
                }
                else
                {
                        bearing = Vector2.zero;
                        widthHeight = Vector2.zero;
                        advance = 0f;
                }
        }
}
