namespace Cyrotor.Unity.UI
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using UnityEngine;

	/// <summary>
	/// Immediate-mode controls that the engine's GUILayout lacks, for the debugging windows.
	/// </summary>
	public static class GUILayout
	{
		/// <summary>
		/// A combo box: a button that shows the label and the selected item, and that opens (and closes)
		/// a scrolling list of the items, <paramref name="height"/> pixels high; a click on an item selects
		/// it and closes the list. Returns the selected index.
		/// </summary>
		public static int ComboBox<T>(int selectedIndex, string label, IList<T> items, ref bool isExpanded, ref Vector2 scrollPosition, float height, params GUILayoutOption[] options)
		{
			string selected = (items != null && selectedIndex >= 0 && selectedIndex < items.Count && items[selectedIndex] != null) ? items[selectedIndex].ToString() : string.Empty;
			UnityEngine.GUILayout.BeginVertical(options);
			if (UnityEngine.GUILayout.Button(label + " " + selected, options))
			{
				isExpanded = !isExpanded;
			}

			if (isExpanded && items != null)
			{
				scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, UnityEngine.GUILayout.Height(height));
				for (int index = 0; index < items.Count; index++)
				{
					string text = (items[index] != null) ? items[index].ToString() : string.Empty;
					if (UnityEngine.GUILayout.Toggle(index == selectedIndex, text) && index != selectedIndex)
					{
						selectedIndex = index;
						isExpanded = false;
					}
				}

				UnityEngine.GUILayout.EndScrollView();
			}

			UnityEngine.GUILayout.EndVertical();
			return selectedIndex;
		}

		/// <summary>
		/// A label written in the colour (the content colour is given back afterwards).
		/// </summary>
		public static void Label(string text, Color color, params GUILayoutOption[] options)
		{
			Color contentColor = GUI.contentColor;
			GUI.contentColor = color;
			UnityEngine.GUILayout.Label(text, options);
			GUI.contentColor = contentColor;
		}

		/// <summary>
		/// The text formatted as string.Format does; with removeRichText, its rich text tags
		/// (&lt;b&gt;, &lt;i&gt;, &lt;size=..&gt;, &lt;color=..&gt; and their ends) are taken out.
		/// </summary>
		public static string Format(bool removeRichText, string format, params object[] args)
		{
			string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
			if (removeRichText && text != null)
			{
				text = Regex.Replace(text, "</?(b|i|size|color)(=[^>]*)?>", string.Empty);
			}

			return text;
		}
	}
}
