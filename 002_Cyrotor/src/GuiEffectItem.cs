/*
 * Fills an effect row's label from an effect description, either as full text or truncated to fit,
 * and copies the full text into a tooltip if one is attached.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class GuiEffectItem : MonoBehaviour
{
	public AgePrimitiveLabel Value;

	private string temp = string.Empty;

	public virtual void SetContent(EffectDescription elementDescription, bool allowLineFeed)
	{
		// The label is cleared first, so a null description leaves an empty, zero-height label
		// instead of the previous content.
		Value.AgeTransform.Height = 0f;
		Value.Text = string.Empty;
		if (elementDescription == null)
		{
			return;
		}
		if (allowLineFeed)
		{
			Value.Text = elementDescription.ToString();
			if (!string.IsNullOrEmpty(elementDescription.Title))
			{
				// When a title exists, the text is replaced by a title line followed by the full
				// description.
				Value.Text = "\\7842\\ " + elementDescription.Title + "\n" + elementDescription.ToString();
			}
		}
		else
		{
			// Truncation writes its result into temp, which is then shown.
			AgeUtils.TruncateString(elementDescription.ToString(), Value, out temp, '.');
			Value.Text = temp;
			if (!string.IsNullOrEmpty(elementDescription.Title))
			{
				Value.Text = "\\7842\\ " + elementDescription.Title + "\n" + elementDescription.ToString();
			}
		}
		// The tooltip is optional; without one, only the label changes.
		AgeTooltip component = GetComponent<AgeTooltip>();
		if (component != null)
		{
			component.Content = elementDescription.ToString();
		}
	}
}
