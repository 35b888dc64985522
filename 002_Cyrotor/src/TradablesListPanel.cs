/*
 * Lists the marketplace tradables of one category as selectable table lines for a single empire.
 * Bind hooks the treasury and the marketplace through property setters that drop the old handler
 * before adding the new one. Their change events then flag a refresh while the panel is visible.
 * RefreshContent rebuilds the list from every marketplace category whose SubCategory equals
 * Category. It drops entries this empire is excluded from or cannot trade, then fills, sorts and
 * sizes the table and restores or clears the selection. The selection is one tradable, mirrored
 * across all toggles and forwarded to selectionClient.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TradablesListPanel : CategorySubPanel
{
	public Transform TradableResourceLinePrefab;

	public Transform TradableBoosterLinePrefab;

	public Transform TradableUnitLinePrefab;

	public SortButtonsContainer SortsContainer;

	public AgeTransform TradablesTable;

	public AgeControlScrollView TradablesTableScrollView;

	public AgeTransform TradablesTableScrollViewBackground;

	private Transform tradableLinePrefab;

	private List<ITradable> tradables;

	private Empire empire;

	private ITradeManagementService marketplace;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private AgeTransform.RefreshTableItem<ITradable> refreshTradableLineDelegate;

	public override StaticString Category
	{
		get
		{
			return this.category;
		}
		set
		{
			// A previous category's sort setup is removed first, so assigning null or empty leaves
			// the sort container with no content.
			if (!StaticString.IsNullOrEmpty(this.category))
			{
				this.category = StaticString.Empty;
				SortsContainer.UnsetContent();
			}
			this.category = value;
			if (StaticString.IsNullOrEmpty(this.category))
			{
				return;
			}
			// Picks the line prefab used by RefreshContent and the sort buttons; for any other
			// category name the prefab chosen by an earlier category is kept.
			if (this.category == "Strategic" || this.category == "Luxury")
			{
				tradableLinePrefab = TradableResourceLinePrefab;
			}
			else if (this.category == "Booster")
			{
				tradableLinePrefab = TradableBoosterLinePrefab;
			}
			else if (this.category == "Unit" || this.category == "Hero")
			{
				tradableLinePrefab = TradableUnitLinePrefab;
			}
			SortsContainer.SetContent(tradableLinePrefab, "Marketplace", null);
		}
	}

	public Tradable SelectedTradable { get; private set; }

	private ITradeManagementService Marketplace
	{
		get
		{
			return this.marketplace;
		}
		set
		{
			if (this.marketplace != null)
			{
				this.marketplace.CollectionChange -= this.Marketplace_CollectionChanged;
			}
			this.marketplace = value;
			if (this.marketplace != null)
			{
				this.marketplace.CollectionChange += this.Marketplace_CollectionChanged;
				// Calling the handler with null arguments skips its category filter, so a newly
				// attached marketplace always leads to a refresh or a list update.
				this.Marketplace_CollectionChanged(null, null);
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
	}

	public void Bind(Empire empire)
	{
		this.empire = empire;
		this.DepartmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		this.Marketplace = base.Game.Services.GetService<ITradeManagementService>();
		// Bind must run before RefreshContent, which reads empire and Marketplace when it rebuilds
		// the list.
		base.NeedRefresh = true;
	}

	public void Unbind()
	{
		// Lines are unbound while the table still holds them, before the sources they were bound
		// to are detached.
		this.UnbindTradableLines();
		this.DepartmentOfTheTreasury = null;
		this.Marketplace = null;
		this.empire = null;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Every existing line is unbound before the table is rebound, because RefreshTradableLine
		// binds each reused child again through refreshTradableLineDelegate.
		this.UnbindTradableLines();
		this.UpdateTradablesList();
		this.TradablesTable.ReserveChildren(this.tradables.Count, this.tradableLinePrefab, "TradableLine");
		this.TradablesTable.RefreshChildrenIList(this.tradables, this.refreshTradableLineDelegate, true, false);
		SortedLinesTable sortedLinesTable = this.TradablesTable.GetComponent<SortedLinesTable>();
		if (sortedLinesTable != null)
		{
			sortedLinesTable.SortLines();
		}
		List<TradableLine> children = this.TradablesTable.GetChildren<TradableLine>(true);
		this.TradablesTable.Height = 0f;
		if (children.Count > 0)
		{
			// Height is one child's height plus margin and spacing, times the tradable count. For
			// example, a height of 30 with margin 2 and spacing 4 gives 36, and 10 tradables give
			// 360.
			float lineHeight = children[0].AgeTransform.Height + this.TradablesTable.VerticalMargin + this.TradablesTable.VerticalSpacing;
			this.TradablesTable.Height = lineHeight * this.tradables.Count;
		}
		this.TradablesTable.ArrangeChildren();
		this.TradablesTableScrollView.OnPositionRecomputed();
		if (this.SelectedTradable != null)
		{
			this.TryReselectTradableLine();
		}
		else
		{
			this.OnToggleLine(null);
		}
	}

	public void OnToggleLine(TradableLine tradableLine)
	{
		// The selection is set only when the given line's toggle is on; a null line or a toggle
		// turned off clears it.
		if (tradableLine != null && tradableLine.SelectionToggle.State)
		{
			this.SelectedTradable = tradableLine.Tradable;
		}
		else
		{
			this.SelectedTradable = null;
		}
		this.EnforceRadio();
		// The client gets OnToggleLine with the line, or OnToggleLineOff when no line is given,
		// but only while the panel is visible.
		if (base.IsVisible && this.selectionClient != null)
		{
			if (tradableLine != null)
			{
				this.selectionClient.SendMessage("OnToggleLine", tradableLine);
			}
			else
			{
				this.selectionClient.SendMessage("OnToggleLineOff");
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		// The delegate is created once here and reused by every RefreshContent call.
		this.refreshTradableLineDelegate = new AgeTransform.RefreshTableItem<ITradable>(this.RefreshTradableLine);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Pending refreshes are cancelled and the selection is cleared before the base hide runs.
		base.NeedRefresh = false;
		this.OnToggleLine(null);
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.TradablesTableScrollViewBackground.AttachBottom = false;
		this.TradablesTableScrollViewBackground.AttachBottom = true;
		base.NeedRefresh = true;
		yield break;
	}

	protected override void OnUnload()
	{
		this.refreshTradableLineDelegate = null;
		base.OnUnload();
	}

	private void EnforceRadio()
	{
		// Every child is expected to carry a TradableLine; with no selection, every toggle is
		// switched off.
		for (int i = 0; i < this.TradablesTable.GetChildren().Count; i++)
		{
			TradableLine tradableLine = this.TradablesTable.GetChildren()[i].GetComponent<TradableLine>();
			tradableLine.SelectionToggle.State = (tradableLine.Tradable == this.SelectedTradable);
		}
	}

	private void Marketplace_CollectionChanged(object sender, TradableCollectionChangeEventArgs e)
	{
		// Only events that name a category are filtered. An unknown category is logged and
		// ignored, and one from another sub-category is ignored as well.
		if (e != null && e.TradableCategory != null)
		{
			IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>(false);
			Diagnostics.Assert(database != null, "Could not retrieve the database of TradableCategoryDefinition");
			TradableCategoryDefinition tradableCategoryDefinition = database.FirstOrDefault((TradableCategoryDefinition definition) => definition.Name == e.TradableCategory);
			if (tradableCategoryDefinition == null)
			{
				Diagnostics.LogError("Could not find a TradableCategoryDefinition for {0} in the database", new object[]
				{
					e.TradableCategory
				});
				return;
			}
			if (tradableCategoryDefinition.SubCategory != this.Category)
			{
				return;
			}
		}
		if (base.IsVisible)
		{
			base.NeedRefresh = true;
		}
		else if (this.correspondingFilter.AgeTransform.Visible)
		{
			this.UpdateTradablesList();
		}
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Only a BankAccount change refreshes the panel, and only while it is visible.
		if (base.IsVisible && e.ResourcePropertyName == SimulationProperties.BankAccount)
		{
			base.NeedRefresh = true;
		}
	}

	private void RefreshTradableLine(AgeTransform tableitem, ITradable tradable, int index)
	{
		TradableLine tradableLine = tableitem.GetComponent<TradableLine>();
		if (tradableLine == null)
		{
			Diagnostics.LogError("In the TradableListPanel {0}, trying to refresh a table item that is not a TradableLine", new object[]
			{
				this.Category
			});
			return;
		}
		tradableLine.Bind(tradable, this.empire, this);
		tradableLine.RefreshContent();
	}

	private void TryReselectTradableLine()
	{
		List<TradableLine> children = this.TradablesTable.GetChildren<TradableLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			// A line is reselected only when its quantity, cut to an integer, is above zero, so a
			// quantity of 0.5 counts as sold out and the selection is cleared.
			if (children[i].Tradable == this.SelectedTradable && (int)children[i].Tradable.Quantity > 0)
			{
				children[i].SelectionToggle.State = true;
				this.OnToggleLine(children[i]);
				return;
			}
		}
		this.OnToggleLine(null);
	}

	private void UnbindTradableLines()
	{
		for (int i = 0; i < this.TradablesTable.GetChildren().Count; i++)
		{
			this.TradablesTable.GetChildren()[i].GetComponent<TradableLine>().Unbind();
		}
	}

	private void UpdateTradablesList()
	{
		// A fresh list is built on each call by concatenating the tradables of every category that
		// belongs to this panel's sub-category.
		this.tradables = new List<ITradable>();
		List<TradableCategoryDefinition> list;
		this.Marketplace.TryGetTradableCategories(out list);
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].SubCategory == this.Category)
			{
				List<ITradable> collection;
				this.Marketplace.TryGetTradables(list[i].Name, out collection);
				this.tradables.AddRange(collection);
			}
		}
		this.RemoveOtherEmpiresExclusiveLines();
		this.UpdateTradablesValidity();
		// The filter label counts only tradables with a quantity of at least one, although entries
		// below one stay in the list.
		this.correspondingFilter.RefreshLabel(this.tradables.Where((ITradable tradable) => tradable.Quantity >= 1f).Count<ITradable>(), true);
	}

	private void RemoveOtherEmpiresExclusiveLines()
	{
		// An empire with index 3 gives bit 8, and any tradable whose EmpireExclusionBits has that
		// bit set is removed. Walking backwards keeps the remaining indices valid across RemoveAt.
		int empireBit = 1 << this.empire.Index;
		for (int i = this.tradables.Count - 1; i >= 0; i--)
		{
			if ((this.tradables[i].EmpireExclusionBits & empireBit) != 0)
			{
				this.tradables.RemoveAt(i);
			}
		}
	}

	private void UpdateTradablesValidity()
	{
		// Tradables that IsTradableValid rejects for this empire are removed, walking backwards
		// for the same index reason.
		for (int i = this.tradables.Count - 1; i >= 0; i--)
		{
			if (!this.tradables[i].IsTradableValid(this.empire))
			{
				this.tradables.RemoveAt(i);
			}
		}
	}
}
