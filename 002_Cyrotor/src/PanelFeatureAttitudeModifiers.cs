/*
 * Lists the attitude modifier names of a context as a vertically stacked table of labels. OnLoad
 * builds the row refresh delegate once. OnShow filters the names so that modifiers sharing a GUI
 * element title appear once, lays out the rows through RefreshModifierName, then sizes the panel
 * from the container height and picks a title. RefreshModifierName grows the container height as a
 * running total, so that height is reset to zero before each refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureAttitudeModifiers : GuiPanelFeature
{
	public PanelFeatureAttitudeModifiers()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "AttitudeModifiers";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshModifierNameDelegate = new AgeTransform.RefreshTableItem<StaticString>(this.RefreshModifierName);
		this.Enable();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.ModifiersContainer.Height = 0f;
		if (this.context is IModifierNamesFeatureProvider)
		{
			HashSet<StaticString> guiElements = new HashSet<StaticString>();
			// Names with a GUI element are deduplicated by that element's title, keeping the
			// first; names without one are always kept, even when repeated. For names A and B
			// whose elements both have title X, only A stays.
			List<StaticString> modifierNames = ((IModifierNamesFeatureProvider)this.context).ModifierNames.Where(delegate(StaticString modifierName)
			{
				GuiElement guiElement;
				if (this.GuiService.GuiPanelHelper.TryGetGuiElement(modifierName, out guiElement))
				{
					if (guiElements.Contains(guiElement.Title))
					{
						return false;
					}
					guiElements.Add(guiElement.Title);
					return true;
				}
				return true;
			}).ToList<StaticString>();
			this.ModifiersContainer.Height = 0f;
			this.ModifiersContainer.ReserveChildren(modifierNames.Count, this.AttitudeModifierPrefab, "Item");
			this.ModifiersContainer.RefreshChildrenIList(modifierNames, this.refreshModifierNameDelegate, true, false);
			this.ModifiersContainer.ArrangeChildren();
		}
		// Panel height is the container height plus its offsets and margins; for a context without
		// modifier names the container stays at zero, so only the padding remains.
		base.AgeTransform.Height = this.ModifiersContainer.PixelOffsetTop + this.ModifiersContainer.PixelMarginTop + this.ModifiersContainer.Height + this.ModifiersContainer.PixelMarginBottom + this.ModifiersContainer.PixelOffsetBottom;
		// A zero container height, whether from a non-provider context or an empty list, selects
		// the no-modifiers title.
		if (this.ModifiersContainer.Height == 0f)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoAttitudeModifiersTitle");
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureAttitudeModifiersTitle");
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	private void RefreshModifierName(AgeTransform tableItem, StaticString modifierName, int index)
	{
		tableItem.Width = this.ModifiersContainer.Width;
		tableItem.Height = 0f;
		AgePrimitiveLabel label = tableItem.GetComponent<AgePrimitiveLabel>();
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(modifierName, out guiElement))
		{
			label.ForceText(AgeLocalizer.Instance.LocalizeString(guiElement.Title));
		}
		else
		{
			label.ForceText(modifierName);
		}
		// Each row is placed one spacing below the rows laid out so far, and the running height
		// grows by the row height plus that spacing.
		tableItem.Y = this.ModifiersContainer.Height + this.ModifiersContainer.VerticalSpacing;
		this.ModifiersContainer.Height += tableItem.Height + this.ModifiersContainer.VerticalSpacing;
		// An odd row height adds one extra pixel to the container: a 15-pixel row gives halfHeight
		// 7, 14 is not 15, so the total grows by 1.
		float halfHeight = Mathf.Floor(tableItem.Height * 0.5f);
		if (halfHeight * 2f != tableItem.Height)
		{
			this.ModifiersContainer.Height += 1f;
		}
	}

	public Transform AttitudeModifierPrefab;

	public AgePrimitiveLabel Title;

	public AgeTransform ModifiersContainer;

	private AgeTransform.RefreshTableItem<StaticString> refreshModifierNameDelegate;
}
