// Stand-in for Windows' user32 window functions, as the project reaches them through
// Cyrotor.Interop.User32 (FindWindow, AdjustWindowRect). No desktop window system exists here: no
// window is ever found, so callers keep the window size they asked for.
namespace Cyrotor.Interop
{
	using System;

	/// <summary>
	/// The window functions of user32 that the project calls.
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// Width of a sizing frame on each side, in pixels.
		/// </summary>
		private const int SizingFrame = 8;

		/// <summary>
		/// Width of a thin border or dialog frame on each side, in pixels.
		/// </summary>
		private const int ThinFrame = 1;

		/// <summary>
		/// Height of a window caption, in pixels.
		/// </summary>
		private const int CaptionHeight = 23;

		/// <summary>
		/// Height of a menu bar, in pixels.
		/// </summary>
		private const int MenuHeight = 20;

		/// <summary>
		/// Window styles (WS_*), combined as flags.
		/// </summary>
		[Flags]
		public enum WindowStyles : uint
		{
			WS_TABSTOP = 0x00010000,
			WS_MAXIMIZEBOX = 0x00010000,
			WS_GROUP = 0x00020000,
			WS_MINIMIZEBOX = 0x00020000,
			WS_THICKFRAME = 0x00040000,
			WS_SYSMENU = 0x00080000,
			WS_DLGFRAME = 0x00400000,
			WS_BORDER = 0x00800000,
			WS_CAPTION = WS_BORDER | WS_DLGFRAME,
			WS_VISIBLE = 0x10000000,
		}

		/// <summary>
		/// A rectangle given by its edges, in pixels.
		/// </summary>
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Finds a top-level window by class name and title. There is no window here, so the
		/// result is always IntPtr.Zero, which callers read as "not found".
		/// </summary>
		public static IntPtr FindWindow(string className, string windowName)
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// Grows a client rectangle to the outer rectangle of a window with the given styles: a
		/// sizing frame, or a thin border, on every side, and a caption on top.
		/// </summary>
		public static bool AdjustWindowRect(ref RECT rect, WindowStyles style, bool menu)
		{
			int frame = 0;
			if ((style & WindowStyles.WS_THICKFRAME) != 0)
			{
				frame = SizingFrame;
			}
			else if ((style & (WindowStyles.WS_BORDER | WindowStyles.WS_DLGFRAME)) != 0)
			{
				frame = ThinFrame;
			}

			int top = frame;
			if ((style & WindowStyles.WS_CAPTION) == WindowStyles.WS_CAPTION)
			{
				top += CaptionHeight;
			}

			if (menu)
			{
				top += MenuHeight;
			}

			rect.left -= frame;
			rect.right += frame;
			rect.top -= top;
			rect.bottom += frame;
			return true;
		}
	}
}
