/*
 * Fills one notification line about a discovered resource. The button passes the point of interest
 * to the given client, and for resource deposits the icon, tooltip and label are filled from the
 * resource's GUI element and database entry.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class ResourceDiscoveredLine : MonoBehaviour
{
    public AgeControlButton SelectButton;

    public AgePrimitiveImage ResourceIcon;

    public AgePrimitiveLabel DiscoveredLabel;

    /// <summary>
    /// Only the button is set unless the point's Type is ResourceDeposit, it names a resource, and
    /// that name has a GUI element; the icon and tooltip are then set only when a large icon
    /// texture exists, while the label is set either way.
    /// </summary>
    public void RefreshContent(City city, PointOfInterest pointOfInterest, GameObject client, IDatabase<ResourceDefinition> resourceDefinitionDatabase)
    {
        var panelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(panelHelper != null, "Unable to access GuiPanelHelper");
        this.SelectButton.OnActivateObject = client;
        this.SelectButton.OnActivateDataObject = pointOfInterest;
        string resourceType;
        string resourceName;
        if (pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out resourceType) && resourceType == "ResourceDeposit" && pointOfInterest.PointOfInterestDefinition.TryGetValue("ResourceName", out resourceName) && panelHelper.TryGetGuiElement(resourceName, out GuiElement guiElement))
        {
            Texture2D icon;
            if (panelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out icon))
            {
                this.ResourceIcon.Image = icon;
                AgeTooltip ageTooltip = this.ResourceIcon.AgeTransform.AgeTooltip;
                ResourceDefinition key = resourceDefinitionDatabase.GetValue(resourceName);
                ResourceTooltipData resourceTooltipData = new ResourceTooltipData(key, city.Empire);
                ageTooltip.Class = resourceTooltipData.TooltipClass;
                ageTooltip.Content = key.Name;
                ageTooltip.ClientData = resourceTooltipData;
            }            

            // The format receives the localized resource title as its first argument and the
            // city's localized name as its second.
            this.DiscoveredLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationResourceDiscoveredFormat"),AgeLocalizer.Instance.LocalizeString(guiElement.Title),city.LocalizedName);
	    }
    }
}
