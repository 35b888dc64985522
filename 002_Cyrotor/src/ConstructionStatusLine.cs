/*
 * Base class for construction notification rows. RefreshConstructible fills a title label and an
 * icon for a constructible and gives both the same tooltip.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ConstructionStatusLine : MonoBehaviour
{
    public ConstructionStatusLine()
    {
    }

    protected void RefreshConstructible(ConstructibleElement constructible, City city, AgePrimitiveLabel constructibleLabel, AgePrimitiveImage constructibleImage)
    {
        GuiElement guiElement;
        Texture2D texture2D;
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
        ITitleFeatureProvider titleFeatureProvider = constructible as ITitleFeatureProvider;
        IImageFeatureProvider imageFeatureProvider = constructible as IImageFeatureProvider;
        // Title and icon come from the first source that applies: the constructible itself when it
        // provides both a title and an image, then the GUI element registered under its name, and
        // otherwise the raw name with no icon. In the first two cases a missing texture leaves the
        // previous image in place.
        if (titleFeatureProvider != null && imageFeatureProvider != null)
        {
            constructibleLabel.Text = titleFeatureProvider.Title;
            if (imageFeatureProvider.TryGetTextureFromIcon(GuiPanel.IconSize.Small, out texture2D))
            {
                constructibleImage.Image = texture2D;
            }
        }
        else if (guiPanelHelper.TryGetGuiElement(constructible.Name, out guiElement))
        {
            constructibleLabel.Text = guiElement.Title;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
            {
                constructibleImage.Image = texture2D;
            }
        }
        else
        {
            constructibleLabel.Text = constructible.Name;
            constructibleImage.Image = null;
        }
        constructibleLabel.AgeTransform.AgeTooltip.Class = constructible.TooltipClass;
        constructibleLabel.AgeTransform.AgeTooltip.Content = constructible.Name;
        constructibleLabel.AgeTransform.AgeTooltip.ClientData = new ConstructibleTooltipData(city.Empire, city, constructible);
        // The label's tooltip is filled first and then copied to the image, so both show the same
        // constructible data.
        constructibleImage.AgeTransform.AgeTooltip.Copy(constructibleLabel.AgeTransform.AgeTooltip);
    }
}
