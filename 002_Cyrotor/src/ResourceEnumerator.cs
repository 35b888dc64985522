/*
 * Lists the resource definitions of one ResourceType as a table of stock widgets bound to an
 * empire. OnLoad loads all definitions from the database. RefreshContent filters them by type,
 * unbinds the current stock widgets, reserves one row per match and fills each row through
 * RefreshResourceStock, which binds, fills and sizes it. Changing ResourceType recomputes the row
 * width so that a fixed number of rows fits per line. The empire's interior department is watched
 * so that city changes refresh every stock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Path;

public class ResourceEnumerator : GuiPlayerControllerPanel
{
    #region Constants

    /// <summary>
    /// Six rows per line for Strategic, five for every other type.
    /// </summary>
    private const int StrategicResourcesPerLine = 6;

    private const int LuxuryResourcesPerLine = 5;

    #endregion

    #region Editor Fields

    public AgeTransform ResourcesTable;

    public Transform ResourceStockPrefab;

    public AgePrimitiveLabel NoResourceDiscoveredLabel;

    #endregion

    #region Private variables

    private ResourceDefinition[] resourceDefinitions;

    private ResourceDefinition.Type resourceType;

    private DepartmentOfTheInterior departmentOfTheInterior;

    private List<ResourceDefinition> filteredResources;

    private AgeTransform.RefreshTableItem<ResourceDefinition> refreshDelegate;

    private float resourceGuiStockWidth;

    #endregion

    #region Public properties

    public ResourceDefinition.Type ResourceType
    {
        get
        {
            return this.resourceType;
        }

        // The width is recomputed only when the type actually changes, using the table's current
        // width and spacing.
        set
        {
            if (this.resourceType != value)
            {
                this.resourceType = value;

                this.ComputeResourceGuiStockWidth();
            }
        }
    }

    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            return this.departmentOfTheInterior;
        }

        set
        {

            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
            }

            this.departmentOfTheInterior = value;
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
            }
        }
    }
    #endregion

    /// <summary>
    /// Existing stock rows are rebound to the new empire; they are redrawn at once only while
    /// visible.
    /// </summary>
    public override void Bind(Empire empire)
    {
        base.Bind(empire);

        this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();

        List<ResourceGuiStock> children = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < children.Count; ++i)
        {
            children[i].Bind(empire);
        }

        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Does nothing until OnLoad has created the list and an empire is bound. Stocks are unbound
    /// before rows are reserved because the count of rows may change.
    /// </summary>
    public override void RefreshContent()
    {
        if (this.Empire != null && this.filteredResources != null)
        {
            this.filteredResources.Clear();
            if (this.resourceDefinitions != null && this.resourceDefinitions.Length > 0)
            {
                for (int iRD = 0; iRD < this.resourceDefinitions.Length; ++iRD)
                {
                    ResourceDefinition resourceDefinition = this.resourceDefinitions[iRD];
                    if (resourceDefinition.ResourceType == this.ResourceType)
                    {
                        bool match = true;

                        if (match)
                        {
                            this.filteredResources.Add(resourceDefinition);
                        }
                    }
                }

                // The count may change, need to unbind.
                this.UnbindResourceGuiStocks();

                this.ResourcesTable.ReserveChildren(this.filteredResources.Count, this.ResourceStockPrefab, "Item");
                this.ResourcesTable.RefreshChildrenIList(this.filteredResources, this.refreshDelegate, true);

                this.ShowMessageIfNoResource();
            }
        }
    }

    /// <summary>
    /// base.Unbind runs only when an empire is bound; the stocks and the interior department
    /// subscription are released either way.
    /// </summary>
    public override void Unbind()
    {
        this.UnbindResourceGuiStocks();

        this.DepartmentOfTheInterior = null;

        if (this.Empire != null)
        {
            base.Unbind();
        }
    }

    /// <summary>
    /// Example: a width of 100 at scale 2 becomes 200. Recomputing the width after a type change
    /// replaces this scaled value.
    /// </summary>
    protected void OnApplyHighDefinition(float scale)
    {
        this.resourceGuiStockWidth *= scale;
    }

    #region Unity messages

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Every show rebuilds the list.
        this.RefreshContent();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.Unbind();
        this.ResourcesTable.DestroyAllChildren();
        // Empties the list, which OnLoad created, so the next game refills it.
        this.filteredResources.Clear();

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // Definitions are read once here and filtered on each refresh.
        this.refreshDelegate = this.RefreshResourceStock;

        IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>();
        this.resourceDefinitions = database.GetValues();

        this.filteredResources = new List<ResourceDefinition>();
    }

    protected override void OnUnload()
    {
        this.filteredResources.Clear();
        this.filteredResources = null;
        this.resourceDefinitions = null;
        this.refreshDelegate = null;

        base.OnUnload();
    }

    #endregion

    #region private Methods

    /// <summary>
    /// Example: table width 600, spacing 10. Strategic gives (600 - 10*5) / 6 ≈ 91.67, and any
    /// other type gives (600 - 10*4) / 5 = 112. RefreshResourceStock floors the result.
    /// </summary>
    private void ComputeResourceGuiStockWidth()
    {
        if (this.resourceType == ResourceDefinition.Type.Strategic)
        {
            this.resourceGuiStockWidth = (this.ResourcesTable.Width - this.ResourcesTable.HorizontalSpacing * (ResourceEnumerator.StrategicResourcesPerLine - 1)) / ResourceEnumerator.StrategicResourcesPerLine;
        }
        else
        {
            this.resourceGuiStockWidth = (this.ResourcesTable.Width - this.ResourcesTable.HorizontalSpacing * (ResourceEnumerator.LuxuryResourcesPerLine - 1)) / ResourceEnumerator.LuxuryResourcesPerLine;
        }
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// A city change can alter stock values, so each row refreshes itself without rebuilding the
    /// table. This is skipped while hidden.
    /// </summary>
    private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.IsVisible)
        {
            List<ResourceGuiStock> children = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
            for (int i = 0; i < children.Count; ++i)
            {
                children[i].RefreshContent();
            }
        }
    }

    /// <summary>
    /// Binding comes before SetContent and RefreshContent so that the content is computed for the
    /// current empire. The floored width keeps whole pixels, e.g. 91.67 becomes 91.
    /// </summary>
    private void RefreshResourceStock(AgeTransform tableitem, ResourceDefinition definition, int index)
    {
        if (this.Empire == null)
        {
            return;
        }

        ResourceGuiStock resourceGuiStock = tableitem.GetComponent<ResourceGuiStock>();
        if (resourceGuiStock != null)
        {
            resourceGuiStock.Bind(this.Empire);
            resourceGuiStock.SetContent(definition);
            resourceGuiStock.RefreshContent();

            // Change the anchor because this does not work well with the table as an anchor.
            resourceGuiStock.AgeTransform.AgeTooltip.Anchor = this.ResourcesTable;
            resourceGuiStock.AgeTransform.Width = Mathf.Floor(this.resourceGuiStockWidth);
        }
    }

    /// <summary>
    /// Content is unset before each stock is unbound.
    /// </summary>
    private void UnbindResourceGuiStocks()
    {
        List<ResourceGuiStock> children = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < children.Count; ++i)
        {
            children[i].UnsetContent();
            children[i].Unbind();
        }
    }

    /// <summary>
    /// The label shows when every stock is Hidden, and also when the table has no rows at all.
    /// </summary>
    private void ShowMessageIfNoResource()
    {
        bool noResource = true;
        List<ResourceGuiStock> children = this.ResourcesTable.GetChildren<ResourceGuiStock>(true);
        for (int i = 0; i < children.Count; ++i)
        {
            if (!children[i].Hidden)
            {
                noResource = false;
            }
        }

        this.NoResourceDiscoveredLabel.AgeTransform.Visible = noResource;
    }

    #endregion
}
