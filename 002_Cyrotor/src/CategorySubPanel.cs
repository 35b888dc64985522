using Cyrotor;
using UnityEngine;

/// <summary>
/// The base of the sub-panels that a FilteredSubPanelsContainer holds, one per category: the
/// container gives each its category, itself (the parent) and the client told of the player's
/// selection; the sub-panel finds the filter toggle of its category in the parent's filter bar
/// (to show how many items it lists).
/// </summary>
public class CategorySubPanel : GuiPanel
{
	protected StaticString category;

	protected FilteredSubPanelsContainer parent;

	protected GameObject selectionClient;

	protected FilterToggle correspondingFilter;

	/// <summary>
	/// The category the sub-panel shows; the derived panels choose their line prefabs from it.
	/// </summary>
	public virtual StaticString Category
	{
		get
		{
			return this.category;
		}
		set
		{
			this.category = value;
		}
	}

	public void SetContent(StaticString category, FilteredSubPanelsContainer parent, GameObject selectionClient)
	{
		this.parent = parent;
		this.selectionClient = selectionClient;
		this.correspondingFilter = null;
		if (parent != null && parent.FilterTogglesContainer != null)
		{
			this.correspondingFilter = parent.FilterTogglesContainer.FilterToggles.Find((FilterToggle filter) => filter.Category == category);
		}
		this.Category = category;
	}

	public void UnsetContent()
	{
		this.Category = StaticString.Empty;
		this.correspondingFilter = null;
		this.selectionClient = null;
		this.parent = null;
	}
}
