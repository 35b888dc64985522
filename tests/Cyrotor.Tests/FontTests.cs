/*
 * Loads a system font file and checks what FreeTypeFont reports: metrics, glyph outlines, coverage
 * rasters, pixel scaling and kerning. Load reads the whole file into memory and fails the test if
 * the font does not load. Each test ends with ReleaseFont, then Release.
 */
using System.IO;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// The GUI's fonts as FreeTypeFont reads them through the project's FreeType binding (Debian's
	/// libfreetype6), on a font that Debian ships (fonts-dejavu-core).
	/// </summary>
	public class FontTests
	{
		/// <summary>
		/// The file is read with File.ReadAllBytes, so a missing file throws before any assertion
		/// runs.
		/// </summary>
		private const string FontPath = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

		private static FreeTypeFont Load()
		{
			FreeTypeFont font = new FreeTypeFont();
			Assert.True(font.LoadFontFromMemory(File.ReadAllBytes(FontTests.FontPath), "DejaVuSans"));
			return font;
		}

		[Fact]
		public void LoadsFontMetricsAndGlyphOutline()
		{
			FreeTypeFont font = FontTests.Load();

			Assert.Equal(2048u, font.EMSize);
			// Unscaled metrics: the descender lies below the baseline, and the corpus size, cap
			// height and ascender rise in that order.
			Assert.True(font.Descender < 0 && 0 < font.CorpusSize && font.CorpusSize < font.CapHeight && font.CapHeight < font.Ascender);
			Assert.True(font.IsGlyphDefined('A'));
			// The assertion requires 0x4E00 to be a code point with no glyph in this font.
			Assert.False(font.IsGlyphDefined(0x4E00));

			FreeTypeFont.GlyphShape shape;
			Assert.True(font.ExtractGlyphShape('o', out shape));
			Assert.NotEmpty(shape.Curves);
			// A round letter's outline must hold quadratic curves.
			Assert.Contains(shape.Curves, curve => curve.Type == FreeTypeFont.GlyphCurveType.Quadratic);
			foreach (FreeTypeFont.GlyphCurve curve in shape.Curves)
			{
				Assert.InRange(curve.Points[0].y, font.Descender, font.Ascender);
			}

			font.ReleaseFont();
			font.Release();
		}

		[Fact]
		public void RastersGlyphCoverageAndSkipsEmptyGlyphs()
		{
			FreeTypeFont font = FontTests.Load();

			byte[] buffer;
			uint width;
			uint height;
			Assert.True(font.RasterGlyph('A', 32u, out buffer, out width, out height));
			// The coverage buffer holds one byte per pixel, width times height in all.
			Assert.Equal((int)(width * height), buffer.Length);
			Assert.InRange(height, 20u, 32u);
			Assert.Contains(buffer, coverage => coverage == 255);
			Assert.Contains(buffer, coverage => coverage == 0);

			// A glyph with no outline, such as the space, rasters to nothing: false, a null buffer
			// and zero width.
			Assert.False(font.RasterGlyph(' ', 32u, out buffer, out width, out height));
			Assert.Null(buffer);
			Assert.Equal(0u, width);

			font.ReleaseFont();
			font.Release();
		}

		[Fact]
		public void PixelSizesScaleFontUnits()
		{
			FreeTypeFont font = FontTests.Load();

			FreeTypeFont.GlyphPositioningInformation unscaled;
			FreeTypeFont.GlyphPositioningInformation pixels;
			// Size 0 returns font units and 32 returns pixels, and the converted advance must land
			// within one pixel of the scaled one.
			Assert.True(font.GetGlyphPositioningInformation('A', 0u, out unscaled));
			Assert.True(font.GetGlyphPositioningInformation('A', 32u, out pixels));
			Assert.InRange(pixels.Advance, font.ConvertToPixel(unscaled.Advance, 32u) - 1f, font.ConvertToPixel(unscaled.Advance, 32u) + 1f);

			// "AV" is a kerned pair: closer than the advances say, in font units and in pixels alike.
			float kerningUnits = font.ExtractKerning('A', 'V', 0u);
			float kerningPixels = font.ExtractKerning('A', 'V', 32u);
			Assert.True(kerningUnits < 0f);
			// The scaled kerning must match the converted font-unit kerning to within half a
			// pixel.
			Assert.InRange(kerningPixels, font.ConvertToPixel(kerningUnits, 32u) - 0.5f, font.ConvertToPixel(kerningUnits, 32u) + 0.5f);

			font.ReleaseFont();
			font.Release();
		}
	}
}
