/*
 * Displays one building in a city's building list, either a city improvement or a building on a
 * region point of interest. Each refresh sets one of the two properties and nulls the other. Both
 * refresh paths look up a GUI element by the definition's name to get a truncated localized title
 * and a small icon, wire the toggle to the client's OnSwitchBuildingCB handler and fill the
 * tooltip. Only city improvements show an upkeep cost, and only region buildings can show the
 * pillage overlay.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class ConstructedBuildingGuiItem : MonoBehaviour
{
    public AgeTransform AgeTransform;

    public AgePrimitiveImage Image;

    public AgePrimitiveLabel Name;

    public AgeTransform UpkeepBackground;

    public AgeTransform PillageOverlay;

    public AgePrimitiveLabel UpkeepCost;

    public AgePrimitiveLabel StatusSymbol;

    public AgeControlToggle Toggle;

    /// <summary>
    /// Receives the truncated title from AgeUtils.TruncateString before it is copied into the Name
    /// label.
    /// </summary>
    private string temp = string.Empty;

    public ConstructedBuildingGuiItem()
    {
    }

    public CityImprovement CityImprovement
    {
        get;
        private set;
    }

    public PointOfInterest PointOfInterest
    {
        get;
        private set;
    }

    public void RefreshCityImprovement(City city, CityImprovement cityImprovement, GameObject client)
    {
        GuiElement guiElement;
        Texture2D texture2D;
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
        this.CityImprovement = cityImprovement;
        this.PointOfInterest = null;
        this.PillageOverlay.Visible = false;
        // If there is no definition, or no GUI element for its name, Name and Image keep whatever
        // a previous refresh left in them.
        if (this.CityImprovement.CityImprovementDefinition != null && guiPanelHelper.TryGetGuiElement(this.CityImprovement.CityImprovementDefinition.Name, out guiElement))
        {
            // The localized title is cut to fit the Name label, with '.' as the truncation
            // character.
            AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Name, out this.temp, '.');
            this.Name.Text = this.temp;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
            {
                this.Image.Image = texture2D;
            }
        }
        this.UpkeepBackground.Alpha = 1f;
        // The upkeep text is the formatted CityMoneyUpkeep value followed by that property's
        // symbol.
        this.UpkeepCost.Text = string.Concat(GuiFormater.FormatGui(this.CityImprovement.GetPropertyValue(SimulationProperties.CityMoneyUpkeep), false, true, false, 1), Services.GetService<IGuiService>().FormatSymbol(SimulationProperties.CityMoneyUpkeep));
        // The background is sized to the measured text width plus the label's right margin on both
        // sides.
        this.UpkeepBackground.Width = this.UpkeepCost.Font.ComputeTextWidth(this.UpkeepCost.Text, true, false) + 2f * this.UpkeepCost.AgeTransform.PixelMarginRight;
        this.Toggle.OnSwitchMethod = "OnSwitchBuildingCB";
        this.Toggle.OnSwitchObject = client;
        this.AgeTransform.Enable = true;
        if (this.AgeTransform.AgeTooltip != null)
        {
            // With no definition the tooltip is blanked, so it shows nothing left over from an
            // earlier building.
            if (cityImprovement.CityImprovementDefinition == null)
            {
                this.AgeTransform.AgeTooltip.Class = string.Empty;
                this.AgeTransform.AgeTooltip.Content = string.Empty;
                this.AgeTransform.AgeTooltip.ClientData = null;
                return;
            }
            this.AgeTransform.AgeTooltip.Class = cityImprovement.CityImprovementDefinition.TooltipClass;
            this.AgeTransform.AgeTooltip.Content = cityImprovement.CityImprovementDefinition.Name;
            this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, cityImprovement.CityImprovementDefinition);
        }
    }

    public void RefreshRegionBuilding(City city, PointOfInterest pointOfInterest, IGuiPanelHelper helper, GameObject client)
    {
        GuiElement guiElement;
        Texture2D texture2D;
        this.CityImprovement = null;
        this.PointOfInterest = pointOfInterest;
        if (this.PointOfInterest.PointOfInterestImprovement != null && helper.TryGetGuiElement(this.PointOfInterest.PointOfInterestImprovement.Name, out guiElement))
        {
            AgeUtils.TruncateString(AgeLocalizer.Instance.LocalizeString(guiElement.Title), this.Name, out this.temp, '.');
            this.Name.Text = this.temp;
            if (helper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
            {
                this.Image.Image = texture2D;
            }
        }
        // Region buildings show no upkeep, so the background is made fully transparent instead of
        // being resized.
        this.UpkeepBackground.Alpha = 0f;
        this.Toggle.OnSwitchMethod = "OnSwitchBuildingCB";
        this.Toggle.OnSwitchObject = client;
        this.AgeTransform.Enable = true;
        if (this.AgeTransform.AgeTooltip != null)
        {
            if (pointOfInterest.PointOfInterestImprovement == null)
            {
                this.AgeTransform.AgeTooltip.Class = string.Empty;
                this.AgeTransform.AgeTooltip.Content = string.Empty;
                this.AgeTransform.AgeTooltip.ClientData = null;
            }
            else
            {
                this.AgeTransform.AgeTooltip.Class = pointOfInterest.PointOfInterestImprovement.TooltipClass;
                this.AgeTransform.AgeTooltip.Content = pointOfInterest.PointOfInterestImprovement.Name;
                this.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, pointOfInterest.PointOfInterestImprovement);
            }
        }
        // The overlay shows when an army is pillaging the point of interest or when its simulation
        // object carries the pillage status tag.
        this.PillageOverlay.Visible = (pointOfInterest.ArmyPillaging.IsValid ? true : pointOfInterest.SimulationObject.Tags.Contains(DepartmentOfDefense.PillageStatusDescriptor));
    }

    protected void OnDestroy()
    {
        // Clears the game-object, client and tooltip data references so the destroyed item no
        // longer holds any of them.
        this.CityImprovement = null;
        this.PointOfInterest = null;
        this.Toggle.OnSwitchObject = null;
        if (this.AgeTransform.AgeTooltip != null)
        {
            this.AgeTransform.AgeTooltip.ClientData = null;
        }
    }
}
