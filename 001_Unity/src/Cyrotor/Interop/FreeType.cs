namespace Cyrotor.Interop
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The binding of the FreeType 2 library (libfreetype.so.6): the functions, structures and
	/// callbacks that FreeTypeFont uses. The structures follow FreeType's layout on 64-bit Linux,
	/// where FT_Long, FT_ULong and FT_Pos are 64 bits wide; only the leading, public part of the
	/// face record is declared, as it is only read.
	/// </summary>
	public static class FreeType
	{
		/// <summary>
		/// The shared library, by its soname.
		/// </summary>
		public const string LibraryName = "libfreetype.so.6";

		/// <summary>
		/// FT_Err_Invalid_Face_Handle.
		/// </summary>
		private const int InvalidFaceHandle = 0x23;

		/// <summary>
		/// The font files that faces are read from, copied out of the managed heap (which may move
		/// them) for the life of their face, by face handle.
		/// </summary>
		private static readonly Dictionary<IntPtr, MemoryFace> MemoryFaces = new Dictionary<IntPtr, MemoryFace>();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FT_Outline_MoveToFunc(IntPtr to, IntPtr user);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FT_Outline_LineToFunc(IntPtr to, IntPtr user);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FT_Outline_ConicToFunc(IntPtr control, IntPtr to, IntPtr user);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate int FT_Outline_CubicToFunc(IntPtr control1, IntPtr control2, IntPtr to, IntPtr user);

		public enum FT_Kerning_Mode : uint
		{
			FT_KERNING_DEFAULT = 0,
			FT_KERNING_UNFITTED = 1,
			FT_KERNING_UNSCALED = 2,
		}

		public enum FT_Orientation
		{
			FT_ORIENTATION_TRUETYPE = 0,
			FT_ORIENTATION_POSTSCRIPT = 1,
			FT_ORIENTATION_NONE = 2,
		}

		public enum FT_Render_Mode
		{
			FT_RENDER_MODE_NORMAL = 0,
		}

		public static int FT_Done_Face(IntPtr face)
		{
			MemoryFace memoryFace;
			lock (FreeType.MemoryFaces)
			{
				if (!FreeType.MemoryFaces.TryGetValue(face, out memoryFace))
				{
					return FreeType.InvalidFaceHandle;
				}

				FreeType.MemoryFaces.Remove(face);
			}

			int error = FreeType.Native.FT_Done_Face(face);
			Marshal.FreeHGlobal(memoryFace.File);
			return error;
		}

		/// <summary>
		/// Releases the library and every face still open in it.
		/// </summary>
		public static int FT_Done_FreeType(IntPtr library)
		{
			int error = FreeType.Native.FT_Done_FreeType(library);
			lock (FreeType.MemoryFaces)
			{
				List<IntPtr> faces = new List<IntPtr>();
				foreach (KeyValuePair<IntPtr, MemoryFace> pair in FreeType.MemoryFaces)
				{
					if (pair.Value.Library == library)
					{
						faces.Add(pair.Key);
					}
				}

				for (int index = 0; index < faces.Count; index++)
				{
					Marshal.FreeHGlobal(FreeType.MemoryFaces[faces[index]].File);
					FreeType.MemoryFaces.Remove(faces[index]);
				}
			}

			return error;
		}

		/// <summary>
		/// The glyph index of a character in the face's charmap; 0 when the face has none.
		/// </summary>
		public static uint FT_Get_Char_Index(IntPtr face, uint charcode)
		{
			return FreeType.Native.FT_Get_Char_Index(face, charcode);
		}

		public static int FT_Get_Kerning(IntPtr face, uint leftGlyph, uint rightGlyph, uint kernMode, ref FT_Vector kerning)
		{
			return FreeType.Native.FT_Get_Kerning(face, leftGlyph, rightGlyph, kernMode, ref kerning);
		}

		public static int FT_Init_FreeType(out IntPtr library)
		{
			return FreeType.Native.FT_Init_FreeType(out library);
		}

		/// <summary>
		/// Loads the glyph of a character into the face's glyph slot.
		/// </summary>
		public static int FT_Load_Char(IntPtr face, uint charCode, int loadFlags)
		{
			return FreeType.Native.FT_Load_Char(face, charCode, loadFlags);
		}

		public static int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags)
		{
			return FreeType.Native.FT_Load_Glyph(face, glyphIndex, loadFlags);
		}

		/// <summary>
		/// Opens a face from a font file held in memory. FreeType reads the file for the whole life
		/// of the face, so it is copied to memory that stays in place until FT_Done_Face.
		/// </summary>
		public static int FT_New_Memory_Face(IntPtr library, byte[] fileBase, long fileSize, long faceIndex, out IntPtr face)
		{
			if (fileBase == null || fileSize < 0L || fileSize > fileBase.LongLength)
			{
				throw new ArgumentOutOfRangeException("fileSize");
			}

			IntPtr file = Marshal.AllocHGlobal(new IntPtr(Math.Max(fileSize, 1L)));
			Marshal.Copy(fileBase, 0, file, (int)fileSize);
			int error = FreeType.Native.FT_New_Memory_Face(library, file, new IntPtr(fileSize), new IntPtr(faceIndex), out face);
			if (error != 0)
			{
				Marshal.FreeHGlobal(file);
				face = IntPtr.Zero;
				return error;
			}

			lock (FreeType.MemoryFaces)
			{
				FreeType.MemoryFaces.Add(face, new MemoryFace(library, file));
			}

			return error;
		}

		/// <summary>
		/// Walks an outline (a pointer to an FT_Outline), calling the given functions for each
		/// move, line, conic and cubic segment.
		/// </summary>
		public static int FT_Outline_Decompose(IntPtr outline, ref FT_Outline_Funcs funcInterface, IntPtr user)
		{
			return FreeType.Native.FT_Outline_Decompose(outline, ref funcInterface, user);
		}

		public static FT_Orientation FT_Outline_Get_Orientation(IntPtr outline)
		{
			return FreeType.Native.FT_Outline_Get_Orientation(outline);
		}

		/// <summary>
		/// Renders the glyph loaded in a face's slot into the slot's bitmap. The slot is given as a
		/// copy read from the face: the face's own slot is rendered, and the copy is then read again
		/// from it, so it holds the bitmap.
		/// </summary>
		public static int FT_Render_Glyph(ref FT_GlyphSlotRec slot, FT_Render_Mode renderMode)
		{
			FT_FaceRec face = (FT_FaceRec)Marshal.PtrToStructure(slot.face, typeof(FT_FaceRec));
			int error = FreeType.Native.FT_Render_Glyph(face.glyph, renderMode);
			slot = (FT_GlyphSlotRec)Marshal.PtrToStructure(face.glyph, typeof(FT_GlyphSlotRec));
			return error;
		}

		public static int FT_Set_Pixel_Sizes(IntPtr face, uint pixelWidth, uint pixelHeight)
		{
			return FreeType.Native.FT_Set_Pixel_Sizes(face, pixelWidth, pixelHeight);
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Generic
		{
			public IntPtr data;
			public IntPtr finalizer;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Vector
		{
			public long x;
			public long y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_BBox
		{
			public long xMin;
			public long yMin;
			public long xMax;
			public long yMax;
		}

		/// <summary>
		/// The public part of a face record (FT_FaceRec), as far as the charmap.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FT_FaceRec
		{
			public long num_faces;
			public long face_index;
			public long face_flags;
			public long style_flags;
			public long num_glyphs;
			public IntPtr family_name;
			public IntPtr style_name;
			public int num_fixed_sizes;
			public IntPtr available_sizes;
			public int num_charmaps;
			public IntPtr charmaps;
			public FT_Generic generic;
			public FT_BBox bbox;
			public ushort units_per_EM;
			public short ascender;
			public short descender;
			public short height;
			public short max_advance_width;
			public short max_advance_height;
			public short underline_position;
			public short underline_thickness;
			public IntPtr glyph;
			public IntPtr size;
			public IntPtr charmap;
		}

		/// <summary>
		/// A glyph's metrics, in font units or in 26.6 pixels.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Glyph_Metrics
		{
			public long width;
			public long height;
			public long horiBearingX;
			public long horiBearingY;
			public long horiAdvance;
			public long vertBearingX;
			public long vertBearingY;
			public long vertAdvance;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Bitmap
		{
			public int rows;
			public int width;
			public int pitch;
			public IntPtr buffer;
			public ushort num_grays;
			public byte pixel_mode;
			public byte palette_mode;
			public IntPtr palette;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Outline
		{
			public short n_contours;
			public short n_points;
			public IntPtr points;
			public IntPtr tags;
			public IntPtr contours;
			public int flags;
		}

		/// <summary>
		/// A glyph slot (FT_GlyphSlotRec), whole.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FT_GlyphSlotRec
		{
			public IntPtr library;
			public IntPtr face;
			public IntPtr next;
			public uint glyph_index;
			public FT_Generic generic;
			public FT_Glyph_Metrics metrics;
			public long linearHoriAdvance;
			public long linearVertAdvance;
			public FT_Vector advance;
			public int format;
			public FT_Bitmap bitmap;
			public int bitmap_left;
			public int bitmap_top;
			public FT_Outline outline;
			public uint num_subglyphs;
			public IntPtr subglyphs;
			public IntPtr control_data;
			public long control_len;
			public long lsb_delta;
			public long rsb_delta;
			public IntPtr other;
			public IntPtr @internal;
		}

		/// <summary>
		/// The functions FT_Outline_Decompose calls; coordinates are shifted left by shift and then
		/// moved by delta.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FT_Outline_Funcs
		{
			public FT_Outline_MoveToFunc move_to;
			public FT_Outline_LineToFunc line_to;
			public FT_Outline_ConicToFunc conic_to;
			public FT_Outline_CubicToFunc cubic_to;
			public int shift;
			public long delta;
		}

		/// <summary>
		/// A face opened from memory: its library and its copy of the font file.
		/// </summary>
		private struct MemoryFace
		{
			public readonly IntPtr Library;
			public readonly IntPtr File;

			public MemoryFace(IntPtr library, IntPtr file)
			{
				this.Library = library;
				this.File = file;
			}
		}

		/// <summary>
		/// The library's entry points. FT_Long and FT_ULong are passed as 64-bit values, as on
		/// 64-bit Linux.
		/// </summary>
		private static class Native
		{
			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Done_Face(IntPtr face);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Done_FreeType(IntPtr library);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern uint FT_Get_Char_Index(IntPtr face, ulong charcode);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Get_Kerning(IntPtr face, uint leftGlyph, uint rightGlyph, uint kernMode, ref FT_Vector kerning);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Init_FreeType(out IntPtr library);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Load_Char(IntPtr face, ulong charCode, int loadFlags);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_New_Memory_Face(IntPtr library, IntPtr fileBase, IntPtr fileSize, IntPtr faceIndex, out IntPtr face);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Outline_Decompose(IntPtr outline, ref FT_Outline_Funcs funcInterface, IntPtr user);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern FT_Orientation FT_Outline_Get_Orientation(IntPtr outline);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Render_Glyph(IntPtr slot, FT_Render_Mode renderMode);

			[DllImport(FreeType.LibraryName, CallingConvention = CallingConvention.Cdecl)]
			public static extern int FT_Set_Pixel_Sizes(IntPtr face, uint pixelWidth, uint pixelHeight);
		}
	}
}
