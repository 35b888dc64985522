/*
 * Displays a village's owner emblem, its minor faction, the turns left until its next unit, the
 * strategic and luxury resources on its point of interest, and five district property values.
 * OnLoad pairs each property with the "2Value" label under the matching child of TotalValuesTable
 * and gives those labels tooltip data. Bind points those tooltips at the village's point of
 * interest. Through the property setters, it also subscribes to the village's Refreshed event and
 * its empire's TechnologyUnlocked event. The first event refreshes all content and the second
 * rebuilds only the resource table. RefreshResources is static and fills caller-owned parallel
 * lists, which UpdateResource reads by index while the table rows are refreshed. Unbind detaches
 * the events and the tooltip contexts, and OnUnloadGame calls it.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Tooltips;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VillageInfoPanel : GuiPanel
{
    public AgePrimitiveImage OwningEmpireImage;

    public AgePrimitiveLabel MinorFactionTitle;

    public AgePrimitiveImage MinorFactionImage;

    public AgePrimitiveLabel NextUnitLabel;

    public AgeTransform ResourcesTable;

    public AgeTransform NoResourcesTitle;

    public Transform ResourceLeechPrefab;

    public AgeTransform TotalValuesTable;

    /// <summary>
    /// Property names shown in the totals table, in the same order as its children. Index i is
    /// paired with valuesFIDS[i], and OnLoad asserts that both lists have equal counts.
    /// </summary>
    private List<StaticString> typesFIDS;

    /// <summary>
    /// Labels named "2Value", collected in OnLoad in the order the rows are visited. They are set
    /// to null in OnUnload.
    /// </summary>
    private List<AgePrimitiveLabel> valuesFIDS;

    private DepartmentOfScience departmentOfScience;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    /// <summary>
    /// Backing field, written only through the Village setter so that the event subscription
    /// follows the bound village.
    /// </summary>
    private Village village;

    /// <summary>
    /// Created once per game in OnLoadGame to wrap UpdateResource. It is passed to RefreshResources
    /// for each table row.
    /// </summary>
    private AgeTransform.RefreshTableItem<ResourceDefinition> updateResourceDelegate;

    /// <summary>
    /// Parallel to leechedResourceValues: entry i of the values list is the net amount of
    /// definition i. Both lists are created in Bind, refilled by RefreshResources, and cleared and
    /// nulled in Unbind.
    /// </summary>
    private List<ResourceDefinition> leechedResourceDefinitions;

    private List<float> leechedResourceValues;

    public Village Village
    {
        get
        {
            return this.village;
        }
        // Unsubscribes from the previous village before switching, so a rebound panel stops
        // refreshing on the old village's events. Setting null only unsubscribes.
        private set
        {
            if (this.village != null)
            {
                this.village.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Village_Refreshed);
            }
            this.village = value;
            if (this.village != null)
            {
                this.village.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Village_Refreshed);
            }
        }
    }

    private DepartmentOfScience DepartmentOfScience
    {
        get
        {
            return this.departmentOfScience;
        }
        // Same pattern as Village: only the current empire's science agency can trigger a resource
        // refresh.
        set
        {
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.ConstructibleElementEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            }
            this.departmentOfScience = value;
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += new DepartmentOfScience.ConstructibleElementEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            }
        }
    }

    /// <summary>
    /// Collects each strategic or luxury definition whose net value on the village's point of
    /// interest is above zero, then lays them out in the table. The lists are cleared and refilled
    /// only when the database exists and the village has a converter. Otherwise the lists keep
    /// their earlier contents, and those are what get displayed.
    /// </summary>
    public static void RefreshResources(Village village, List<ResourceDefinition> resourceDefinitions, List<float> values, AgeTransform resourceTable, Transform resourceLeechPrefab, AgeTransform noResourceTitle, AgeTransform.RefreshTableItem<ResourceDefinition> updateDelegate)
    {
        IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
        if (database != null && village.Converter != null)
        {
            resourceDefinitions.Clear();
            values.Clear();
            foreach (ResourceDefinition resourceDefinition in database)
            {
                if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic || resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
                {
                    // Only the first location definition's net property is read for each resource.
                    float netResourceValue = village.PointOfInterest.GetPropertyValue(resourceDefinition.ResourceLocationDefinitions[0].NetResourcePropertyName);
                    if (netResourceValue > 0f)
                    {
                        resourceDefinitions.Add(resourceDefinition);
                        values.Add(netResourceValue);
                    }
                }
            }
        }
        if (resourceDefinitions.Count > 0)
        {
            // Height is zeroed before the rows are arranged. The table is then raised by half its
            // new height to centre it. Example: an arranged height of 80 gives PixelOffsetTop -40.
            resourceTable.Height = 0f;
            resourceTable.ReserveChildren(resourceDefinitions.Count, resourceLeechPrefab, "Resource");
            resourceTable.RefreshChildrenIList<ResourceDefinition>(resourceDefinitions, updateDelegate, false, false);
            if (noResourceTitle != null)
            {
                noResourceTitle.Alpha = 0f;
            }
            resourceTable.Sort();
            resourceTable.ArrangeChildren();
            resourceTable.PixelOffsetTop = -0.5f * resourceTable.Height;
            resourceTable.ApplyDirtyStructure();
            return;
        }
        // With nothing to show, the existing rows are hidden through alpha instead of being
        // removed, and the no-resources title becomes visible.
        for (int i = 0; i < resourceTable.GetChildren().Count; i++)
        {
            resourceTable.GetChildren()[i].Alpha = 0f;
        }
        if (noResourceTitle != null)
        {
            noResourceTitle.Alpha = 1f;
        }
    }

    /// <summary>
    /// Binds the village given among the parameters (as the meta panel passes its own).
    /// </summary>
    public void Bind(params object[] parameters)
    {
        // Takes the first Village found among the parameters and skips values of other types. If
        // none is found, the current binding is left unchanged.
        Village village = null;
        for (int index = 0; parameters != null && index < parameters.Length && village == null; index++)
        {
            village = parameters[index] as Village;
        }
        if (village != null)
        {
            this.Bind(village);
        }
    }

    /// <summary>
    /// Expects a non-null village, and OnLoad must have run first so that typesFIDS and valuesFIDS
    /// exist.
    /// </summary>
    public void Bind(Village village)
    {
        GuiElement guiElement = null;
        this.Village = village;
        if (this.Village.Empire != null)
        {
            this.DepartmentOfScience = this.Village.Empire.GetAgency<DepartmentOfScience>();
        }
        // For each property, fetches the faction-specific gui element to set the row's icon, tint
        // and tooltip. It then points that value label's tooltip data at the village's point of
        // interest. valuesFIDS[i] is read for each index of typesFIDS, relying on the two counts
        // being equal.
        for (int i = 0; i < this.typesFIDS.Count; i++)
        {
            base.GuiService.GuiPanelHelper.TryGetGuiElement(this.typesFIDS[i], out guiElement, this.Village.Empire.Faction.Name);
            if (guiElement != null)
            {
                ExtendedGuiElement extendedGuiElement = (ExtendedGuiElement)guiElement;
                if (i < this.TotalValuesTable.GetChildren().Count)
                {
                    AgeTransform ageTransform = this.TotalValuesTable.GetChildren()[i];
                    for (int j = 0; j < ageTransform.GetChildren().Count; j++)
                    {
                        // The tooltip belongs to the row itself. It is set on each inner pass
                        // until the "1Symbol" child is found and the loop breaks.
                        AgeTooltip tooltip = ageTransform.GetComponent<AgeTooltip>();
                        if (tooltip != null)
                        {
                            tooltip.Class = "Simple";
                            tooltip.Content = extendedGuiElement.Description;
                        }
                        AgeTransform child = ageTransform.GetChildren()[j];
                        if (child.name == "1Symbol")
                        {
                            Texture2D image;
                            if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
                            {
                                child.GetComponent<AgePrimitiveImage>().Image = image;
                                child.GetComponent<AgePrimitiveImage>().TintColor = extendedGuiElement.Color;
                            }
                            break;
                        }
                    }
                }
            }
            if (this.valuesFIDS[i].AgeTransform.AgeTooltip == null)
            {
                continue;
            }
            SimulationPropertyTooltipData simulationPropertyTooltipData = this.valuesFIDS[i].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
            if (simulationPropertyTooltipData != null)
            {
                simulationPropertyTooltipData.Context = this.Village.PointOfInterest;
            }
        }
        // Fresh lists on each bind. Unbind nulls them, so RefreshResources needs a Bind first.
        this.leechedResourceDefinitions = new List<ResourceDefinition>();
        this.leechedResourceValues = new List<float>();
    }

    /// <summary>
    /// Does nothing unless a village is bound, so a second call has no effect.
    /// </summary>
    public void Unbind()
    {
        if (this.Village != null)
        {
            this.leechedResourceDefinitions.Clear();
            this.leechedResourceValues.Clear();
            this.leechedResourceDefinitions = null;
            this.leechedResourceValues = null;
            for (int i = 0; i < this.valuesFIDS.Count; i++)
            {
                if (this.valuesFIDS[i].AgeTransform.AgeTooltip == null)
                {
                    continue;
                }
                SimulationPropertyTooltipData simulationPropertyTooltipData = this.valuesFIDS[i].AgeTransform.AgeTooltip.ClientData as SimulationPropertyTooltipData;
                if (simulationPropertyTooltipData != null)
                {
                    simulationPropertyTooltipData.Context = null;
                }
            }
            this.DepartmentOfScience = null;
            this.Village = null;
        }
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        if (this.Village == null)
        {
            return;
        }
        if (this.Village.Empire != null)
        {
            GuiEmpire guiEmpire = new GuiEmpire(this.Village.Empire);
            // The empire emblem is chosen relative to the active player's empire.
            this.OwningEmpireImage.Image = guiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
        }
        if (this.Village.MinorEmpire != null)
        {
            GuiElement guiElement;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.Village.MinorEmpire.Faction.Name, out guiElement))
            {
                this.MinorFactionTitle.Text = guiElement.Title;
                this.MinorFactionTitle.AgeTransform.AgeTooltip.Class = string.Empty;
                this.MinorFactionTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;
                Texture2D image;
                if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
                {
                    this.MinorFactionImage.Image = image;
                    // Only when an icon is found, the image gets a copy of the title's tooltip so
                    // both show the faction description.
                    this.MinorFactionImage.AgeTransform.AgeTooltip.Copy(this.MinorFactionTitle.AgeTransform.AgeTooltip);
                }
            }
        }
        // For a pacified village, the next-unit label, the no-resources title and the totals are
        // hidden, and neither the resources nor the totals are refreshed.
        if (this.Village.HasBeenPacified)
        {
            this.NextUnitLabel.AgeTransform.Visible = false;
            this.NoResourcesTitle.Visible = false;
            this.TotalValuesTable.Visible = false;
            return;
        }
        this.NextUnitLabel.AgeTransform.Visible = true;
        this.NoResourcesTitle.Visible = true;
        this.TotalValuesTable.Visible = true;
        float remainingTurnBeforeUnitSpawn = this.Village.GetRemainingTurnBeforeUnitSpawn(((Game)base.Game).Turn);
        // Plural above 1 turn. Example: 2 uses the plural format, while 1 or 0.5 use the single
        // one. The value is inserted with float ToString.
        if (remainingTurnBeforeUnitSpawn > 1f)
        {
            this.NextUnitLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%VillageNextUnitFormatPlural"), remainingTurnBeforeUnitSpawn.ToString());
        }
        else
        {
            this.NextUnitLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%VillageNextUnitFormatSingle"), remainingTurnBeforeUnitSpawn.ToString());
        }
        // The resource table is rebuilt on every content refresh of a village that is not
        // pacified.
        VillageInfoPanel.RefreshResources(this.Village, this.leechedResourceDefinitions, this.leechedResourceValues, this.ResourcesTable, this.ResourceLeechPrefab, this.NoResourcesTitle, this.updateResourceDelegate);
        for (int i = 0; i < this.typesFIDS.Count; i++)
        {
            // Guards against a shorter label list, so surplus property names are skipped.
            if (i < this.valuesFIDS.Count)
            {
                this.valuesFIDS[i].AgeTransform.Alpha = 1f;
                this.valuesFIDS[i].AgeTransform.ResetAllModifiers(true, false);
                // Values are read from the village's point of interest, the same object the
                // tooltips use as context.
                float fidsValue = this.Village.PointOfInterest.GetPropertyValue(this.typesFIDS[i]);
                this.valuesFIDS[i].Text = GuiFormater.FormatGui(fidsValue, false, false, false, 0);
            }
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.valuesFIDS = new List<AgePrimitiveLabel>();
        this.typesFIDS = new List<StaticString>();
        // This order must match the order of TotalValuesTable's children, because row i is looked
        // up by index.
        this.typesFIDS.Add(SimulationProperties.DistrictFood);
        this.typesFIDS.Add(SimulationProperties.DistrictIndustry);
        this.typesFIDS.Add(SimulationProperties.DistrictScience);
        this.typesFIDS.Add(SimulationProperties.DistrictDust);
        this.typesFIDS.Add(SimulationProperties.DistrictCityPoint);
        int i = 0;
        while (i < this.typesFIDS.Count)
        {
            GuiElement guiElement;
            base.GuiService.GuiPanelHelper.TryGetGuiElement(this.typesFIDS[i], out guiElement);
            if (guiElement != null)
            {
                ExtendedGuiElement extendedGuiElement = (ExtendedGuiElement)guiElement;
                if (i < this.TotalValuesTable.GetChildren().Count)
                {
                    AgeTransform element = this.TotalValuesTable.GetChildren()[i];
                    int j = 0;
                    while (j < element.GetChildren().Count)
                    {
                        AgeTransform child = element.GetChildren()[j];
                        // Within a row, "1Symbol" receives the icon and "2Value" is recorded as
                        // that property's label. Children with other names are ignored.
                        if (child.name == "1Symbol")
                        {
                            Texture2D texture;
                            if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
                            {
                                child.GetComponent<AgePrimitiveImage>().Image = texture;
                                child.GetComponent<AgePrimitiveImage>().TintColor = extendedGuiElement.Color;
                            }
                        }
                        else
                        {
                            if (child.name == "2Value")
                            {
                                this.valuesFIDS.Add(child.GetComponent<AgePrimitiveLabel>());
                                child.GetComponent<AgePrimitiveLabel>().TintColor = extendedGuiElement.Color;
                            }
                        }
                        j++;
                    }
                }
            }
            i++;
        }
        // A missing gui element or "2Value" child leaves the lists with unequal counts and shifts
        // the later pairings.
        Diagnostics.Assert(this.typesFIDS.Count == this.valuesFIDS.Count, "VILLAGE INFO PANEL : Invalid number of value FIDS");
        for (int k = 0; k < this.valuesFIDS.Count; k++)
        {
            // Setup stops at the first label without a tooltip. Labels after it get no tooltip
            // data.
            if (this.valuesFIDS[k].AgeTransform.AgeTooltip == null)
            {
                break;
            }
            this.valuesFIDS[k].AgeTransform.AgeTooltip.Class = "FIDS";
            this.valuesFIDS[k].AgeTransform.AgeTooltip.Content = this.typesFIDS[k];
            // The tooltip data is given no context here. Bind supplies the point of interest and
            // Unbind clears it.
            this.valuesFIDS[k].AgeTransform.AgeTooltip.ClientData = new SimulationPropertyTooltipData(this.typesFIDS[k], this.typesFIDS[k], null);
        }
        yield break;
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(this.playerControllerRepositoryService != null);
        this.updateResourceDelegate = new AgeTransform.RefreshTableItem<ResourceDefinition>(this.UpdateResource);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Shown again on each show, because a pacified village's refresh hides it.
        this.TotalValuesTable.Visible = true;
        yield break;
    }

    protected override void OnUnload()
    {
        // Clears tooltip data up to the first label without a tooltip, matching where OnLoad
        // stopped.
        for (int i = 0; i < this.valuesFIDS.Count; i++)
        {
            if (this.valuesFIDS[i].AgeTransform.AgeTooltip == null)
            {
                break;
            }
            this.valuesFIDS[i].AgeTransform.AgeTooltip.ClientData = null;
        }
        this.valuesFIDS = null;
        this.typesFIDS = null;
        base.OnUnload();
    }

    protected override void OnUnloadGame(IGame game)
    {
        // Unbind runs first so that the event handlers are detached before the services and the
        // delegate are dropped.
        this.Unbind();
        this.updateResourceDelegate = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }

    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        // While hidden, the update is skipped. The table catches up on the next RefreshContent.
        if (base.IsVisible)
        {
            VillageInfoPanel.RefreshResources(this.Village, this.leechedResourceDefinitions, this.leechedResourceValues, this.ResourcesTable, this.ResourceLeechPrefab, this.NoResourcesTitle, this.updateResourceDelegate);
        }
    }

    private void UpdateResource(AgeTransform tableitem, ResourceDefinition resourcePoint, int index)
    {
        ResourceLeech resourceLeech = tableitem.GetComponent<ResourceLeech>();
        if (resourceLeech != null)
        {
            // Reads the leeched lists by the row index rather than the passed item. Rows are
            // filled in list order, so the index matches the lists built by RefreshResources.
            resourceLeech.RefreshContent(this.leechedResourceDefinitions[index], this.leechedResourceValues[index], this.Village.Converter);
            // Tooltips of the resource rows are anchored to the resources table.
            resourceLeech.AgeTransform.AgeTooltip.Anchor = this.ResourcesTable;
        }
    }

    private void Village_Refreshed(object sender)
    {
        // Any property refresh of the bound village triggers a full content refresh, including a
        // rebuild of the resource table.
        this.RefreshContent();
    }
}
