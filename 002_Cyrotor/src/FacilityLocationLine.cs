/*
 * Fills one clickable row pointing to a facility's point of interest: a large icon, an optional
 * resource tooltip, and a sentence naming the facility and its region. The select button keeps the
 * point of interest as its data object and its GUID as string data, and calls
 * OnFacilityLocationClickCB on the client. Clear drops only the data object reference.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class FacilityLocationLine : MonoBehaviour
{
  public AgeControlButton SelectButton;
  public AgePrimitiveImage FacilityIcon;
  public AgePrimitiveLabel DiscoveredLabel;
  /// <summary>
  /// Filled from the point-of-interest definition in RefreshContent and read when the tooltip is
  /// built.
  /// </summary>
  private ResourceDefinition resourceDefinition;
  private bool isUnique;
  private string resourceName = string.Empty;

  public void RefreshContent(PointOfInterest pointOfInterest, GameObject client)
  {
    IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
    Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
    this.SelectButton.OnActivateObject = client;
    this.SelectButton.OnActivateDataObject = pointOfInterest;
    string isUniqueFacilityValue;
    // A definition with an IsUniqueFacility key never reads ResourceName, and isUnique is true
    // only for the exact value "true". If neither key is present, isUnique, resourceName and
    // resourceDefinition keep whatever an earlier call left.
    if (pointOfInterest.PointOfInterestDefinition.TryGetValue((StaticString) "IsUniqueFacility", out isUniqueFacilityValue))
    {
      this.isUnique = isUniqueFacilityValue == "true";
    }
    else if (pointOfInterest.PointOfInterestDefinition.TryGetValue((StaticString) "ResourceName", out this.resourceName))
    {
      this.resourceDefinition = Databases.GetDatabase<ResourceDefinition>(false).GetValue((StaticString) this.resourceName);
    }
    // The active player's empire is passed to the resource tooltip data.
    Empire empire = Services.GetService<IGameService>().Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire as Empire;
    GuiElement guiElement;
    if (guiPanelHelper.TryGetGuiElement(pointOfInterest.PointOfInterestImprovement.Name, out guiElement))
    {
      Texture2D texture;
      if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
      {
        this.FacilityIcon.Image = texture;
        AgeTooltip ageTooltip = this.FacilityIcon.AgeTransform.AgeTooltip;
        // Unique facilities leave the tooltip untouched; other facilities get a resource tooltip
        // whose content is the resource name.
        if (!this.isUnique)
        {
          ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, empire);
          ageTooltip.Class = (string) resourceTooltipData.TooltipClass;
          ageTooltip.Content = this.resourceName;
          ageTooltip.ClientData = resourceTooltipData;
        }
      }
      // The label is rewritten only when the improvement's gui element is found; otherwise it
      // keeps its previous text.
      this.DiscoveredLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationFacilityRevealedFormat"), AgeLocalizer.Instance.LocalizeString(guiElement.Title), pointOfInterest.Region.LocalizedName);
    }
    this.SelectButton.OnActivateMethod = "OnFacilityLocationClickCB";
    this.SelectButton.OnActivateObject = client;
    // The GUID is passed as a string so the click callback can identify the point of interest.
    this.SelectButton.OnActivateData = pointOfInterest.GUID.ToString();
  }

  public void Clear()
  {
    this.SelectButton.OnActivateDataObject = null;
  }
}
