/*
 * Shows a map resource deposit either as its real resource or as a generic unknown icon, and
 * orders deposits for listing. RefreshContent must run first, because it stores the deposit, the
 * empire and the resource definition that HasBeenExplored, the Show methods and CompareTo read. It
 * stops early, logging an error, when the deposit names no resource or the resource is missing
 * from the database. Exploration then decides which Show method runs.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResourceOccurence : MonoBehaviour, IComparable<ResourceOccurence>
{
   #region Unity Prefabs
   public AgeTransform AgeTransform;
   public AgePrimitiveImage	Image;
   #endregion

   #region Private Fields
   private	PointOfInterest	resourceDeposit;
   private	ResourceDefinition	resourceDefinition;
   private	Empire	empire;
   /// <summary>
   /// Fetched on the first RefreshContent and reused afterwards.
   /// </summary>
   private	IGuiPanelHelper	guiPanelHelper = null;
   private	string	resourceName = string.Empty;
   #endregion
   
   #region Public Methods
   /// <summary>
   /// GUI element key for the unknown-resource icon and tooltip.
   /// </summary>
   private static StaticString resourceUnknownName = new StaticString("ResourceUnknown");

   public void RefreshContent(PointOfInterest resourcePoint, bool available, Empire empire)
   {
      if (guiPanelHelper == null)
      {
         guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
         Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
      }
      resourceDeposit = resourcePoint;
      this.empire = empire;
      if (!resourceDeposit.PointOfInterestDefinition.TryGetValue("ResourceName", out this.resourceName))
      {
         Diagnostics.LogError("Could not find the ResourceName in the PointOfInterestDefinition {0}", new object[]
                              {
										resourceDeposit.PointOfInterestDefinition.PointOfInterestTemplateName
                              });
         return;
      }
      IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>();
      resourceDefinition = database.GetValue(resourceName);
      if (resourceDefinition == null)
      {
         Diagnostics.LogError("Could not find the ResourceDefinition {0}", new object[]
                              {
				resourceName
                              });
         return;
      }
      // Unavailable deposits are drawn at half alpha; ShowUnknownResource also forces half alpha,
      // so unexplored deposits look dimmed whatever the available flag says.
      AgeTransform.Alpha = (available ? 1f : 0.5f);
      if (HasBeenExplored())
      {
         ShowResource();
         return;
      }
      ShowUnknownResource();
   }
   /// <summary>
   /// Sorts explored deposits before unexplored ones, then by resource type order, then by resource
   /// name; both sides must already have been refreshed.
   /// </summary>
   public int CompareTo(ResourceOccurence other)
   {
      bool hasBeenExplored = HasBeenExplored();
      bool otherHasBeenExplored = other.HasBeenExplored();
      if (hasBeenExplored && !otherHasBeenExplored)
      {
         return -1;
      }
      if (!hasBeenExplored && otherHasBeenExplored)
      {
         return 1;
      }
      if (resourceDefinition.ResourceType != other.resourceDefinition.ResourceType)
      {
         return resourceDefinition.ResourceType.CompareTo(other.resourceDefinition.ResourceType);
      }
      return resourceName.CompareTo(other.resourceName);
   }
   #endregion
   
   #region Private Methods
   /// <summary>
   /// Drops the cached references and the tooltip's data so they are not held after the widget goes
   /// away.
   /// </summary>
   private void	OnDestroy()
   {
      resourceDeposit = null;
      resourceDefinition = null;
      empire = null;
      AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
      if (ageTooltip != null)
      {
         ageTooltip.ClientData = null;
      }
   }
   /// <summary>
   /// A deposit counts as explored only when three things hold: its definition names a
   /// VisibilityTechnology, the empire has researched that technology, and the exploration bits at
   /// its position share a bit with the empire's bits. A deposit without that key never counts as
   /// explored.
   /// </summary>
   private bool	HasBeenExplored()
   {
      IGameService gameService = Services.GetService<IGameService>();
      IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
      DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
      string technology = string.Empty;
      return resourceDeposit.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out technology) &&
        agency.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Researched 
          && (worldPositionningService.GetExplorationBits(resourceDeposit.WorldPosition) & this.empire.Bits) > 0;
   }
   private void	ShowResource()
   {
      GuiElement guiElement;
      if (!guiPanelHelper.TryGetGuiElement(resourceName, out guiElement))
      {
         Diagnostics.LogWarning("Could not find the GuiElement for resource {0}", new object[]
                                {
					resourceName
                                });
         return;
      }
      Texture2D image;
      if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
      {
         Image.Image = image;
      }
      ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
      if (extendedGuiElement != null)
      {
         Image.TintColor = extendedGuiElement.Color;
      }
      // Luxury resources also attach the booster named "Booster" plus the resource name to the
      // tooltip.
      ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, empire);
      if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
      {
         IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>();
         if (database != null)
         {
            resourceTooltipData.Constructible = database.GetValue("Booster" + resourceDefinition.Name);
         }
      }
      this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
      this.AgeTransform.AgeTooltip.Content = resourceName;
      this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
   }
   private void	ShowUnknownResource()
   {
      this.AgeTransform.Alpha = 0.5f;
      // The tint goes back to white because earlier content may have left a resource colour on the
      // image.
      this.Image.TintColor = Color.white;
      GuiElement guiElement;
      if (!guiPanelHelper.TryGetGuiElement(resourceUnknownName, out guiElement))
      {
         Diagnostics.LogWarning("Could not find the GuiElement for {0}", new object[]
                                {
					resourceUnknownName
                                });
         return;
      }
      Texture2D image;
      if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
      {
         Image.Image = image;
      }
      this.AgeTransform.AgeTooltip.Class = string.Empty;
      // Tooltip text comes from the unknown element's description, with no class and no data.
      this.AgeTransform.AgeTooltip.Content = guiElement.Description;
      this.AgeTransform.AgeTooltip.ClientData = null;
   }
   #endregion
}
