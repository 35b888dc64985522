using UnityEngine;

/// <summary>
/// The tooltip an element shows when the mouse rests on it: its Class names the tooltip panel
/// that shows it, its Content is the text (or key) and ClientData the object the panel describes.
/// Anchor and AnchorMode tell where the panel is put.
/// </summary>
[RequireComponent(typeof(AgeTransform))]
public class AgeTooltip : MonoBehaviour
{
	public string Class = string.Empty;

	public string Content = string.Empty;

	public object ClientData;

	/// <summary>
	/// The element the tooltip is put beside; null puts it at the element itself.
	/// </summary>
	public AgeTransform Anchor;

	public AgeTooltipAnchorMode AnchorMode = AgeTooltipAnchorMode.Default;

	/// <summary>
	/// Takes what another tooltip shows, so that two elements show the same one.
	/// </summary>
	public void Copy(AgeTooltip other)
	{
		if (other == null)
		{
			return;
		}

		this.Class = other.Class;
		this.Content = other.Content;
		this.ClientData = other.ClientData;
		this.Anchor = other.Anchor;
		this.AnchorMode = other.AnchorMode;
	}
}
