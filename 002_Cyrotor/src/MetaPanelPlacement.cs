/*
 * Shows the caption of a world placement cursor, localized and horizontally centered on the
 * panel's anchor. Bind stores the cursor and, when its caption can change, subscribes to
 * CaptionChanged; each change replays the panel's modifiers and refreshes the text and width.
 * Unbind removes that subscription and clears the cursor.
 */
using System;
using System.Collections;
using Cyrotor;
using UnityEngine;

public class MetaPanelPlacement : MetaPanel
{
	public AgePrimitiveLabel PlacementCaption;

	public AgeTransform WidthShape;

	public IWorldPlacementCursorWithCaption WorldPlacementCursorWithCaption { get; private set; }

	public override AgeTransform GetTooltipAnchor()
	{
		return base.AgeTransform.GetComponent<AgeTransform>();
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.RIGHT_TOP_TO_LEFT_TOP;
	}

	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);
		if (parameters.Length == 0)
		{
			return;
		}
		// Any other parameter type only logs a warning and leaves the stored cursor as it was.
		if (parameters[0] is IWorldPlacementCursorWithCaption)
		{
			this.WorldPlacementCursorWithCaption = (parameters[0] as IWorldPlacementCursorWithCaption);
			if (this.WorldPlacementCursorWithCaption is IWorldPlacementCursorWithDynamicCaption)
			{
				(this.WorldPlacementCursorWithCaption as IWorldPlacementCursorWithDynamicCaption).CaptionChanged += this.OnCursorCaptionChanged;
			}
		}
		else
		{
			Diagnostics.LogWarning("Unable to retrieve cursor caption in MetaPanelPlacement");
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// RefreshContent needs a bound cursor, since it reads the caption text directly.
		this.PlacementCaption.Text = AgeLocalizer.Instance.LocalizeString(this.WorldPlacementCursorWithCaption.CaptionText);
		this.WidthShape.Width = this.PlacementCaption.Font.ComputeTextWidth(this.PlacementCaption.Text, false, false);
		// Shifting left by half the width centers the shape on its anchor; a text width of 120
		// gives an offset of -60.
		this.WidthShape.PixelOffsetLeft = -0.5f * this.WidthShape.Width;
	}

	public override void Unbind()
	{
		if (this.WorldPlacementCursorWithCaption != null)
		{
			if (this.WorldPlacementCursorWithCaption is IWorldPlacementCursorWithDynamicCaption)
			{
				(this.WorldPlacementCursorWithCaption as IWorldPlacementCursorWithDynamicCaption).CaptionChanged -= this.OnCursorCaptionChanged;
			}
			this.WorldPlacementCursorWithCaption = null;
		}
		base.Unbind();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	private void OnCursorCaptionChanged(object sender, EventArgs e)
	{
		// Resetting and restarting the modifiers replays their animation each time the caption
		// changes, but only when the inherited autoPlayModifiers flag is set.
		if (base.AgeTransform.HasModifiers && this.autoPlayModifiers)
		{
			base.AgeTransform.ResetAllModifiers(true, false);
			base.AgeTransform.StartAllModifiers(true, false);
		}
		this.RefreshContent();
	}
}
