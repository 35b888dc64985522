/*
 * Shows one diplomatic ability as a small icon, with the element's description as its tooltip. The
 * GUI panel helper is looked up each time RefreshContent is called.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DiplomaticAbilityItem : MonoBehaviour
{
    #region Unity variables
    public AgeTransform AgeTransform;
    public AgePrimitiveImage DiplomaticAbilityIcon;
    public AgeTooltip Tooltip;
    #endregion

    #region Behaviour
    public void RefreshContent(GuiElement diplomaticAbilityGuiElement)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        Texture2D icon;
        // When no small icon is found, the previous image is left in place.
        if (guiPanelHelper.TryGetTextureFromIcon(diplomaticAbilityGuiElement, GuiPanel.IconSize.Small, out icon))
        {
            this.DiplomaticAbilityIcon.Image = icon;
        }

        this.Tooltip.Content = diplomaticAbilityGuiElement.Description;
    }
    #endregion
}
