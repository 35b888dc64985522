/*
 * Shows one faction trait as a sortable menu row. RefreshContent stores the trait plus a client
 * object and message name, then fills the name, level, cost and tooltip fields from the trait.
 * Name, Level and Cost read through the stored trait, so they only work after RefreshContent has
 * run. TraitLevel gives the level a sort order, and OnClickLineCB reports the row back to the
 * stored client.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class MenuCustomTraitLine : SortedLine
{
	public GuiFactionTrait GuiFactionTrait { get; private set; }

	public AgeControlButton SelectionButton;
	public AgePrimitiveLabel NameLabel;
	public AgePrimitiveLabel LevelLabel;
	public AgeTransform LevelGroup;
	public AgePrimitiveLabel CostLabel;

	public string Name
	{
		get { return this.GuiFactionTrait.IconAndTitle; }
	}
	/// <summary>
	/// Packs the trait's current and maximum level into one value that can be compared.
	/// </summary>
	public MenuCustomTraitLine.TraitLevel Level
	{
		get { return new MenuCustomTraitLine.TraitLevel(this.GuiFactionTrait.Level, this.GuiFactionTrait.MaxLevel); }
	}
	public int Cost
	{
		get { return this.GuiFactionTrait.Cost; }
	}

	public struct TraitLevel : IComparable, IComparable<MenuCustomTraitLine.TraitLevel>
	{
		public TraitLevel(int level, int maxLevel)
		{
			this.level = level;
			this.maxLevel = maxLevel;
		}

		/// <summary>
		/// Orders by maximum level first and uses the current level only to break ties, so (3 of 5)
		/// sorts after (4 of 4) because 5 &gt; 4.
		/// </summary>
		public int CompareTo(MenuCustomTraitLine.TraitLevel other)
		{
			if (this.maxLevel != other.maxLevel)
			{
				return this.maxLevel.CompareTo(other.maxLevel);
			}
			return this.level.CompareTo(other.level);
		}
		/// <summary>
		/// The cast means obj must be a boxed TraitLevel.
		/// </summary>
		public int CompareTo(object obj)
		{
			return this.CompareTo((MenuCustomTraitLine.TraitLevel)obj);
		}
		private int level;
		private int maxLevel;
	}

	public void RefreshContent(
		GuiFactionTrait guiFactionTrait,
		StaticString relatedAffinity,
		GameObject client,
		string callback
	)
	{
		this.GuiFactionTrait = guiFactionTrait;
		this.client = client;
		this.callback = callback;

		// Content
		NameLabel.Text = Name;
		// A trait at level 2 of 3 shows "2/3", and a trait at level 0 or below shows "-".
		if (this.GuiFactionTrait.Level > 0)
		{
			LevelLabel.Text = GuiFormater.FormatGui(this.GuiFactionTrait.Level)
				+ "/"
				+ GuiFormater.FormatGui(this.GuiFactionTrait.MaxLevel);
			// Rows whose level group has no tooltip just skip the tooltip text.
			if(LevelGroup.AgeTooltip != null)
			  LevelGroup.AgeTooltip.Content = "%CustomTraitLevelDescription";
		}
		else
		{
			LevelLabel.Text = "-";
			if (LevelGroup.AgeTooltip != null)
				LevelGroup.AgeTooltip.Content = "%CustomTraitNoLevelDescription";
		}
		// Positive and negative costs get different colour tags closed by #REVERT#, and a zero
		// cost leaves the label blank.
		if (Cost > 0)
		{
			CostLabel.Text = "#4FFF4F#" + GuiFormater.FormatGui(Cost) + "#REVERT#";
		}
		else if (Cost < 0)
		{
			CostLabel.Text = "#FF4F4F#" + GuiFormater.FormatGui(Cost) + "#REVERT#";
		}
		else
		{
			CostLabel.Text = string.Empty;
		}
		this.GuiFactionTrait.GenerateTooltip(this.AgeTransform.AgeTooltip, relatedAffinity);
	}

	private void OnClickLineCB(GameObject gameObject)
	{
		// Uses the client and message name stored by the last RefreshContent call, passing this
		// row as the argument.
		this.client.SendMessage(this.callback, this);
	}

	private GameObject client;
	private string callback;
}
