/*
 * Lays out a vertical list of effect rows from effect descriptions. Initialize comes before
 * LoadEffects because it sets the refresh delegate and line-feed flag that LoadEffects uses.
 * LoadEffects can first merge combinable entries, then reserves one child per entry. The refresh
 * delegate places each row under the previous one, adding to the shared height field that finally
 * sizes the list.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class GuiEffectMapper : MonoBehaviour
{
	public AgeTransform EffectsList;

	public Transform EffectPrefab;

	public float HorizontalMargin = 8f;

	protected float height;

	protected AgeTransform.RefreshTableItem<EffectDescription> refreshEffectMapperElementDelegate;

	protected bool allowLineFeed = true;

	public List<EffectDescription> EffectDescriptionsToHighlight { get; set; }

	public Cyrotor.Unity.Gui.IGuiService GuiService { get; set; }

	public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, bool allowLineFeedFlag = true)
	{
		GuiService = guiService;
		refreshEffectMapperElementDelegate = RefreshEffectMapperElement;
		allowLineFeed = allowLineFeedFlag;
	}

	public virtual void LoadEffects(List<EffectDescription> effectMapperElements, bool optimizeEffects = true)
	{
		if (effectMapperElements != null && effectMapperElements.Count > 0)
		{
			if (optimizeEffects)
			{
				OptimizeEffects(effectMapperElements);
			}
			// Reset so the refresh delegate starts stacking rows at the top.
			height = 0f;
			EffectsList.ReserveChildren(effectMapperElements.Count, EffectPrefab, "Item");
			EffectsList.RefreshChildrenIList(effectMapperElements, refreshEffectMapperElementDelegate, true, false);
			EffectsList.Height = height;
		}
		else
		{
			UnloadEffects();
		}
	}

	/// <summary>
	/// Folds every later entry that CanBeOptimizedWith an earlier one into that entry by summing
	/// ValueFloat, reformatting Value and removing it, which changes the caller's list. Scanning j
	/// downward keeps the unvisited indices valid after RemoveAt. For example, three mergeable
	/// entries 2, 3 and 4 collapse into the first, with 9 formatted by its ValueFormat.
	/// </summary>
	public void OptimizeEffects(List<EffectDescription> effectMapperElements)
	{
		for (int i = 0; i < effectMapperElements.Count; i++)
		{
			for (int j = effectMapperElements.Count - 1; j > i; j--)
			{
				if (effectMapperElements[i].CanBeOptimizedWith(effectMapperElements[j]))
				{
					float sum = effectMapperElements[i].ValueFloat;
					float valueFloat = effectMapperElements[j].ValueFloat;
					sum += valueFloat;
					effectMapperElements[i].ValueFloat = sum;
					effectMapperElements[i].Value = sum.ToString(effectMapperElements[i].ValueFormat);
					effectMapperElements.RemoveAt(j);
				}
			}
		}
	}

	/// <summary>
	/// Rows are hidden by setting alpha to zero rather than removed, and highlighting is cleared.
	/// </summary>
	public void UnloadEffects()
	{
		EffectsList.Height = 0f;
		for (int i = 0; i < EffectsList.GetChildren().Count; i++)
		{
			EffectsList.GetChildren()[i].Alpha = 0f;
		}
		EffectDescriptionsToHighlight = null;
	}

	public void ParseTooltipEffects(GuiElement guiElement)
	{
	}

	protected virtual void RefreshEffectMapperElement(AgeTransform tableitem, EffectDescription elementDescription, int index)
	{
		tableitem.Width = EffectsList.Width;
		GuiEffectItem component = tableitem.GetComponent<GuiEffectItem>();
		tableitem.X = HorizontalMargin;
		tableitem.Width = EffectsList.Width - 2f * HorizontalMargin;
		tableitem.Y = height;
		component.SetContent(elementDescription, allowLineFeed);
		height += tableitem.Height;
		// An odd row height adds one extra unit, so a 15-high row moves the next row's Y down by
		// 16.
		float halfHeight = Mathf.Floor(tableitem.Height * 0.5f);
		if (halfHeight * 2f != tableitem.Height)
		{
			height += 1f;
		}
		// Highlighted descriptions are tinted gold, and every other row is set back to white.
		if (EffectDescriptionsToHighlight != null && EffectDescriptionsToHighlight.Contains(elementDescription))
		{
			component.Value.TintColor = GuiFormater.ColorGold;
		}
		else
		{
			component.Value.TintColor = Color.white;
		}
	}
}
