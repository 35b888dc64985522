/*
 * Wraps the native FreeType library to load one font face from memory and answer glyph queries
 * against it: outline curves, positioning metrics, kerning and rasterized bitmaps. The constructor
 * creates the library handle, LoadFontFromMemory swaps in a face and caches its vertical metrics,
 * and every query then reads the current face, so the face must be loaded first and queries must
 * stop after ReleaseFont. Outline extraction runs through four callbacks that share
 * currentGlyphShape and currentOutlinePoint, so only one decomposition can be in progress at a
 * time. Any call with a nonzero size changes the pixel size stored on the face.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Interop;
using UnityEngine;

public class FreeTypeFont
{
    public const uint Dpi = 96u;

    public enum GlyphCurveType
    {
        Linear,
        Quadratic,
        Cubic
    }

    /// <summary>
    /// One outline segment. Points always has four entries; a linear curve uses indices 0-1, a
    /// quadratic 0-2 and a cubic 0-3, and the unused entries stay Vector2.zero.
    /// </summary>
    public class GlyphCurve
    {
        public readonly GlyphCurveType Type;
        public readonly Vector2[] Points = new Vector2[4];

        public GlyphCurve(Vector2 beginPoint, Vector2 endPoint)
        {
            this.Type = FreeTypeFont.GlyphCurveType.Linear;
            this.Points[0] = beginPoint;
            this.Points[1] = endPoint;
        }

        public GlyphCurve(Vector2 beginPoint, Vector2 controlPoint, Vector2 endPoint)
        {
            this.Type = FreeTypeFont.GlyphCurveType.Quadratic;
            this.Points[0] = beginPoint;
            this.Points[1] = controlPoint;
            this.Points[2] = endPoint;
        }

        public GlyphCurve(Vector2 beginPoint, Vector2 control0Point, Vector2 control1Point, Vector2 endPoint)
        {
            this.Type = FreeTypeFont.GlyphCurveType.Cubic;
            this.Points[0] = beginPoint;
            this.Points[1] = control0Point;
            this.Points[2] = control1Point;
            this.Points[3] = endPoint;
        }

        /// <summary>
        /// Flips the direction of travel without changing the shape by swapping the endpoints, and
        /// for a cubic also the two control points, so that control0 stays next to the begin point.
        /// </summary>
        public void Reverse()
        {
            switch (this.Type)
            {
                case FreeTypeFont.GlyphCurveType.Linear:
                    FreeTypeFont.GlyphCurve.SwapVector2(ref this.Points[0], ref this.Points[1]);
                    break;
                case FreeTypeFont.GlyphCurveType.Quadratic:
                    FreeTypeFont.GlyphCurve.SwapVector2(ref this.Points[0], ref this.Points[2]);
                    break;
                case FreeTypeFont.GlyphCurveType.Cubic:
                    FreeTypeFont.GlyphCurve.SwapVector2(ref this.Points[0], ref this.Points[3]);
                    FreeTypeFont.GlyphCurve.SwapVector2(ref this.Points[1], ref this.Points[2]);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private static void SwapVector2(ref Vector2 a, ref Vector2 b)
        {
            Vector2 temp = b;
            b = a;
            a = temp;
        }
    }

    public class GlyphShape
    {
        public List<FreeTypeFont.GlyphCurve> Curves = new List<FreeTypeFont.GlyphCurve>();
    }

    /// <summary>
    /// Values are in font units when queried with size 0, and divided by 64 otherwise.
    /// </summary>
    public struct GlyphPositioningInformation
    {
        public float Width;
        public float Height;
        public float BearingX;
        public float BearingY;
        public float Advance;
    }

    /// <summary>
    /// Set only by the constructor; it stays IntPtr.Zero if initialization fails, which makes
    /// LoadFontFromMemory return false.
    /// </summary>
    private readonly IntPtr library = IntPtr.Zero;
    private IntPtr currentFace = IntPtr.Zero;
    /// <summary>
    /// Zero means no face is loaded, and every metric getter asserts on it.
    /// </summary>
    private uint emSize;
    private int ascender;
    private int descender;
    /// <summary>
    /// This field and the two after it are heights of sample glyphs measured in font units when the
    /// font loads, truncated to int.
    /// </summary>
    private int corpusSize;
    private int capHeight;
    private int accentedCapHeight;
    private int lineHeight;
    /// <summary>
    /// Scratch state that the outline callbacks write during one FT_Outline_Decompose: the shape
    /// being built and the pen position where the next segment starts.
    /// </summary>
    private FreeTypeFont.GlyphShape currentGlyphShape;
    private Vector2 currentOutlinePoint = Vector2.zero;

    private string fontNameForDebug = string.Empty;

    /// <summary>
    /// Font units per em read from the face record; ConvertToPixel divides by it.
    /// </summary>
    public uint EMSize
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.emSize;
        }
    }

    public int Ascender
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.ascender;
        }
    }

    public int Descender
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.descender;
        }
    }

    public int CorpusSize
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.corpusSize;
        }
    }

    public int CapHeight
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.capHeight;
        }
    }

    public int AccentedCapHeight
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.accentedCapHeight;
        }
    }

    public int LineHeight
    {
        get
        {
            Diagnostics.Assert(this.currentFace != IntPtr.Zero);
            Diagnostics.Assert(this.emSize != 0u);
            return this.lineHeight;
        }
    }

    /// <summary>
    /// A failure here is only logged, and the object stays usable but every load attempt fails.
    /// </summary>
    public FreeTypeFont()
    {
        int error = FreeType.FT_Init_FreeType(out this.library);
        if (error != 0)
        {
            Diagnostics.LogError("Failed to initialize the freetype library (error: {0}).", new object[]
            {
                error
            });
        }
    }

    /// <summary>
    /// Frees the library handle if one was created; the handle field is not reset afterwards.
    /// </summary>
    public void Release()
    {
        if (this.library != IntPtr.Zero)
        {
            FreeType.FT_Done_FreeType(this.library);
        }
    }

    public bool LoadFontFromMemory(byte[] stream, string fontNameForDebug)
    {
        if (this.library == IntPtr.Zero)
        {
            Diagnostics.LogError("Freetype library not available.");
            return false;
        }
        Diagnostics.Assert(stream != null);
        IntPtr face = IntPtr.Zero;
        // On failure the method returns before ReleaseFont, so the earlier face and its metrics
        // remain valid.
        int error = FreeType.FT_New_Memory_Face(this.library, stream, stream.Length, 0, out face);
        if (error != 0)
        {
            Diagnostics.LogError("Failed to load font '{0}' (error: {1}).", new object[]
            {
                fontNameForDebug,
                error
            });
            return false;
        }
        // The previous face is only released after the new one has been created, so if creation
        // fails, the old face stays loaded.
        this.ReleaseFont();
        this.currentFace = face;
        // The face record is a marshaled copy, read once here to cache the face-wide metrics.
        FreeType.FT_FaceRec ft_FaceRec = this.FaceRec(this.currentFace);
        this.emSize = ft_FaceRec.units_per_EM;
        this.ascender = ft_FaceRec.ascender;
        this.descender = ft_FaceRec.descender;
        this.lineHeight = ft_FaceRec.height;
        FreeTypeFont.GlyphPositioningInformation glyphPositioningInformation;
        // Size 0 takes the unscaled path, so these heights share font units with ascender,
        // descender and lineHeight; a glyph 1100 units tall gives 1100.
        this.GetGlyphPositioningInformation('x', 0u, out glyphPositioningInformation);
        this.corpusSize = (int)glyphPositioningInformation.Height;
        this.GetGlyphPositioningInformation('M', 0u, out glyphPositioningInformation);
        this.capHeight = (int)glyphPositioningInformation.Height;
        this.GetGlyphPositioningInformation('\u0143', 0u, out glyphPositioningInformation);
        this.accentedCapHeight = (int)glyphPositioningInformation.Height;
        this.fontNameForDebug = fontNameForDebug;
        return true;
    }

    /// <summary>
    /// currentFace is reset after FT_Done_Face and emSize is zeroed, which makes the metric getters
    /// assert.
    /// </summary>
    public void ReleaseFont()
    {
        if (this.currentFace != IntPtr.Zero)
        {
            FreeType.FT_Done_Face(this.currentFace);
            this.currentFace = IntPtr.Zero;
        }
        this.emSize = 0u;
    }

    /// <summary>
    /// Scales font units by fontSize / EMSize; 500 units at size 16 with an EM of 1000 gives 8.
    /// </summary>
    public float ConvertToPixel(float fontUnit, uint fontSize)
    {
        float scale = fontSize / (float)this.EMSize;
        return fontUnit * scale;
    }

    public bool IsGlyphDefined(uint unicode)
    {
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        uint charIndex = FreeType.FT_Get_Char_Index(this.currentFace, unicode);
        // FreeType returns index 0 when the font has no glyph for the code point.
        return charIndex > 0u;
    }

    public bool ExtractGlyphShape(uint unicode, out FreeTypeFont.GlyphShape glyphShape)
    {
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        this.CheckGlyphAvailability(unicode);
        // Loaded with flag 1, the same flag GetGlyphPositioningInformation uses for its unscaled
        // path.
        int error = FreeType.FT_Load_Char(this.currentFace, unicode, 1);
        if (error != 0)
        {
            Diagnostics.LogError("Failed to load glyph for '{0}'.", new object[]
            {
                unicode
            });
            glyphShape = null;
            return false;
        }
        FreeType.FT_Outline_Funcs ft_Outline_Funcs = new FreeType.FT_Outline_Funcs();
        ft_Outline_Funcs.move_to = new FreeType.FT_Outline_MoveToFunc(this.OutlineMoveTo);
        ft_Outline_Funcs.line_to = new FreeType.FT_Outline_LineToFunc(this.OutlineLineTo);
        ft_Outline_Funcs.conic_to = new FreeType.FT_Outline_ConicToFunc(this.OutlineConicTo);
        ft_Outline_Funcs.cubic_to = new FreeType.FT_Outline_CubicToFunc(this.OutlineCubicTo);
        // Shift and delta of 0 pass the outline coordinates to the callbacks unchanged.
        ft_Outline_Funcs.shift = 0;
        ft_Outline_Funcs.delta = 0;
        FreeType.FT_FaceRec ft_FaceRec = this.FaceRec(this.currentFace);
        FreeType.FT_GlyphSlotRec ft_GlyphSlotRec = this.GlyphRec(ft_FaceRec.glyph);
        // FT_Outline_Decompose takes a pointer, so the marshaled outline struct is copied into
        // unmanaged memory and freed only after the orientation has also been read from it.
        IntPtr outlinePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf((object)ft_GlyphSlotRec.outline));
        Marshal.StructureToPtr((object)ft_GlyphSlotRec.outline, outlinePtr, false);
        // A fresh shape must be in place before decomposition, because the callbacks append to
        // this field.
        this.currentGlyphShape = new FreeTypeFont.GlyphShape();
        error = FreeType.FT_Outline_Decompose(outlinePtr, ref ft_Outline_Funcs, IntPtr.Zero);
        Diagnostics.Assert(error == 0);
        FreeType.FT_Orientation orientation = FreeType.FT_Outline_Get_Orientation(outlinePtr);
        Marshal.FreeCoTaskMem(outlinePtr);
        glyphShape = this.currentGlyphShape;
        // Curves from a PostScript-oriented outline are reversed so returned shapes run in the
        // opposite direction to how that orientation stores them.
        if (orientation == FreeType.FT_Orientation.FT_ORIENTATION_POSTSCRIPT)
        {
            using (List<FreeTypeFont.GlyphCurve>.Enumerator enumerator = glyphShape.Curves.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    FreeTypeFont.GlyphCurve curve = enumerator.Current;
                    curve.Reverse();
                }
            }
        }
        return true;
    }

    public bool GetGlyphPositioningInformation(uint unicode, uint size, out FreeTypeFont.GlyphPositioningInformation glyphPositioningInformation)
    {
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        this.CheckGlyphAvailability(unicode);
        glyphPositioningInformation = new FreeTypeFont.GlyphPositioningInformation();
        int error = 0;
        // Size 0 reads unscaled metrics; any other size first sets the face's pixel height, with
        // width 0 telling FreeType to match it, and that setting stays on the face.
        bool unscaled = size == 0u;
        if (!unscaled)
        {
            error = FreeType.FT_Set_Pixel_Sizes(this.currentFace, 0u, size);
            Diagnostics.Assert(error == 0);
        }
        error = FreeType.FT_Load_Char(this.currentFace, unicode, unscaled ? 1 : 0);
        if (error != 0)
        {
            Diagnostics.LogError("Failed to load glyph for '{0}'.", new object[]
            {
                unicode
            });
            return false;
        }
        FreeType.FT_FaceRec ft_FaceRec = this.FaceRec(this.currentFace);
        FreeType.FT_GlyphSlotRec ft_GlyphSlotRec = this.GlyphRec(ft_FaceRec.glyph);
        // Scaled metrics are multiplied by 1/64 (0.015625); a raw width of 640 becomes 10.
        float scale = (!unscaled) ? 0.015625f : 1f;
        glyphPositioningInformation.Width = ft_GlyphSlotRec.metrics.width * scale;
        glyphPositioningInformation.Height = ft_GlyphSlotRec.metrics.height * scale;
        glyphPositioningInformation.BearingX = ft_GlyphSlotRec.metrics.horiBearingX * scale;
        glyphPositioningInformation.BearingY = ft_GlyphSlotRec.metrics.horiBearingY * scale;
        glyphPositioningInformation.Advance = ft_GlyphSlotRec.metrics.horiAdvance * scale;
        return true;
    }

    public float ExtractKerning(uint leftCharUnicode, uint rightCharUnicode, uint size)
    {
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        int error = 0;
        bool unscaled = size == 0u;
        // The pixel size is set before the flag check, so it changes even when the method returns
        // 0.
        if (!unscaled)
        {
            error = FreeType.FT_Set_Pixel_Sizes(this.currentFace, 0u, size);
            Diagnostics.Assert(error == 0);
        }
        FreeType.FT_FaceRec ft_FaceRec = this.FaceRec(this.currentFace);
        // When the face flags lack bit 64, no kerning is queried and the result is 0.
        if ((ft_FaceRec.face_flags & 64L) == 0L)
        {
            return 0f;
        }
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        uint leftCharIndex = FreeType.FT_Get_Char_Index(this.currentFace, leftCharUnicode);
        uint rightCharIndex = FreeType.FT_Get_Char_Index(this.currentFace, rightCharUnicode);
        FreeType.FT_Load_Glyph(this.currentFace, leftCharIndex, 1);
        // Unscaled requests return font units; scaled requests use the unfitted mode and are
        // divided by 64 below.
        FreeType.FT_Kerning_Mode ft_Kerning_Mode = (!unscaled) ? FreeType.FT_Kerning_Mode.FT_KERNING_UNFITTED : FreeType.FT_Kerning_Mode.FT_KERNING_UNSCALED;
        FreeType.FT_Vector kerningVector = new FreeType.FT_Vector();
        error = FreeType.FT_Get_Kerning(this.currentFace, leftCharIndex, rightCharIndex, (uint)ft_Kerning_Mode, ref kerningVector);
        Diagnostics.Assert(error == 0);
        // Only the horizontal component is used; for example x = -128 at a nonzero size gives -2.
        if (error == 0 && kerningVector.x != 0)
        {
            float kerning = kerningVector.x;
            if (!unscaled)
            {
                kerning /= 64f;
            }
            return kerning;
        }
        return 0f;
    }

    public bool RasterGlyph(uint unicode, uint size, out byte[] buffer, out uint width, out uint height)
    {
        // Rasterizing needs a pixel size, so size 0 is not allowed here.
        Diagnostics.Assert(size != 0u);
        Diagnostics.Assert(this.currentFace != IntPtr.Zero);
        this.CheckGlyphAvailability(unicode);
        int error = FreeType.FT_Set_Pixel_Sizes(this.currentFace, 0u, size);
        Diagnostics.Assert(error == 0);
        error = FreeType.FT_Load_Char(this.currentFace, unicode, 0);
        if (error != 0)
        {
            Diagnostics.LogError("Failed to load glyph for '{0}'.", new object[]
            {
                unicode
            });
            buffer = null;
            width = 0u;
            height = 0u;
            return false;
        }
        FreeType.FT_FaceRec ft_FaceRec = this.FaceRec(this.currentFace);
        FreeType.FT_GlyphSlotRec ft_GlyphSlotRec = this.GlyphRec(ft_FaceRec.glyph);
        // The slot record is passed by ref, so the bitmap fields read next come from the copy
        // after rendering.
        error = FreeType.FT_Render_Glyph(ref ft_GlyphSlotRec, FreeType.FT_Render_Mode.FT_RENDER_MODE_NORMAL);
        Diagnostics.Assert(error == 0);
        int bitmapWidth = ft_GlyphSlotRec.bitmap.width;
        int rows = ft_GlyphSlotRec.bitmap.rows;
        // Glyphs with an empty bitmap, such as a space, return false with a null buffer and zero
        // size.
        if (bitmapWidth > 0 && rows > 0)
        {
            if (ft_GlyphSlotRec.bitmap.buffer == IntPtr.Zero)
            {
                Diagnostics.LogWarning("Render buffer is null for: {0}", new object[]
                {
                    unicode
                });
                buffer = null;
                width = 0u;
                height = 0u;
                return false;
            }
            // Copies width * rows bytes, one per pixel, into a managed buffer so the result
            // outlives FreeType's glyph slot, which the next load overwrites.
            buffer = new byte[bitmapWidth * rows];
            Marshal.Copy(ft_GlyphSlotRec.bitmap.buffer, buffer, 0, buffer.Length);
            width = (uint)bitmapWidth;
            height = (uint)rows;
            return true;
        }
        buffer = null;
        width = 0u;
        height = 0u;
        return false;
    }

    /// <summary>
    /// Returns a snapshot of the native record, so callers read it again after each load to see the
    /// current glyph slot.
    /// </summary>
    private FreeType.FT_FaceRec FaceRec(IntPtr face)
    {
        return (FreeType.FT_FaceRec)Marshal.PtrToStructure(face, typeof(FreeType.FT_FaceRec));
    }

    private FreeType.FT_GlyphSlotRec GlyphRec(IntPtr glyph)
    {
        return (FreeType.FT_GlyphSlotRec)Marshal.PtrToStructure(glyph, typeof(FreeType.FT_GlyphSlotRec));
    }

    /// <summary>
    /// Starts a new contour: only the pen moves and no curve is added. Every callback returns 0,
    /// which lets decomposition continue.
    /// </summary>
    private int OutlineMoveTo(IntPtr to, IntPtr user)
    {
        FreeType.FT_Vector ft_Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
        this.currentOutlinePoint.x = ft_Vector.x;
        this.currentOutlinePoint.y = ft_Vector.y;
        return 0;
    }

    private int OutlineLineTo(IntPtr to, IntPtr user)
    {
        FreeType.FT_Vector ft_Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
        Vector2 vector;
        vector.x = ft_Vector.x;
        vector.y = ft_Vector.y;
        // Zero-length segments are dropped, but the pen position is still updated.
        if (vector != this.currentOutlinePoint)
        {
            this.currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(this.currentOutlinePoint, vector));
        }
        this.currentOutlinePoint = vector;
        return 0;
    }

    private int OutlineConicTo(IntPtr control, IntPtr to, IntPtr user)
    {
        FreeType.FT_Vector controlVector = (FreeType.FT_Vector)Marshal.PtrToStructure(control, typeof(FreeType.FT_Vector));
        FreeType.FT_Vector toVector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
        Vector2 endPoint;
        endPoint.x = toVector.x;
        endPoint.y = toVector.y;
        // The curve is skipped when its end equals the pen position, even if the control point
        // lies elsewhere.
        if (endPoint != this.currentOutlinePoint)
        {
            Vector2 controlPoint;
            controlPoint.x = controlVector.x;
            controlPoint.y = controlVector.y;
            this.currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(this.currentOutlinePoint, controlPoint, endPoint));
        }
        this.currentOutlinePoint = endPoint;
        return 0;
    }

    private int OutlineCubicTo(IntPtr control1, IntPtr control2, IntPtr to, IntPtr user)
    {
        FreeType.FT_Vector control1Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(control1, typeof(FreeType.FT_Vector));
        FreeType.FT_Vector control2Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(control2, typeof(FreeType.FT_Vector));
        FreeType.FT_Vector toVector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
        Vector2 endPoint;
        endPoint.x = toVector.x;
        endPoint.y = toVector.y;
        // As with the other segment types, a cubic that ends at its start point is not recorded.
        if (endPoint != this.currentOutlinePoint)
        {
            Vector2 control1Point;
            control1Point.x = control1Vector.x;
            control1Point.y = control1Vector.y;
            Vector2 control2Point;
            control2Point.x = control2Vector.x;
            control2Point.y = control2Vector.y;
            this.currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(this.currentOutlinePoint, control1Point, control2Point, endPoint));
        }
        this.currentOutlinePoint = endPoint;
        return 0;
    }

    /// <summary>
    /// Calls to this method are compiled out unless UNITY_EDITOR or ENABLE_DIAGNOSTICS is defined,
    /// so other builds neither look up the glyph nor warn.
    /// </summary>
    [Conditional("UNITY_EDITOR"), Conditional("ENABLE_DIAGNOSTICS")]
    private void CheckGlyphAvailability(uint unicode)
    {
        bool isDefined = this.IsGlyphDefined(unicode);
        if (!isDefined)
        {
            Diagnostics.LogWarning("Character '{0}' 0x{1:X} is not available in font '{2}'", new object[]
            {
                (char)unicode,
                unicode,
                this.fontNameForDebug
            });
        }
    }
}
