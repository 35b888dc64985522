/*
 * Lists an empire's sellable stocks in a table and keeps one selected row: either resources of one
 * type (strategic or luxury) or vault boosters stacked by definition. The Category setter chooses
 * the row prefab, resource type and table spacing. Bind sets the empire, whose treasury and
 * education agencies raise events that call RefreshContent while the panel is visible.
 * RefreshContent rebuilds the data list, reserves and fills table rows through a refresh delegate,
 * then restores the previous selection or clears it. OnLoad must have run first, because it
 * creates the lists and delegates that RefreshContent uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
/// <summary>
/// Category must be set before the first refresh, since it supplies the prefab that ReserveChildren
/// instantiates rows from.
/// </summary>
public class SalablesListPanel : CategorySubPanel
{
	public UnityEngine.Transform SalableResourceStockPrefab;
	public UnityEngine.Transform SalableBoosterStockPrefab;
	public AgeTransform SalableStocksTable;
	/// <summary>
	/// Null until Category receives one of the three known values; every row reserved in
	/// RefreshContent comes from it.
	/// </summary>
	private UnityEngine.Transform salableStockPrefab;
	/// <summary>
	/// Created in OnLoad and emptied and refilled on each resource refresh, so it holds only
	/// definitions of the current ResourceType.
	/// </summary>
	private List<ResourceDefinition> filteredResources;
	/// <summary>
	/// Replaced with the education department's list on each booster refresh; it is read only
	/// during that refresh.
	/// </summary>
	private List<VaultItem> vaultBoosters;
	/// <summary>
	/// Holds one entry per booster definition name, sorted by name, and is rebuilt from scratch on
	/// every booster refresh.
	/// </summary>
	private List<GuiStackedBooster> stackedBoosters;
	private Empire empire;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private DepartmentOfEducation departmentOfEducation;
	/// <summary>
	/// Built once in OnLoad so RefreshChildrenIList gets the same delegate instance on every
	/// refresh.
	/// </summary>
	private AgeTransform.RefreshTableItem<ResourceDefinition> refreshSalableResourceStockDelegate;
	private AgeTransform.RefreshTableItem<GuiStackedBooster> refreshSalableBoosterStockDelegate;
	public override StaticString Category
	{
		get
		{
			return this.category;
		}
		// Any value other than the three below stores the category but leaves prefab, type and
		// spacing as they were. The Booster branch sets ResourceType too, but the booster path of
		// RefreshContent never filters on it.
		set
		{
			this.category = value;
			if (this.category == "Strategic")
			{
				this.salableStockPrefab = this.SalableResourceStockPrefab;
				this.ResourceType = ResourceDefinition.Type.Strategic;
				this.SalableStocksTable.HorizontalMargin = 4f;
				this.SalableStocksTable.HorizontalSpacing = 10f;
			}
			else if (this.category == "Luxury")
			{
				this.salableStockPrefab = this.SalableResourceStockPrefab;
				this.ResourceType = ResourceDefinition.Type.Luxury;
				this.SalableStocksTable.HorizontalMargin = 6f;
				this.SalableStocksTable.HorizontalSpacing = 24f;
			}
			else if (this.category == "Booster")
			{
				this.salableStockPrefab = this.SalableBoosterStockPrefab;
				this.SalableStocksTable.HorizontalMargin = 6f;
				this.SalableStocksTable.HorizontalSpacing = 24f;
				this.ResourceType = ResourceDefinition.Type.Common;
			}
		}
	}
	public ResourceDefinition SelectedResourceDefinition { get; private set; }
	public BoosterDefinition SelectedBoosterDefinition { get; private set; }
	public Empire Empire
	{
		get
		{
			return this.empire;
		}
		// The old empire's departments are detached first so their event handlers are removed;
		// assigning null only detaches.
		private set
		{
			if (this.empire != null)
			{
				this.DepartmentOfEducation = null;
				this.DepartmentOfTheTreasury = null;
			}
			this.empire = value;
			if (this.empire != null)
			{
				this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
				this.DepartmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
			}
		}
	}
	public ResourceDefinition.Type ResourceType { get; set; }

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		// The handler is removed from the previous department before the new one is stored, so at
		// most one subscription exists per assignment.
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange -= new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += new EventHandler<ResourcePropertyChangeEventArgs>(this.DepartmentOfTheTreasury_ResourcePropertyChange);
			}
		}
	}
	private DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		// Same detach-then-attach pattern as the treasury, for vault item changes.
		set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.VaultItemsCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfEducation_VaultItemsCollectionChange);
			}
		}
	}
	public void Bind(Empire empire)
	{
		this.Empire = empire;
	}
	/// <summary>
	/// Rows are unbound through the component that matches the current category, then the empire is
	/// cleared, which unsubscribes both department handlers.
	/// </summary>
	public void Unbind()
	{
		if (this.Category == "Booster")
		{
			for (int i = 0; i < this.SalableStocksTable.GetChildren().Count; i++)
			{
				this.SalableStocksTable.GetChildren()[i].GetComponent<SalableBoosterStock>().Unbind();
			}
		}
		else
		{
			for (int j = 0; j < this.SalableStocksTable.GetChildren().Count; j++)
			{
				this.SalableStocksTable.GetChildren()[j].GetComponent<SalableResourceStock>().Unbind();
			}
		}
		this.Empire = null;
		this.parent = null;
	}
	/// <summary>
	/// Booster refresh groups vault items into stacks; resource refresh filters all resource
	/// definitions by ResourceType. Both end by reselecting or clearing, which also notifies the
	/// selection client.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Category == "Booster")
		{
			IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
			Diagnostics.Assert(database != null, "Could not find the BoosterDefinition database.");
			this.stackedBoosters.Clear();
			this.vaultBoosters = this.DepartmentOfEducation.GetVaultItems<BoosterDefinition>();
			for (int i = 0; i < this.vaultBoosters.Count; i++)
			{
				BoosterDefinition boosterDefinition = this.vaultBoosters[i].Constructible as BoosterDefinition;
				// Vault items whose constructible is not a BoosterDefinition, and boosters marked
				// Unsalable, get no row.
				if (!(boosterDefinition == null) && !boosterDefinition.Unsalable)
				{
					// Boosters are stacked by definition name, so only vault items of the same
					// definition share one row.
					GuiStackedBooster guiStackedBooster = this.stackedBoosters.Find((GuiStackedBooster booster) => booster.BoosterDefinition.Name == boosterDefinition.Name);
					if (guiStackedBooster == null)
					{
						guiStackedBooster = new GuiStackedBooster(boosterDefinition);
						this.stackedBoosters.Add(guiStackedBooster);
					}
					guiStackedBooster.AddVaultBooster(this.vaultBoosters[i]);
				}
			}
			// Sorting by name keeps row order independent of the order items were added to the
			// vault.
			this.stackedBoosters.Sort((GuiStackedBooster left, GuiStackedBooster right) => left.BoosterDefinition.Name.CompareTo(right.BoosterDefinition.Name));
			this.SalableStocksTable.ReserveChildren(this.stackedBoosters.Count, this.salableStockPrefab, "Item");
			this.SalableStocksTable.RefreshChildrenIList<GuiStackedBooster>(this.stackedBoosters, this.refreshSalableBoosterStockDelegate, true, false);
			// A stored selection is only kept if its row still has stock; see
			// TryReselectBoosterStock.
			if (this.SelectedBoosterDefinition != null)
			{
				this.TryReselectBoosterStock();
			}
			else
			{
				this.OnToggleSalableBoosterStock(null);
			}
		}
		else
		{
			IDatabase<ResourceDefinition> resourceDefinitionDatabase = Databases.GetDatabase<ResourceDefinition>(false);
			Diagnostics.Assert(resourceDefinitionDatabase != null, "Could not find the ResourceDefinition database.");
			ResourceDefinition[] values = resourceDefinitionDatabase.GetValues();
			Diagnostics.Assert(this.filteredResources != null);
			this.filteredResources.Clear();
			if (values != null && values.Length > 0)
			{
				for (int j = 0; j < values.Length; j++)
				{
					ResourceDefinition resourceDefinition = values[j];
					Diagnostics.Assert(resourceDefinition != null);
					// For example, with Category "Luxury" only definitions whose ResourceType is
					// Luxury are kept.
					if (resourceDefinition.ResourceType == this.ResourceType)
					{
						this.filteredResources.Add(resourceDefinition);
					}
				}
				// When the database returns no values, the table is neither reserved nor
				// refreshed, so the previous rows stay as they were.
				this.SalableStocksTable.ReserveChildren(this.filteredResources.Count, this.salableStockPrefab, "Item");
				this.SalableStocksTable.RefreshChildrenIList<ResourceDefinition>(this.filteredResources, this.refreshSalableResourceStockDelegate, true, false);
			}
			if (this.SelectedResourceDefinition != null)
			{
				this.TryReselectResourceStock();
			}
			else
			{
				this.OnToggleSalableResourceStock(null);
			}
		}
	}
	/// <summary>
	/// A null row, or a row whose toggle is off, clears the selection; EnforceRadio then sets every
	/// row's toggle to match. A non-null row sends OnToggleResourceStock even when it was toggled
	/// off, and messages go out only while the panel is visible.
	/// </summary>
	public void OnToggleSalableResourceStock(SalableResourceStock salableResourceStock)
	{
		if (salableResourceStock != null && salableResourceStock.SelectionToggle.State)
		{
			this.SelectedResourceDefinition = salableResourceStock.ResourceDefinition;
		}
		else
		{
			this.SelectedResourceDefinition = null;
		}
		this.EnforceRadio();
		if (base.IsVisible && this.selectionClient != null)
		{
			if (salableResourceStock != null)
			{
				this.selectionClient.SendMessage("OnToggleResourceStock", salableResourceStock);
			}
			else
			{
				this.selectionClient.SendMessage("OnToggleResourceStockOff");
			}
		}
	}
	/// <summary>
	/// Booster counterpart of OnToggleSalableResourceStock, with the same clearing and messaging
	/// rules.
	/// </summary>
	public void OnToggleSalableBoosterStock(SalableBoosterStock salableBoosterStock)
	{
		if (salableBoosterStock != null && salableBoosterStock.SelectionToggle.State)
		{
			this.SelectedBoosterDefinition = salableBoosterStock.BoosterDefinition;
		}
		else
		{
			this.SelectedBoosterDefinition = null;
		}
		this.EnforceRadio();
		if (base.IsVisible && this.selectionClient != null)
		{
			if (salableBoosterStock != null)
			{
				this.selectionClient.SendMessage("OnToggleBoosterStock", salableBoosterStock);
			}
			else
			{
				this.selectionClient.SendMessage("OnToggleBoosterStockOff");
			}
		}
	}
	/// <summary>
	/// Creates the delegates and lists; RefreshContent and OnUnload dereference them, so loading
	/// must precede both.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshSalableResourceStockDelegate = new AgeTransform.RefreshTableItem<ResourceDefinition>(this.RefreshSalableResourceStock);
		this.refreshSalableBoosterStockDelegate = new AgeTransform.RefreshTableItem<GuiStackedBooster>(this.RefreshSalableBoosterStock);
		this.filteredResources = new List<ResourceDefinition>();
		this.stackedBoosters = new List<GuiStackedBooster>();
		yield break;
	}
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		yield break;
	}
	/// <summary>
	/// Each show rebuilds the table, so stock values are current when the panel appears.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}
	/// <summary>
	/// The selection is cleared before base.OnHide runs, so the panel hides with no row selected.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		if (this.Category == "Booster")
		{
			this.OnToggleSalableBoosterStock(null);
		}
		else
		{
			this.OnToggleSalableResourceStock(null);
		}
		yield return base.OnHide(instant);
		yield break;
	}
	/// <summary>
	/// After this the lists are null, so RefreshContent would throw until OnLoad runs again.
	/// </summary>
	protected override void OnUnload()
	{
		this.stackedBoosters.Clear();
		this.stackedBoosters = null;
		this.filteredResources.Clear();
		this.filteredResources = null;
		this.SalableStocksTable.DestroyAllChildren();
		this.refreshSalableResourceStockDelegate = null;
		this.refreshSalableBoosterStockDelegate = null;
		base.OnUnload();
	}
	protected override void OnUnloadGame(IGame game)
	{
		this.SalableStocksTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}
	/// <summary>
	/// Definitions are compared by reference. With a null selection every row's toggle is turned
	/// off. Every child must carry the component type for the current category.
	/// </summary>
	private void EnforceRadio()
	{
		if (this.Category == "Booster")
		{
			for (int i = 0; i < this.SalableStocksTable.GetChildren().Count; i++)
			{
				SalableBoosterStock boosterStock = this.SalableStocksTable.GetChildren()[i].GetComponent<SalableBoosterStock>();
				boosterStock.SelectionToggle.State = (boosterStock.BoosterDefinition == this.SelectedBoosterDefinition);
			}
		}
		else
		{
			for (int j = 0; j < this.SalableStocksTable.GetChildren().Count; j++)
			{
				SalableResourceStock resourceStock = this.SalableStocksTable.GetChildren()[j].GetComponent<SalableResourceStock>();
				resourceStock.SelectionToggle.State = (resourceStock.ResourceDefinition == this.SelectedResourceDefinition);
			}
		}
	}
	/// <summary>
	/// Refreshes only if a visible row shows a resource with the same name as the changed one; for
	/// example, a strategic change while the Luxury tab is shown is ignored.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			SalableResourceStock[] componentsInChildren = this.SalableStocksTable.GetComponentsInChildren<SalableResourceStock>();
			SalableResourceStock salableResourceStock = componentsInChildren.FirstOrDefault((SalableResourceStock predicate) => predicate.ResourceDefinition.Name == e.ResourceDefinition.Name);
			if (salableResourceStock != null)
			{
				this.RefreshContent();
			}
		}
	}
	/// <summary>
	/// Vault changes affect only boosters, so resource tabs ignore them.
	/// </summary>
	private void DepartmentOfEducation_VaultItemsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible && this.Category == "Booster")
		{
			this.RefreshContent();
		}
	}
	/// <summary>
	/// If the stock lookup fails, an error is logged and the row is still drawn with a stock of 0.
	/// Binding the row to this panel lets its toggle call back into the toggle handlers.
	/// </summary>
	private void RefreshSalableResourceStock(AgeTransform tableitem, ResourceDefinition definition, int index)
	{
		if (this.Empire == null || this.DepartmentOfTheTreasury == null)
		{
			return;
		}
		float stockValue = 0f;
		if (!this.DepartmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, definition.Name, out stockValue, false))
		{
			Diagnostics.LogError("Can't get resource stock value (resource name: '{0}') on simulation object '{1}'.", new object[]
			{
				definition.Name,
				this.Empire.SimulationObject
			});
		}
		SalableResourceStock component = tableitem.GetComponent<SalableResourceStock>();
		Diagnostics.Assert(component != null, "The SalablesListPanel table item does not contain a SalableResourceStock component");
		component.Bind(this);
		component.RefreshContent(definition, stockValue, this.Empire);
	}
	/// <summary>
	/// Binds the row to its stack and this panel, then lets the row refresh its own content.
	/// </summary>
	private void RefreshSalableBoosterStock(AgeTransform tableitem, GuiStackedBooster guiStackedBooster, int index)
	{
		if (this.Empire == null || this.DepartmentOfEducation == null)
		{
			return;
		}
		SalableBoosterStock component = tableitem.GetComponent<SalableBoosterStock>();
		Diagnostics.Assert(component != null, "The SalablesListPanel table item does not contain a SalableBoosterStock component");
		if (component != null)
		{
			component.Bind(guiStackedBooster, this);
			component.RefreshContent();
		}
	}
	/// <summary>
	/// Reselects the row with the same definition only while its quantity is above zero. After the
	/// last unit is sold, for example, no row matches and the selection is cleared.
	/// </summary>
	private void TryReselectResourceStock()
	{
		List<SalableResourceStock> children = this.SalableStocksTable.GetChildren<SalableResourceStock>(true);
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].ResourceDefinition == this.SelectedResourceDefinition && children[i].Quantity > 0)
			{
				// The toggle is set before the call because OnToggleSalableResourceStock reads
				// SelectionToggle.State to decide whether to keep the selection.
				children[i].SelectionToggle.State = true;
				this.OnToggleSalableResourceStock(children[i]);
				return;
			}
		}
		this.OnToggleSalableResourceStock(null);
	}
	/// <summary>
	/// Same rule for boosters: the stored definition is kept only if its stack still has a positive
	/// quantity.
	/// </summary>
	private void TryReselectBoosterStock()
	{
		List<SalableBoosterStock> children = this.SalableStocksTable.GetChildren<SalableBoosterStock>(true);
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].BoosterDefinition == this.SelectedBoosterDefinition && children[i].Quantity > 0)
			{
				children[i].SelectionToggle.State = true;
				this.OnToggleSalableBoosterStock(children[i]);
				return;
			}
		}
		this.OnToggleSalableBoosterStock(null);
	}
}
