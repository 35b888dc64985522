// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.GUILayout and
// GUILayoutOption, the automatically laid out immediate-mode GUI: nothing is drawn or clicked here (see GUI).
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(GUIContent content, params GUILayoutOption[] options) { }

		/// <summary>
		/// Because nothing is clicked, the click branch of a caller never runs. The value-taking
		/// controls below return what they were given, so the caller's state never changes through
		/// them.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void BeginArea(Rect screenRect, Texture image) { }
		public static void BeginArea(Rect screenRect, Texture image, GUIStyle style) { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { }
		public static void EndArea() { }

		/// <summary>
		/// The scroll position comes back unchanged, because nothing scrolls; Unity returns the
		/// position after the user has scrolled.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		/// <summary>Runs the window's function (its contents), as the engine does; the window stays where it is.</summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0); }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption(Type type, object value)
		{
			this.type = type;
			this.value = value;
		}

		internal Type type { get; private set; }

		internal object value { get; private set; }

		internal enum Type
		{
			fixedWidth,
			fixedHeight,
			minWidth,
			maxWidth,
			minHeight,
			maxHeight,
			stretchWidth,
			stretchHeight,
		}
	}

	public static class GUILayoutUtility
	{
		/// <summary>Reserves a place of that size in the layout: nothing is laid out here, so the place is at the origin.</summary>
		public static Rect GetRect(float width, float height)
		{
			return new Rect(0f, 0f, width, height);
		}

		/// <summary>
		/// The options are ignored here, so a Width or Height option does not change the size;
		/// Unity applies them when it lays out the control.
		/// </summary>
		public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
		{
			return new Rect(0f, 0f, width, height);
		}

		/// <summary>
		/// This is always a 1 by 1 rect at the origin, whatever came before; Unity gives the rect
		/// of the last control it laid out.
		/// </summary>
		public static Rect GetLastRect()
		{
			return new Rect(0f, 0f, 1f, 1f);
		}
	}
}
