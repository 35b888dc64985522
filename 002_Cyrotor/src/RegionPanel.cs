/*
 * Displays the bound city's region: its name, the controlling empire and the ownership share, the
 * minor faction and its villages, the resources the bound empire can see, and the city's trade
 * routes. Bind attaches a city and, through the property setters, the region, empire and science
 * department. Each setter detaches its handler from the old object before attaching to the new
 * one. City, empire and collection events only raise NeedRefresh, and RefreshContent then rebuilds
 * every section. RefreshContent needs the services and table delegates that OnLoadGame creates,
 * while technology unlocks and renames redraw only their own section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Relations;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Path;

public class RegionPanel : GuiPanel
{
    #region Editor Fields

    /// <summary>
    /// Shown when no city holds the region; RefreshContent shows one of this and
    /// ControllingEmpireImage at alpha 1 and the other at alpha 0.
    /// </summary>
    public AgePrimitiveImage NoControlledEmpireImage;

    public AgePrimitiveImage ControllingEmpireImage;

    /// <summary>
    /// Both navigation buttons are hidden unless the empire has more than one city and this city is
    /// among them.
    /// </summary>
    public AgeControlButton NavigateNext;

    public AgeControlButton NavigatePrevious;

    public AgePrimitiveLabel RegionName;

    public AgeControlButton RenameButton;

    public AgePrimitiveLabel MinorFactionTitle;

    public AgePrimitiveImage MinorFactionImage;

    public AgeTransform NoMinorFactionTitle;

    public AgeTransform MinorVillagesTable;

    public Transform MinorVillageOccurencePrefab;

    public AgeTransform ResourcesTable;

    public AgeTransform NoResourcesTitle;

    public Transform ResourceOccurencePrefab;

    public AgePrimitiveLabel TradeRoutesTitleLabel;

    public TradeRoutesIncomeEnumerator TradeRoutesIncomeEnumerator;

    public AgePrimitiveLabel NoTradeRoutesLabel;

    /// <summary>
    /// Visible only while the city's ownership is below 1.
    /// </summary>
    public AgePrimitiveLabel OwnershipPercentage;

    #endregion

    #region Private properties

    private DepartmentOfScience departmentOfScience;

    private Empire empire;

    private City city;

    private Region region;

    private IEndTurnService endTurnService;

    // Refreshes an item of the minor villages table.
    private AgeTransform.RefreshTableItem<Village> updateVillageDelegate;

    // Refreshes an item of the resources table.
    private AgeTransform.RefreshTableItem<PointOfInterest> updateResourceDelegate;

    #endregion

    #region Private variables

    /// <summary>
    /// Scratch value reused across UpdateVillage calls; it holds the name of the GUI element looked
    /// up for the current village.
    /// </summary>
    private string villageStatusName = string.Empty;

    /// <summary>
    /// Captured in OnShow and updated on client state changes; when it turns false, open modal and
    /// message panels are closed.
    /// </summary>
    private bool interactionsAllowed = true;

    /// <summary>
    /// Holds the localized control tooltip template before "$Empire" is replaced.
    /// </summary>
    private string temp = string.Empty;

    #endregion

    #region Public properties

    public Region Region
    {
        get
        {
            return this.region;
        }

        // Detaching from the old region first keeps renames of a region no longer shown from
        // reaching this panel and avoids double subscription.
        private set
        {
            if (this.region != null)
            {
                this.region.UserDefinedNameChange -= this.Region_UserDefinedNameChange;
            }

            this.region = value;
            if (this.region != null)
            {
                this.region.UserDefinedNameChange += this.Region_UserDefinedNameChange;
            }
        }
    }

    public City City
    {
        get
        {
            return this.city;
        }

        // Swaps both the Refreshed and DescriptorCollectionChanged subscriptions, so changes to a
        // previously bound city stop requesting refreshes.
        private set
        {
            if (this.city != null)
            {
                this.city.Refreshed -= this.City_Refreshed;
                this.city.DescriptorCollectionChanged -= this.Collection_Refreshed;
            }
            this.city = value;
            if (this.city != null)
            {
                this.city.Refreshed += this.City_Refreshed;
                this.city.DescriptorCollectionChanged += this.Collection_Refreshed;

            }
        }
    }

    public Empire Empire
    {
        get
        {
            return this.empire;
        }

        // GuiEmpire is created and cleared only here, so it is non-null exactly while an empire is
        // bound.
        private set
        {
            if (this.empire != null)
            {
                this.empire.Refreshed -= this.Empire_Refreshed;
                this.GuiEmpire = null;
            }
            this.empire = value;
            if (this.empire != null)
            {
                this.empire.Refreshed += this.Empire_Refreshed;
                this.GuiEmpire = new GuiEmpire(this.empire);
            }
        }
    }

    public GuiEmpire GuiEmpire { get; private set; }

    private DepartmentOfScience DepartmentOfScience
    {
        get
        {
            return this.departmentOfScience;
        }

        // Subscribes to technology unlocks so the resources list can grow as technologies are
        // researched.
        set
        {
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }

            this.departmentOfScience = value;
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.endTurnService;
        }

        // Set in OnLoadGame and cleared in OnUnloadGame; the subscription drives
        // EndTurnService_GameClientStateChange.
        set
        {
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }
            this.endTurnService = value;
            if (this.endTurnService != null)
            {
                this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    private IWorldPositionningService WorldPositionningService { get; set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Rebinding first unbinds the previous city. A null argument leaves the panel unbound. Empire,
    /// science department and trade routes are bound only when the city has an empire.
    /// </summary>
    public void Bind(City city)
    {
        if (this.City != null)
        {
            this.Unbind();
        }

        if (city != null)
        {
            this.City = city;
            this.Region = this.City.Region;

            if (this.City.Empire != null)
            {
                this.Empire = this.City.Empire;
                this.DepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();

                this.TradeRoutesIncomeEnumerator.Bind(this.Empire);
            }
        }
    }

    /// <summary>
    /// Each setter assigned null removes its own event handler, so no object still raises events
    /// into this panel afterwards.
    /// </summary>
    public void Unbind()
    {
        this.TradeRoutesIncomeEnumerator.Unbind();

        this.DepartmentOfScience = null;
        this.Empire = null;
        this.Region = null;
        this.City = null;
    }

    /// <summary>
    /// Rebuilds every section in turn. When no city or region is bound, it returns early and leaves
    /// the previous widgets as they were.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        if (this.City == null || this.Region == null)
        {
            return;
        }

        // Refresh Name
        this.RefreshRegionName();

        // Refresh Controlling Empire Info
        GuiElement guiElement;

        // Hide region navigation if there is 1 or less city
        var DoI = this.Empire.GetAgency<DepartmentOfTheInterior>();
        // Example: three cities including this one show the arrows. A single city hides them and
        // tints the name with its hover color.
        var Cities = DoI.Cities;

        bool ShowNav = false;
        if (Cities != null && Cities.Count > 1 && Cities.Contains(City))
        {
            ShowNav = true;
        }
        if (!ShowNav)
        {
            this.NavigatePrevious.AgeTransform.Visible = false;
            this.NavigateNext.AgeTransform.Visible = false;
            this.RegionName.TintColor = this.RegionName.GetComponent<AgeModifierColorSwitch>().HoverColor;
        }
        else
        {
            this.NavigatePrevious.AgeTransform.Visible = true;
            this.NavigateNext.AgeTransform.Visible = true;
        }

        // A region without a city has no controller. The placeholder image then gets alpha 1 and
        // NoOverroll false, so it alone reacts to hover.
        if (this.Region.City == null)
        {
            this.NoControlledEmpireImage.AgeTransform.Alpha = 1f;
            this.ControllingEmpireImage.AgeTransform.Alpha = 0f;

            this.NoControlledEmpireImage.AgeTransform.NoOverroll = false;
            this.ControllingEmpireImage.AgeTransform.NoOverroll = true;
        }
        else
        {
            this.NoControlledEmpireImage.AgeTransform.Alpha = 0f;
            this.ControllingEmpireImage.AgeTransform.Alpha = 1f;

            this.NoControlledEmpireImage.AgeTransform.NoOverroll = true;
            this.ControllingEmpireImage.AgeTransform.NoOverroll = false;

            // The tint follows the empire that owns the region's city.
            this.ControllingEmpireImage.TintColor = this.Region.City.Empire.Color;

            // Refresh Ownership
            float ownership = this.City.GetPropertyValue(SimulationProperties.Ownership);
            // Example: an ownership of 0.75 shows the label, formatted with one decimal of
            // precision. A value of 1 hides it.
            if (ownership < 1f)
            {
                this.OwnershipPercentage.AgeTransform.Visible = true;
                this.OwnershipPercentage.Text = GuiFormater.FormatGui(ownership, true, false, false, DecimalPrecision.One);
            }
            else
            {
                this.OwnershipPercentage.AgeTransform.Visible = false;
            }

            // The logo is taken from the GuiEmpire built for the bound Empire.
            this.ControllingEmpireImage.Image = this.GuiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, this.Empire);

            var service = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
            Diagnostics.Assert(service != null);
            // The active player's empire decides whether the "you control" tooltip or the
            // other-empire tooltip is used.
            Empire playerEmpire = service.ActivePlayerController.Empire as Empire;
            if (this.Region.BelongToEmpire(playerEmpire))
            {
                this.ControllingEmpireImage.AgeTransform.AgeTooltip.Content = "%RegionControlYouDescription";
            }
            else
            {
                this.temp = AgeLocalizer.Instance.LocalizeString("%RegionControlOtherDescription");

                // "$Empire" is replaced by "<faction name> / <empire name>" of the region city's
                // owner.
                this.ControllingEmpireImage.AgeTransform.AgeTooltip.Content = this.temp.Replace(
                    "$Empire", this.Region.City.Empire.Faction.LocalizedName + " / " + this.Region.City.Empire.LocalizedName);
            }
        }

        // Refresh Minor faction
        if (this.Region.MinorEmpire != null)
        {
            this.NoMinorFactionTitle.Alpha = 0f;
            this.MinorFactionImage.AgeTransform.Alpha = 1f;

            BarbarianCouncil barbarianCouncil = this.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
            // The faction is revealed once any one of its villages lies on a position explored by
            // the bound empire. The loop stops at the first match.
            bool visible = false;
            for (int iVillage = 0; iVillage < barbarianCouncil.Villages.Count; ++iVillage)
            {
                // Exploration bits are masked with the empire's Bits. Example: 0b0110 & 0b0100 =
                // 0b0100 > 0, so the village counts as explored.
                if ((this.WorldPositionningService.GetExplorationBits(barbarianCouncil.Villages[iVillage].WorldPosition) & this.Empire.Bits) > 0)
                {
                    visible = true;
                    break;
                }
            }

            if (visible)
            {
                // The faction name is the GUI element key. Clearing the tooltip class contrasts
                // with the "Simple" class used for the unknown faction.
                if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.Region.MinorEmpire.Faction.Name, out guiElement))
                {
                    this.MinorFactionTitle.Text = guiElement.Title;
                    this.MinorFactionTitle.AgeTransform.AgeTooltip.Class = string.Empty;
                    this.MinorFactionTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;

                    Texture2D icon;
                    if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
                    {
                        this.MinorFactionImage.Image = icon;

                        // The icon shows the same tooltip as the title.
                        this.MinorFactionImage.AgeTransform.AgeTooltip.Copy(this.MinorFactionTitle.AgeTransform.AgeTooltip);
                    }
                }
            }
            else
            {
                if (this.GuiService.GuiPanelHelper.TryGetGuiElement("MinorFactionUnknown", out guiElement))
                {
                    this.MinorFactionTitle.Text = guiElement.Title;
                    this.MinorFactionTitle.AgeTransform.AgeTooltip.Class = "Simple";
                    this.MinorFactionTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;

                    Texture2D icon;
                    if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
                    {
                        this.MinorFactionImage.Image = icon;

                        this.MinorFactionImage.AgeTransform.AgeTooltip.Copy(this.MinorFactionTitle.AgeTransform.AgeTooltip);
                    }
                }
            }

            // Refresh table.
            this.MinorVillagesTable.ReserveChildren(barbarianCouncil.Villages.Count, this.MinorVillageOccurencePrefab, "MinorVillage");
            // One row is reserved per village, then updateVillageDelegate fills each row. That
            // delegate exists only after OnLoadGame.
            this.MinorVillagesTable.RefreshChildrenIList(barbarianCouncil.Villages, this.updateVillageDelegate, false);
        }
        else
        {
            // Without a minor empire, only the title and image are hidden; existing village rows
            // are left untouched.
            this.MinorFactionTitle.Text = string.Empty;
            this.MinorFactionImage.AgeTransform.Alpha = 0f;
            this.NoMinorFactionTitle.Alpha = 1f;
        }

        // Refresh Resources
        this.RefreshResources();

        // Trade routes count
        this.TradeRoutesTitleLabel.Text = AgeLocalizer.Instance.LocalizeString("%CityTradeRoutesTitle");
        // The localized title is used as a format string. Example: 2 routes and a maximum of 3
        // fill placeholders {0} and {1} with 2 and 3.
        this.TradeRoutesTitleLabel.Text = string.Format(this.TradeRoutesTitleLabel.Text, this.City.TradeRoutes.Count, this.City.GetPropertyValue(SimulationProperties.MaximumNumberOfTradeRoutes));
        // With no routes, the label replaces the income enumerator and ShowCityTradeRoutesIncome
        // is skipped.
        if (this.City.TradeRoutes.Count == 0)
        {
            this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = false;
            this.NoTradeRoutesLabel.AgeTransform.Visible = true;
        }
        else
        {
            this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = true;
            this.NoTradeRoutesLabel.AgeTransform.Visible = false;

            this.TradeRoutesIncomeEnumerator.ShowCityTradeRoutesIncome(this.City);
        }

        this.RefreshButtons();

        // Refresh the layout computations, the resource table tooltips are initialized late.
        this.AgeTransform.ApplyDirtyStructure();
    }

    /// <summary>
    /// Whether the active player can send orders is read on each show, then a refresh is requested
    /// so the panel draws current data.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        var service = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(service != null);
        this.interactionsAllowed = service.ActivePlayerController.CanSendOrders();

        this.NeedRefresh = true;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Clearing the flag keeps a hidden panel from rebuilding on city or empire events.
        this.NeedRefresh = false;

        return base.OnHide(instant);
    }

    /// <summary>
    /// EndTurnService comes from the global Services registry, while WorldPositionningService comes
    /// from the game's own services.
    /// </summary>
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.WorldPositionningService = this.Game.Services.GetService<IWorldPositionningService>();
        GuiSimulation.Instance.Clear();

        // The table item delegates are created once per loaded game and handed to the tables in
        // every refresh.
        this.updateVillageDelegate = this.UpdateVillage;
        this.updateResourceDelegate = this.UpdateResource;
    }

    /// <summary>
    /// Unbinding first detaches all handlers before the panel hides and releases its services and
    /// delegates.
    /// </summary>
    protected override void OnUnloadGame(IGame game)
    {
        // Cleaning.
        this.Unbind();

        // Hide the panel before leaving.
        this.Hide(true);
        
        this.updateVillageDelegate = null;
        this.updateResourceDelegate = null;

        this.WorldPositionningService = null;
        this.EndTurnService = null;
        // The resource rows are destroyed here so the next game rebuilds them from its own data.
        this.ResourcesTable.DestroyAllChildren();
        GuiSimulation.Instance.Clear();

        base.OnUnloadGame(game);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // Enables the refresh loop that reacts to NeedRefresh.
        this.UseRefreshLoop = true;

        // Gain framerate by using another comparer.
        this.ResourcesTable.ChildrenComparer = new ResourceOccurenceComparer();
    }

    protected override void OnUnload()
    {
        // Rows are destroyed before the comparer is dropped.
        this.ResourcesTable.DestroyAllChildren();
        this.ResourcesTable.ChildrenComparer = null;

        base.OnUnload();
    }

    /// <summary>
    /// A resource is kept only when its definition has a "VisibilityTechnology" entry and the bound
    /// empire has researched that technology. A resource without the entry is never listed. This
    /// requires DepartmentOfScience to be set.
    /// </summary>
    private List<PointOfInterest> GetVisibleResources()
    {
        List<PointOfInterest> visibleResources = new List<PointOfInterest>();

        var resources = GuiSimulation.Instance.FilterRegionResources(this.Region);
        for (int iResource = 0; iResource < resources.Count; ++iResource)
        {
            string technologyDefinitionName = string.Empty;
            if (resources[iResource].PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technologyDefinitionName))
            {
                if (this.DepartmentOfScience.GetTechnologyState(technologyDefinitionName) == DepartmentOfScience.ConstructibleElement.State.Researched)
                {
                    visibleResources.Add(resources[iResource]);
                }
            }
        }

        return visibleResources;
    }

    /// <summary>
    /// Visible resources fill, sort and lay out the table. When none are visible, the old rows are
    /// faded to alpha 0 instead of destroyed, so they can be reused.
    /// </summary>
    private void RefreshResources()
    {
        List<PointOfInterest> visibleResources = this.GetVisibleResources();
        if (visibleResources.Count > 0)
        {
            this.ResourcesTable.ReserveChildren(visibleResources.Count, this.ResourceOccurencePrefab, "Resource");
            this.ResourcesTable.RefreshChildrenIList(visibleResources, this.updateResourceDelegate, false);
            this.NoResourcesTitle.Alpha = 0f;

            // Sort and arrange the table.
            this.ResourcesTable.Sort();
            this.ResourcesTable.ArrangeChildren();

            // Ensure everything is up to date before sending the refresh message.
            this.ResourcesTable.ApplyDirtyStructure();
        }
        else
        {
            for (int iResourceOccurence = 0; iResourceOccurence < this.ResourcesTable.GetChildren().Count; ++iResourceOccurence)
            {
                this.ResourcesTable.GetChildren()[iResourceOccurence].Alpha = 0f;
            }

            this.NoResourcesTitle.Alpha = 1f;
        }
    }

    /// <summary>
    /// The region name gets the main city symbol as a prefix when the empire's MainCityGUID matches
    /// this city.
    /// </summary>
    private void RefreshRegionName()
    {
        this.RegionName.Text = this.Region.LocalizedName;

        var doi = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
        if (doi != null && doi.MainCityGUID == this.City.GUID)
        {
            this.RegionName.Text = AgeLocalizer.Instance.LocalizeString("%MainCitySymbol") + this.RegionName.Text;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// A new technology can reveal resources, so only that section is rebuilt. While hidden, this
    /// is skipped and the next show refreshes everything.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        if (this.IsVisible)
        {
            this.RefreshResources();
        }
    }

    /// <summary>
    /// Runs whether or not the panel is visible.
    /// </summary>
    private void Region_UserDefinedNameChange(object sender, EventArgs e)
    {
        this.RefreshRegionName();
    }

    private void UpdateResource(AgeTransform tableitem, PointOfInterest resourcePoint, int index)
    {
        ResourceOccurence resourceOccurence = tableitem.GetComponent<ResourceOccurence>();
        if (resourceOccurence != null)
        {
            // Whether the point of interest has an improvement is passed as a flag alongside the
            // bound empire.
            resourceOccurence.RefreshContent(resourcePoint, resourcePoint.PointOfInterestImprovement != null, this.Empire);

            // Change the anchor because this does not work well with the table as an anchor.
            resourceOccurence.AgeTransform.AgeTooltip.Anchor = this.ResourcesTable;
        }
    }

    /// <summary>
    /// Does nothing without a bound empire. An unexplored village keeps the "unknown" status. An
    /// explored one is checked in order: destroyed (no improvement), converted, hostile (not
    /// pacified), pacified.
    /// </summary>
    private void UpdateVillage(AgeTransform tableitem, Village village, int index)
    {
        if (this.Empire != null)
        {
            this.villageStatusName = "VillageStatusUnknown";
            if ((this.WorldPositionningService.GetExplorationBits(village.WorldPosition) & this.Empire.Bits) > 0)
            {
                if (village.PointOfInterest.PointOfInterestImprovement == null)
                {
                    this.villageStatusName = "VillageStatusDestroyed";
                }
                else if (village.HasBeenConverted)
                {
                    this.villageStatusName = "VillageStatusConverted";
                }
                else if (!village.HasBeenPacified)
                {
                    this.villageStatusName = "VillageStatusHostile";
                }
                else
                {
                    this.villageStatusName = "VillageStatusPacified";
                }
            }

            GuiElement guiElement;
            if (this.GuiService.GuiPanelHelper.TryGetGuiElement(this.villageStatusName, out guiElement))
            {
                // Set the AgeTooltip.
                tableitem.AgeTooltip.Content = guiElement.Description;
                // Tooltips of village rows are anchored to ResourcesTable.
                tableitem.AgeTooltip.Anchor = this.ResourcesTable;

                // Set the image.
                AgePrimitiveImage image = tableitem.GetComponent<AgePrimitiveImage>();
                Texture2D icon;
                if (this.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
                {
                    image.Image = icon;
                }

                // The icon tint comes from the Color of the extended GUI element.
                ExtendedGuiElement extended = guiElement as ExtendedGuiElement;
                image.TintColor = extended.Color;
            }
        }
    }

    private void City_Refreshed(object sender)
    {
        this.NeedRefresh = true;
    }

    private void Collection_Refreshed(object sender, System.ComponentModel.CollectionChangeEventArgs args)
    {
        this.NeedRefresh = true;
    }

    private void Empire_Refreshed(object sender)
    {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Reacts only when the ability to send orders changes while the panel is visible and bound.
    /// Losing it closes the message panel and the city rename panel if they are open.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (this.IsVisible && this.City != null)
        {
            var service = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
            Diagnostics.Assert(service != null);
            bool newInteractionsAllowed = service.ActivePlayerController.CanSendOrders();
            if (this.interactionsAllowed != newInteractionsAllowed)
            {
                this.interactionsAllowed = newInteractionsAllowed;

                // Close the messagepanel if it is visible.
                if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
                {
                    MessagePanel.Instance.Hide(false);
                }

                // Close any modal panel
                IGuiService guiService = Services.GetService<IGuiService>();
                CityNameModalPanel cityNameModalPanel = guiService.GetGuiPanel<CityNameModalPanel>();
                if (!this.interactionsAllowed && cityNameModalPanel.IsVisible)
                {
                    cityNameModalPanel.Hide(false);
                }

            }
        }
    }
    #endregion

    #region AgeControl events handler
    /// <summary>
    /// Opens the rename panel for the bound city.
    /// </summary>
    private void OnRenameCityCB(GameObject obj)
    {
        this.GuiService.GetGuiPanel<CityNameModalPanel>().Show(this.City);
    }

    private void OnShowTradeRoutesCB(GameObject obj)
    {
        this.GuiService.GetGuiPanel<TradeRoutesModalPanel>().Show();
    }
    #endregion

    #region Private and mehods

    /// <summary>
    /// The rename button ends up enabled only when the bound empire's Index equals the active
    /// player's. Its tooltip is set in that case and emptied otherwise.
    /// </summary>
    private void RefreshButtons()
    {
        this.RenameButton.AgeTransform.Enable = this.interactionsAllowed;
        var playerControllerRepository = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        var cindex = playerControllerRepository.ActivePlayerController.Empire.Index;
        if(Empire.Index != cindex)
        {
            this.RenameButton.AgeTransform.Enable = false;
            this.RenameButton.AgeTransform.AgeTooltip.Content = string.Empty;
        }
        else
        {
            this.RenameButton.AgeTransform.Enable = true;
            this.RenameButton.AgeTransform.AgeTooltip.Content = "%RegionRenameCityDescription";
        }
    }
    #endregion

    /// <summary>
    /// Orders rows by ResourceOccurence.CompareTo; each row must carry that component.
    /// </summary>
    private class ResourceOccurenceComparer : IComparer<AgeTransform>
    {
        public int Compare(AgeTransform left, AgeTransform right)
        {
            ResourceOccurence leftOccurence = left.GetComponent<ResourceOccurence>();
            ResourceOccurence rightOccurence = right.GetComponent<ResourceOccurence>();

            return leftOccurence.CompareTo(rightOccurence);
        }
    }
}
