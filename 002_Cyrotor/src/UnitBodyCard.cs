/*
 * Fills a card with a unit body's portrait, title and description, looked up through the GUI panel
 * helper by the definition's name, then sets a tooltip that carries the definition itself. A null
 * definition blanks the title, description and portrait and returns before the tooltip is touched.
 */
using Cyrotor;
using Cyrotor.Graphics.Profiler;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Native.Input;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Origin;
using Profiling;
using UnityEngine;

public class UnitBodyCard : MonoBehaviour
{
    public AgePrimitiveImage UnitBodyPortrait;

	public AgePrimitiveLabel UnitBodyTitle;

	public AgePrimitiveLabel UnitBodyDescription;

	public AgeTooltip AgeTooltip;
	public void RefreshContent(UnitBodyDefinition unitBodyDefinition)
    {
        if (unitBodyDefinition == null)
        {
            UnitBodyTitle.Text = string.Empty;
            UnitBodyDescription.Text = string.Empty;
            UnitBodyPortrait.Image = null;
            return;
        }
        IGuiPanelHelper helper = Services.GetService<global::IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(helper != null, "Unable to access GuiPanelHelper");
        GuiElement helpElement;
        // When no GUI element matches the name, the previous title, description and portrait stay,
        // so the tooltip content below reuses whatever title was already shown.
        if (helper.TryGetGuiElement(unitBodyDefinition.Name, out helpElement))
        {
            Texture2D image;
            if (helper.TryGetTextureFromIcon(helpElement, global::GuiPanel.IconSize.Large, out image))
            {
                // If the icon lookup fails, the earlier portrait is kept rather than cleared.
                this.UnitBodyPortrait.Image = image;
            }
            UnitBodyTitle.Text = helpElement.Title;
            UnitBodyDescription.Text = helpElement.Description;
        }
        AgeTooltip.Content = UnitBodyTitle.Text;
        AgeTooltip.Class = "UnitBody";
        AgeTooltip.ClientData = new ConstructibleTooltipData(null, null, unitBodyDefinition);
    }
}
