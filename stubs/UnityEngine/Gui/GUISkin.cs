// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.GUISkin, the set of
// styles of the immediate-mode GUI, by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(System.StringComparer.OrdinalIgnoreCase);

		public GUISkin()
		{
			this.box = this.Add("box");
			this.button = this.Add("button");
			this.toggle = this.Add("toggle");
			this.label = this.Add("label");
			this.textField = this.Add("textfield");
			this.textArea = this.Add("textarea");
			this.window = this.Add("window");
			this.horizontalSlider = this.Add("horizontalslider");
			this.horizontalSliderThumb = this.Add("horizontalsliderthumb");
			this.verticalSlider = this.Add("verticalslider");
			this.verticalSliderThumb = this.Add("verticalsliderthumb");
			this.horizontalScrollbar = this.Add("horizontalscrollbar");
			this.verticalScrollbar = this.Add("verticalscrollbar");
			this.scrollView = this.Add("scrollview");
			this.label.wordWrap = true;
			this.label.normal.textColor = Color.white;
			this.button.alignment = TextAnchor.MiddleCenter;
			this.box.alignment = TextAnchor.UpperCenter;
		}

		/// <summary>
		/// Setting one of these properties does not change what FindStyle and GetStyle return for
		/// its name: they keep giving the style made in the constructor. Unity rebuilds its lookup
		/// when a style is set.
		/// </summary>
		public GUIStyle box { get; set; }
		public GUIStyle button { get; set; }
		public GUIStyle toggle { get; set; }
		public GUIStyle label { get; set; }
		public GUIStyle textField { get; set; }
		public GUIStyle textArea { get; set; }
		public GUIStyle window { get; set; }
		public GUIStyle horizontalSlider { get; set; }
		public GUIStyle horizontalSliderThumb { get; set; }
		public GUIStyle verticalSlider { get; set; }
		public GUIStyle verticalSliderThumb { get; set; }
		public GUIStyle horizontalScrollbar { get; set; }
		public GUIStyle verticalScrollbar { get; set; }
		public GUIStyle scrollView { get; set; }

		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		/// <summary>The style of that name (a built-in one or a custom one); none, logged, if there is no such style.</summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style = this.FindStyle(styleName);
			if (style == null)
			{
				Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + this.name + "'");
				return GUIStyle.none;
			}

			return style;
		}

		public GUIStyle FindStyle(string styleName)
		{
			if (styleName == null)
			{
				return null;
			}

			GUIStyle style;
			if (this.styles.TryGetValue(styleName, out style))
			{
				return style;
			}

			foreach (GUIStyle custom in this.customStyles)
			{
				if (custom != null && string.Equals(custom.name, styleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return custom;
				}
			}

			return null;
		}

		private GUIStyle Add(string styleName)
		{
			GUIStyle style = new GUIStyle();
			style.name = styleName;
			this.styles[styleName] = style;
			return style;
		}
	}
}
