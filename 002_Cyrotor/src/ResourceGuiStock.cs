/*
 * Shows one resource's stock for a bound empire and, when a matching booster exists, lets the
 * player buy and activate it. Bind must run before SetContent, because SetContent resolves the
 * icon name and the booster prerequisites against the bound empire. RefreshContent only logs a
 * warning while no empire is bound. Update re-runs RefreshContent RefreshRate times per second
 * once both an empire and a resource name are set. Each refresh first recomputes the booster
 * highlights and the active flag, then uses them to decide whether the widget is hidden.
 * Activating goes through a yes/no panel, and a Yes answer posts a buyout order for the selected
 * booster.
 */
using System;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class ResourceGuiStock : MonoBehaviour
{

   #region Unity Fields
   public AgeTransform	AgeTransform;
   public AgePrimitiveImage	Image;
   public AgePrimitiveLabel	QuantityLabel;
   public AgeControlButton	ActivateButton;
   public AgeTransform	AvailableHighlight;
   public AgeTransform	ActiveHighlight;
   public AgePrimitiveImage	Background;
   /// <summary>
   /// Refreshes per second used by Update; 15 gives an interval of 1/15, about 0.067 seconds, and
   /// zero or less stops the periodic refresh.
   /// </summary>
   public float	RefreshRate = 15f;
   #endregion

   #region Fields
   private	ResourceDefinition	resourceDefinition;
   private	string	resourceName;
   /// <summary>
   /// Booster chosen by SetContent for this resource, or null when no candidate passed its
   /// prerequisites; it drives the button, the highlights and the booster state shown in the
   /// tooltip.
   /// </summary>
   private	DepartmentOfPlanificationAndDevelopment.ConstructibleElement	constructibleElement = null;
   private	Empire	empire = null;
   private	DepartmentOfTheTreasury	departmentOfTheTreasury = null;
   private	DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = null;
   /// <summary>
   /// Time.time of the last periodic check in Update.
   /// </summary>
   private	float	lastRefreshedTime = 0f;
   /// <summary>
   /// Set by RefreshBoosterAvailability whenever the planning department returns a booster object
   /// for the selected element; it keeps the widget visible even with zero stock.
   /// </summary>
   private	bool	isBoosterActive = false;
   /// <summary>
   /// Reset to true by SetContent and cleared only for an instant Lavapool booster whose duration
   /// is zero or unparsable.
   /// </summary>
   private	bool	askConfirmationOnActivate = true;
   #endregion

   #region Unity Methods
   /// <summary>
   /// Button handler: with no booster selected it does nothing, otherwise it opens a yes/no panel
   /// whose answer reaches OnPostOrderBuyoutAndActivateBooster.
   /// </summary>
   protected void OnActivateBooster(GameObject obj)
   {
      if (constructibleElement == null)
      {
         return;
      }
      string order = "%ConfirmOrderBuyoutAndActivateBooster";
      // A booster whose effects transfer the Lavapool resource gets its own confirmation text
      // instead of the generic one.
      if (constructibleElement is BoosterDefinition)
      {
         var bd = constructibleElement as BoosterDefinition;
         if (DoesBoosterTransferResource(bd, DepartmentOfTheTreasury.Resources.Lavapool))
         {
            order = "%ConfirmationOrderBuyoutLavapool";
         }
      }
      MessagePanel.Instance.Show(order, "%Confirmation", 
                                 MessagePanelButtons.YesNo, 
                                 this.OnPostOrderBuyoutAndActivateBooster,
                                 MessagePanelType.INFORMATIVE); 
   }

   /// <summary>
   /// Returns true as soon as any transfer entry of any effect names the given resource; null or
   /// empty effect and transfer arrays are skipped, so a booster without effects yields false.
   /// </summary>
   private bool DoesBoosterTransferResource(BoosterDefinition definition, string resourceName)
   {
      if (definition.Effects != null && definition.Effects.Length > 0)
      {
         for (int e = 0; e < definition.Effects.Length; e++)
         {
            if (definition.Effects[e].Transfer != null && definition.Effects[e].Transfer.Length > 0)
            {
               for (int t = definition.Effects[e].Transfer.Length, i = 0; i < t; i++)
               {
                  if (definition.Effects[e].Transfer[i].ResourceName == resourceName)
                  {
                     return true;
                  }
               }
            }
         }
      }
      return false;
   }

   private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
   {
      // The hidden state sets alpha to 0.005, which still passes the positive-alpha test here.
      if (AgeTransform.Visible == true && AgeTransform.Alpha > 0f)
      {
         // the value of the panel are dirty, make it update itself (updating every frame would be too costly)
         if (e.ResourcePropertyName == this.resourceName)
         {
            this.RefreshContent();
         }
      }
   }
   #endregion

   #region Properties
   /// <summary>
   /// Hidden when stock is zero or below and no booster of this resource is active; isBoosterActive
   /// is only current after RefreshBoosterAvailability has run.
   /// </summary>
   public bool Hidden
   {
      get
      {
         return this.Quantity <= 0f && !isBoosterActive;
      }
   }
   #endregion

   #region Public Properties
   /// <summary>
   /// Reads the bound empire's stock of the current resource from the treasury; a failed lookup is
   /// logged and the out value is returned anyway, so Bind must have run.
   /// </summary>
   public float Quantity
   {
      get
      {
         float result = 0f;
         bool successResource = departmentOfTheTreasury.TryGetResourceStockValue(this.empire.SimulationObject, this.resourceName, out result, false);
         if (!successResource)
         {
            Diagnostics.LogError("Can't get resource stock value (resource name: '{0}') on simulation object '{1}'.", new object[]
                                 {
												this.resourceName, 
												this.empire.SimulationObject
                                 });
         }
         return result;
      }
   }
   #endregion

   #region Public Methods
   /// <summary>
   /// Rebinding first drops the previous empire's references, then caches the treasury and planning
   /// departments that Quantity and the booster checks use.
   /// </summary>
   public void Bind(Empire empire)
   {
      if (this.empire != null)
      {
         this.Unbind();
      }

      this.empire = empire;
      departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
      departmentOfPlanificationAndDevelopment = this.empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
   }

   /// <summary>
   /// Keeps the resource content and the selected booster; only the empire links are dropped, so
   /// Update stops refreshing until the next Bind.
   /// </summary>
   public void Unbind()
   {
      this.departmentOfTheTreasury = null;
      this.departmentOfPlanificationAndDevelopment = null;
      this.empire = null;
   }

   public void RefreshContent()
   {
      if (empire == null)
      {
         Diagnostics.LogWarning("Trying to refresh a ResourceGuiStock while the current empire is null");
         return;
      }

      // Must run before the Hidden test because it updates isBoosterActive.
      this.RefreshBoosterAvailability();
      if (Hidden)
      {
         // Hidden state: input disabled and alpha near zero rather than zero, with the tooltip
         // emptied so nothing shows on hover.
         AgeTransform.Enable = false;
         AgeTransform.Alpha = 0.005f;
         if (AgeTransform.AgeTooltip != null)
         {
            AgeTransform.AgeTooltip.Class = string.Empty;
            AgeTransform.AgeTooltip.Content = string.Empty;
            AgeTransform.AgeTooltip.ClientData = null;
         }
      }
      else
      {
         AgeTransform.Enable = true;
         AgeTransform.Alpha = 1f;
         if (this.AgeTransform.AgeTooltip != null)
         {
            ResourceTooltipData resourceTooltipData = new ResourceTooltipData(this.resourceDefinition, this.empire);
            // The tooltip shows booster state only when a booster was selected for this resource.
            if (this.constructibleElement != null)
            {
               resourceTooltipData.Constructible = this.constructibleElement;
               resourceTooltipData.ShowBoosterState = true;
            }
            this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
            this.AgeTransform.AgeTooltip.Content = this.resourceDefinition.Name;
            this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
         }
      }

      // Stock is floored before formatting, so 12.7 displays as 12.
      QuantityLabel.Text = GuiFormater.FormatGui(Mathf.Floor(Quantity), false, false, false, 1);
   }

   /// <summary>
   /// Replaces any previous resource, loads its small icon and tint, then picks a booster: first
   /// "Booster" plus the resource name, then the same name with a "Lavapool" suffix, each kept only
   /// if its prerequisites pass for the bound empire. For a resource named X that means BoosterX,
   /// then BoosterXLavapool.
   /// </summary>
   public void SetContent(ResourceDefinition resourceDefinition)
   {
      if (!string.IsNullOrEmpty(this.resourceName))
      {
         this.UnsetContent();
      }

      // Confirmation defaults to on for every new resource.
      this.askConfirmationOnActivate = true;
      this.resourceDefinition = resourceDefinition;
      this.resourceName = resourceDefinition.Name;

      IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
      GuiElement guiElement;
      if (guiPanelHelper.TryGetGuiElement(resourceDefinition.GetName(this.empire), out guiElement))
      {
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
      }

      IDatabase<BoosterDefinition> boosterDefinitionDatabase = Databases.GetDatabase<BoosterDefinition>();
      if (boosterDefinitionDatabase != null)
      {
         BoosterDefinition boosterDefinition = null;
         if (boosterDefinitionDatabase.TryGetValue("Booster" + this.resourceName, out boosterDefinition) && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, boosterDefinition, new string[]
                                                                                                                                                                        {
									ConstructionFlags.Prerequisite 
                                                                                                                                                                        }))
         {
            this.constructibleElement = boosterDefinition;
         }
         else
         {
            if (boosterDefinitionDatabase.TryGetValue("Booster" + this.resourceName + "Lavapool", out boosterDefinition) && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, boosterDefinition, new string[]
                                                                                                                                                                                   {
									    ConstructionFlags.Prerequisite 
                                                                                                                                                                                   }))
            {
               this.constructibleElement = boosterDefinition;

               // TryParse leaves 0 on failure, so an unparsable duration counts the same as a zero
               // one.
               int result = 0;
               int.TryParse(boosterDefinition.XmlSerializableDuration, out result);
               // Only an instant booster with no duration turns confirmation off.
               if (boosterDefinition.BoosterType == BoosterDefinition.Type.Instant && result == 0)
               {
                  this.askConfirmationOnActivate = false;
               }
            }
         }
      }
   }

   /// <summary>
   /// Clears the resource and the selected booster; a null resourceName also makes Update skip
   /// refreshing.
   /// </summary>
   public void UnsetContent()
   {
      this.constructibleElement = null;
      this.Image.Image = null;
      this.resourceName = null;
      this.resourceDefinition = null;
   }
   #endregion

   #region Private Methods
   private void OnDestroy()
   {
      // With RefreshRate at zero, any later Update call skips the refresh.
      RefreshRate = 0.0f;
   }

   /// <summary>
   /// Runs after the confirmation panel closes; anything but Yes, or a missing game, player
   /// repository or active player controller, ends without posting.
   /// </summary>
   private void OnPostOrderBuyoutAndActivateBooster(object sender, MessagePanelResultEventArgs e)
   {
      if (e.Result != MessagePanelResult.Yes)
      {
         return;
      }
      IGameService gameService = Services.GetService<IGameService>();
      if (gameService == null || gameService.Game == null)
      {
         return;
      }
      IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
      if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
      {
         return;
      }
      // The order targets the active player's empire by index and names the selected booster.
      OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.constructibleElement.Name, 0uL, false);
      playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
      var audioService = Services.GetService<IAudioEventService>();
      // Luxury resources play one interface sound and every other resource type plays the other.
      if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
      {
         audioService.Play2DEvent("Gui/Interface/BoosterLuxe");
      }
      else
      {
         audioService.Play2DEvent("Gui/Interface/BoosterStrat");
      }
   }
   /// <summary>
   /// Sets four visual states. Available and running shows the button, the background and the
   /// active highlight. Available and idle shows the available highlight instead. Unavailable hides
   /// the button and background but keeps the active highlight while the booster has time left. No
   /// booster hides everything.
   /// </summary>
   private void RefreshBoosterAvailability()
   {
      if (this.constructibleElement != null)
      {
         var dopad = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
         var booster = dopad.GetActiveBooster(this.constructibleElement.Name);
         // Active here means a booster object exists, even with no remaining time, whereas the
         // highlights below also need RemainingTime above zero.
         this.isBoosterActive = (booster != null);

         // Available needs met prerequisites, affordable instant costs and the strategic
         // one-at-a-time rule, all together.
         var availableBoosterPrereq = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.empire, 
                                                                                              this.constructibleElement, 
                                                                                              new string[] { ConstructionFlags.Prerequisite })
                                      && this.departmentOfTheTreasury.CheckConstructibleInstantCosts(this.empire, this.constructibleElement)
                                      && StrategicBoosterConditionAreValid();
         
         if (availableBoosterPrereq)
         {
            this.Background.AgeTransform.Visible = true;
            this.ActivateButton.AgeTransform.Visible = true;
            
            if (booster != null && booster.RemainingTime > 0)
            {
               AvailableHighlight.Visible = false;
               ActiveHighlight.Visible = true;
            }
            else
            {
               AvailableHighlight.Visible = true;
               ActiveHighlight.Visible = false;
            }
         }
         else
         {
            this.Background.AgeTransform.Visible = false;
            this.ActivateButton.AgeTransform.Visible = false;
           
            AvailableHighlight.Visible = false;
            
            if (booster != null && booster.RemainingTime > 0)
            {
               ActiveHighlight.Visible = true;
            }
            else
            {
               ActiveHighlight.Visible = false;
            }
         }
      }
      else
      {
         this.Background.AgeTransform.Visible = false;
         this.ActivateButton.AgeTransform.Visible = false;
         AvailableHighlight.Visible = false;
         ActiveHighlight.Visible = false;
      }
   }

   /// <summary>
   /// Only elements whose serializable name contains "Strategic" are limited. They stay valid when
   /// there is no active-booster list or when this same booster is already active. They are refused
   /// while any other strategic resource booster is active.
   /// </summary>
   private bool StrategicBoosterConditionAreValid()
   {
      if (!this.constructibleElement.XmlSerializableName.Contains("Strategic"))
      {
         return true;
      }
      Booster[] boosters = departmentOfPlanificationAndDevelopment.GetActiveBoosters();
      if (boosters == null)
      {
         return true;
      }
      if (boosters.Any((Booster match) => match.BoosterDefinition.Name == constructibleElement.Name))
      {
         return true;
      }
      if (departmentOfPlanificationAndDevelopment.IsThereSomeActiveStrategicResourceBooster())
      {
         return false;
      }
      return true;
   }

   /// <summary>
   /// Throttled refresh: with RefreshRate 15 and the last check at 2.0 s, the next refresh happens
   /// at or after about 2.067 s. The timestamp advances even when nothing is bound.
   /// </summary>
   private void Update()
   {
      if (this.RefreshRate > 0.0f)
      {
         if (Time.time >= this.lastRefreshedTime + 1.0f / this.RefreshRate)
         {
            if (this.empire != null && !string.IsNullOrEmpty(this.resourceName))
            {
               this.RefreshContent();
            }
            this.lastRefreshedTime = Time.time;
         }
      }
   }
   #endregion
}
