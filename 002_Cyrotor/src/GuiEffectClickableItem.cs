/*
 * A clickable effect row whose button is resized to the label's height once the base class has set
 * the label's content.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class GuiEffectClickableItem : GuiEffectItem
{
	public AgeControlButton Button;

	public override void SetContent(EffectDescription elementDescription, bool allowLineFeed)
	{
		base.SetContent(elementDescription, allowLineFeed);
		// This runs after the base call, so it copies the label height left by the new content.
		Button.AgeTransform.Height = Value.AgeTransform.Height;
	}
}
