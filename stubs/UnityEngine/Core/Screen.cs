// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Screen, whose size the
// player sets (there is no window here).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static bool fullScreen { get; set; }

		public static float dpi
		{
			get { return 96f; }
		}

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetSize(width, height);
			fullScreen = fullscreen;
		}

		internal static void SetSize(int newWidth, int newHeight)
		{
			width = newWidth;
			height = newHeight;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }

		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}
}
