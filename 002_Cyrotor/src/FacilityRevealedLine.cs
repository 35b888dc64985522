/*
 * Fills a row announcing a revealed facility improvement: its large icon, its localized title, and
 * a facility-class tooltip whose client data is the improvement definition.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class FacilityRevealedLine : MonoBehaviour
{
  public AgeTransform AgeTransform;
  public AgePrimitiveImage FacilityIcon;
  public AgePrimitiveLabel DiscoveredLabel;

  public void RefreshContent(PointOfInterestImprovementDefinition pointOfInterestImprovement, GameObject client)
  {
    IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
    Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
    GuiElement guiElement;
    // If no gui element matches, the icon and label keep their previous values and only the
    // tooltip is updated.
    if (guiPanelHelper.TryGetGuiElement(pointOfInterestImprovement.Name, out guiElement))
    {
      Texture2D texture;
      if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
        this.FacilityIcon.Image = texture;
      this.DiscoveredLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
    }
    AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
    // The tooltip is set only when the row has one and an improvement was given.
    if (!(ageTooltip != null) || pointOfInterestImprovement == null)
      return;
    ageTooltip.Class = Fortress.Facility;
    ageTooltip.Content = (string) pointOfInterestImprovement.Name;
    ageTooltip.ClientData = pointOfInterestImprovement;
  }
}
