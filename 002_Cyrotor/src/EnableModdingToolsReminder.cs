/*
 * Draws a translucent black strip with right-aligned --enablemoddingtools text across the top of
 * the screen on every OnGUI pass. The style is built lazily because GUI.skin is usable only inside
 * OnGUI.
 */
using UnityEngine;

public class EnableModdingToolsReminder : MonoBehaviour
{
	private GUIStyle style;

	private Color backgroundColor = new Color(0f, 0f, 0f, 0.4f);

	protected virtual void OnGUI()
	{
		if (this.style == null)
		{
			this.style = new GUIStyle(GUI.skin.label);
			this.style.normal.background = Texture2D.whiteTexture;
			this.style.fontSize = 14;
			this.style.fontStyle = FontStyle.BoldAndItalic;
			this.style.alignment = TextAnchor.MiddleRight;
			this.style.padding = new RectOffset(8, 8, 0, 0);
		}

		GUI.backgroundColor = this.backgroundColor;
		Rect position = new Rect(0f, 4f, Screen.width, 22f);
		GUI.Label(position, "--enablemoddingtools", this.style);
	}
}
