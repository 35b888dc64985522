// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.GUI, the immediate-
// mode GUI. Nothing is drawn and no device clicks or types here: labels draw nothing, buttons are not pressed,
// controls give back the value they were given; the settings (color, skin, depth, ...) are kept and given back.
namespace UnityEngine
{
	public static class GUI
	{
		private static GUISkin currentSkin;

		public delegate void WindowFunction(int id);

		public static Color color { get; set; } = Color.white;

		public static Color backgroundColor { get; set; } = Color.white;

		public static Color contentColor { get; set; } = Color.white;

		public static int depth { get; set; }

		public static bool enabled { get; set; } = true;

		/// <summary>
		/// Nothing here sets this: the controls change no value, whereas Unity sets it to true when
		/// a control's input changes its data.
		/// </summary>
		public static bool changed { get; set; }

		public static string tooltip { get; set; } = string.Empty;

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static GUISkin skin
		{
			get
			{
				if (currentSkin == null)
				{
					currentSkin = new GUISkin();
					currentSkin.name = "GameSkin";
				}

				return currentSkin;
			}

			set
			{
				currentSkin = value;
			}
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Label(Rect position, Texture image) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, GUIContent content) { return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
		public static string TextField(Rect position, string text) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }

		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, string text) { }
		public static void BeginGroup(Rect position, GUIStyle style) { }
		public static void BeginGroup(Rect position, GUIContent content, GUIStyle style) { }
		public static void EndGroup() { }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }

		public static void EndScrollView(bool handleScrollWheel) { }

		/// <summary>Runs the window's function (its contents), as the engine does; the window stays where it is.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			func(id);
			return clientRect;
		}

		/// <summary>Would let the mouse drag the window: there is no mouse here.</summary>
		public static void DragWindow() { }

		public static void DragWindow(Rect position) { }

		public static void FocusControl(string name) { }

		public static void SetNextControlName(string name) { }

		/// <summary>
		/// Always empty here, because FocusControl and SetNextControlName record no names. Unity
		/// gives the name of the control that has keyboard focus.
		/// </summary>
		public static string GetNameOfFocusedControl()
		{
			return string.Empty;
		}
	}

	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2,
	}
}
