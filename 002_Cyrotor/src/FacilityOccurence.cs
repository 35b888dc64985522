/*
 * Shows one facility slot as a small icon with a tooltip. Once the given empire has explored it,
 * the slot shows its resource or improvement; before that it shows an unknown-facility
 * placeholder. RefreshContent stores the point of interest, empire and resource data that
 * HasBeenExplored, ShowFacility and CompareTo later read, so it must run with a non-null point of
 * interest before slots are sorted. CompareTo puts explored slots first, then orders by resource
 * type and then by resource name. A null point of interest only makes the slot fully transparent
 * and leaves its icon and tooltip as they were.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class FacilityOccurence : MonoBehaviour, IComparable<FacilityOccurence>
{
  public AgeTransform AgeTransform;
  public AgePrimitiveImage Image;
  private PointOfInterest facility;
  private ResourceDefinition resourceDefinition;
  private string resourceName = string.Empty;
  private Empire empire;
  private IGuiPanelHelper guiPanelHelper;
  /// <summary>
  /// Name of the gui element that supplies the placeholder icon.
  /// </summary>
  private static StaticString facilityUnknownName = (StaticString) "ResourceUnknown";

  public void RefreshContent(PointOfInterest facilityPoint, bool available, Empire empire, bool checkHasBeenExplored = true)
  {
    if (facilityPoint == null)
    {
      this.facility = null;
      this.empire = empire;
      this.AgeTransform.Alpha = 0.0f;
    }
    else
    {
      // The panel helper is fetched once and reused on later refreshes.
      if (this.guiPanelHelper == null)
      {
        this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
      }
      this.facility = facilityPoint;
      this.empire = empire;
      if (this.facility.PointOfInterestDefinition.TryGetValue((StaticString) "ResourceName", out this.resourceName))
        this.resourceDefinition = Databases.GetDatabase<ResourceDefinition>(false).GetValue((StaticString) this.resourceName);
      // Unavailable facilities are drawn at half opacity.
      this.AgeTransform.Alpha = !available ? 0.5f : 1f;
      // Passing false skips the exploration test and always shows the real facility.
      if (checkHasBeenExplored)
      {
        if (this.HasBeenExplored())
          this.ShowFacility();
        else
          this.ShowUnknownFacility();
      }
      else
        this.ShowFacility();
    }
  }

  public int CompareTo(FacilityOccurence other)
  {
    // Both slots must have been refreshed with a facility and a resource definition, since the
    // test and the comparison below dereference them.
    bool isExplored = this.HasBeenExplored();
    bool isOtherExplored = other.HasBeenExplored();
    if (isExplored && !isOtherExplored)
      return -1;
    if (!isExplored && isOtherExplored)
      return 1;
    // When exploration state matches, resource types decide; equal types fall back to a string
    // comparison of resource names.
    return this.resourceDefinition.ResourceType != other.resourceDefinition.ResourceType ? this.resourceDefinition.ResourceType.CompareTo(other.resourceDefinition.ResourceType) : this.resourceName.CompareTo(other.resourceName);
  }

  private void OnDestroy()
  {
    this.facility = null;
    this.resourceDefinition = null;
    this.empire = null;
    // Tooltip client data is cleared along with the other references when the object is destroyed.
    AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
    if (!(ageTooltip != null))
      return;
    ageTooltip.ClientData = null;
  }

  private bool HasBeenExplored()
  {
    IWorldPositionningService worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
    // Explored means the facility carries the RevealedFacility tag and the exploration bits at its
    // position share a bit with the empire's bits; e.g. 0b0100 & 0b0100 = 4 counts, 0b0010 &
    // 0b0100 = 0 does not.
    return this.facility.SimulationObject.Tags.Contains(Fortress.RevealedFacility) && (worldPositionningService.GetExplorationBits(this.facility.WorldPosition) & this.empire.Bits) > 0;
  }

  private void ShowFacility()
  {
    GuiElement guiElement;
    // A gui element named after the resource gives a resource tooltip; otherwise the improvement
    // named by the template's FacilityImprovement property is used.
    if (this.guiPanelHelper.TryGetGuiElement((StaticString) this.resourceName, out guiElement))
    {
      ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, this.empire);
      // Luxury resources also get the booster definition named "Booster" plus the resource name
      // attached to the tooltip.
      if (this.resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
      {
        IDatabase<BoosterDefinition> boosterDatabase = Databases.GetDatabase<BoosterDefinition>(false);
        if (boosterDatabase != null)
          resourceTooltipData.Constructible = boosterDatabase.GetValue((StaticString) ("Booster" + this.resourceDefinition.Name));
      }
      this.AgeTransform.AgeTooltip.Class = (string) resourceTooltipData.TooltipClass;
      this.AgeTransform.AgeTooltip.Content = this.resourceName;
      this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
    }
    else
    {
      ConstructibleTooltipData constructibleTooltipData = new ConstructibleTooltipData(this.empire, this.empire, this.facility.PointOfInterestImprovement);
      string facilityImprovementName;
      // When the template lacks the property, a warning is logged and the method returns before
      // the icon is set, so the image keeps its previous texture.
      if (this.facility.PointOfInterestDefinition.PointOfInterestTemplate.Properties.TryGetValue((StaticString) "FacilityImprovement", out facilityImprovementName))
      {
        if (this.guiPanelHelper.TryGetGuiElement((StaticString) facilityImprovementName, out guiElement))
        {
          this.AgeTransform.AgeTooltip.Class = Fortress.Facility;
          this.AgeTransform.AgeTooltip.Content = (string) guiElement.Name;
          this.AgeTransform.AgeTooltip.ClientData = constructibleTooltipData;
        }
      }
      else
      {
        Diagnostics.LogWarning("Could not find the FacilityImprovement property for the POI Template {0}", facilityImprovementName);
        return;
      }
    }
    Texture2D texture;
    if (this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
      this.Image.Image = texture;
    else
      this.Image.Image = AgeManager.Instance.FindDynamicTexture("#TempHD", false);
    ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
    if (extendedGuiElement == null)
      return;
    // Only an ExtendedGuiElement carries a color; any other element leaves the tint as it was.
    this.Image.TintColor = extendedGuiElement.Color;
  }

  private void ShowUnknownFacility()
  {
    // The placeholder is always half opaque regardless of availability, and the tint is reset so a
    // previous resource color does not carry over.
    this.AgeTransform.Alpha = 0.5f;
    this.Image.TintColor = Color.white;
    GuiElement guiElement;
    if (!this.guiPanelHelper.TryGetGuiElement(FacilityOccurence.facilityUnknownName, out guiElement))
    {
      Diagnostics.LogWarning("Could not find the GuiElement for {0}", facilityUnknownName);
    }
    else
    {
      Texture2D texture;
      if (this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
        this.Image.Image = texture;
      // Class and client data are cleared so the placeholder shows a plain text tooltip.
      this.AgeTransform.AgeTooltip.Class = string.Empty;
      this.AgeTransform.AgeTooltip.ClientData = null;
      // A revealed but unexplored facility reads as not discovered; one without the tag reads as
      // not revealed.
      if (this.facility.SimulationObject.Tags.Contains(Fortress.RevealedFacility))
        this.AgeTransform.AgeTooltip.Content = "%FacilityNotDiscoveredTooltip";
      else
        this.AgeTransform.AgeTooltip.Content = "%FacilityNotRevealedTooltip";
    }
  }
}
