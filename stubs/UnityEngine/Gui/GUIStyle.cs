// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.GUIStyle and
// GUIStyleState: the look of immediate-mode GUI controls, kept and given back; sizes are measured in a fixed-width
// approximation of the font (no font is rasterized here).
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class GUIStyle
	{
		public GUIStyle()
		{
			this.name = string.Empty;
			this.normal = new GUIStyleState();
			this.hover = new GUIStyleState();
			this.active = new GUIStyleState();
			this.focused = new GUIStyleState();
			this.onNormal = new GUIStyleState();
			this.onHover = new GUIStyleState();
			this.onActive = new GUIStyleState();
			this.onFocused = new GUIStyleState();
			this.padding = new RectOffset();
			this.margin = new RectOffset();
			this.border = new RectOffset();
			this.overflow = new RectOffset();
		}

		public GUIStyle(GUIStyle other)
		{
			this.name = other.name;
			this.normal = new GUIStyleState(other.normal);
			this.hover = new GUIStyleState(other.hover);
			this.active = new GUIStyleState(other.active);
			this.focused = new GUIStyleState(other.focused);
			this.onNormal = new GUIStyleState(other.onNormal);
			this.onHover = new GUIStyleState(other.onHover);
			this.onActive = new GUIStyleState(other.onActive);
			this.onFocused = new GUIStyleState(other.onFocused);
			this.padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			this.margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			this.border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			this.overflow = new RectOffset(other.overflow.left, other.overflow.right, other.overflow.top, other.overflow.bottom);
			this.fontSize = other.fontSize;
			this.fontStyle = other.fontStyle;
			this.alignment = other.alignment;
			this.wordWrap = other.wordWrap;
			this.richText = other.richText;
			this.clipping = other.clipping;
			this.imagePosition = other.imagePosition;
			this.contentOffset = other.contentOffset;
			this.fixedWidth = other.fixedWidth;
			this.fixedHeight = other.fixedHeight;
			this.stretchWidth = other.stretchWidth;
			this.stretchHeight = other.stretchHeight;
		}

		public static GUIStyle none
		{
			// A new style is made on each read, so changes to it are not kept; Unity gives one
			// shared instance.
			get { return new GUIStyle(); }
		}

		public string name { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState hover { get; set; }
		public GUIStyleState active { get; set; }
		public GUIStyleState focused { get; set; }
		public GUIStyleState onNormal { get; set; }
		public GUIStyleState onHover { get; set; }
		public GUIStyleState onActive { get; set; }
		public GUIStyleState onFocused { get; set; }
		public RectOffset padding { get; set; }
		public RectOffset margin { get; set; }
		public RectOffset border { get; set; }
		public RectOffset overflow { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public TextClipping clipping { get; set; }
		public ImagePosition imagePosition { get; set; }
		public Vector2 contentOffset { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; } = true;
		public bool stretchHeight { get; set; }

		public float lineHeight
		{
			// Unity takes this from the font. Here it is the font size (13 when it is 0) times
			// 1.2, rounded: 13 gives 15.6, so 16.
			get { return Mathf.Round((this.fontSize > 0 ? this.fontSize : 13) * 1.2f); }
		}

		/// <summary>A skin's style by name: GUI.skin.GetStyle.</summary>
		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.GetStyle(str);
		}

		/// <summary>The size of the content: each character half the font size wide, one line a line.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string text = content == null || content.text == null ? string.Empty : content.text;
			float width = 0f;
			int lines = 1;
			float lineWidth = 0f;
			foreach (char character in text)
			{
				if (character == '\n')
				{
					lines++;
					lineWidth = 0f;
					continue;
				}

				lineWidth += (this.fontSize > 0 ? this.fontSize : 13) * 0.5f;
				width = Mathf.Max(width, lineWidth);
			}

			float contentWidth = this.fixedWidth > 0f ? this.fixedWidth : width + this.padding.horizontal;
			float contentHeight = this.fixedHeight > 0f ? this.fixedHeight : lines * this.lineHeight + this.padding.vertical;
			return new Vector2(contentWidth, contentHeight);
		}

		/// <summary>
		/// The width is ignored, so no word wrapping is measured and the height is CalcSize's;
		/// Unity wraps the text to that width.
		/// </summary>
		public float CalcHeight(GUIContent content, float width)
		{
			return this.CalcSize(content).y;
		}

		public override string ToString()
		{
			return "GUIStyle '" + this.name + "'";
		}
	}

	[Serializable]
	public sealed class GUIStyleState
	{
		public GUIStyleState()
		{
			this.textColor = Color.black;
		}

		internal GUIStyleState(GUIStyleState other)
		{
			this.background = other.background;
			this.textColor = other.textColor;
		}

		public Texture2D background { get; set; }

		public Color textColor { get; set; }
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum TextClipping
	{
		Overflow = 0,
		Clip = 1,
	}

	public enum ImagePosition
	{
		ImageLeft = 0,
		ImageAbove = 1,
		ImageOnly = 2,
		TextOnly = 3,
	}
}
