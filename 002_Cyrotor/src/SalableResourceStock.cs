/*
 * One selectable entry in a sale list for a resource amount. Bind must run first, because
 * RefreshContent builds the tooltip with the parent panel's empire and the toggle handler reports
 * to that panel. Each refresh stores the definition and the truncated quantity, loads the icon and
 * the localized name, and clears the selection. The entry is shown only when the quantity is
 * positive.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class SalableResourceStock : MonoBehaviour
{
   #region Unity Fields
   public AgeTransform	AgeTransform;
   public AgePrimitiveImage	ResourceImage;
   public AgePrimitiveLabel	QuantityLabel;
   public AgeControlToggle	SelectionToggle;
   #endregion

   #region Private Fields
   private	SalablesListPanel	parent = null;
   #endregion

   #region Properties
   public ResourceDefinition ResourceDefinition { get; set; }

   /// <summary>
   /// Set only when a GUI element matches the resource; otherwise it keeps its previous value.
   /// </summary>
   public string LocalizedResourceName { get; private set; }

   public int	Quantity { get; set; }
   #endregion

   #region Public Methods
   public void Bind(SalablesListPanel parent)
   {
      this.parent = parent;
   }

   public void Unbind()
   {
      this.parent = null;
   }

   public void RefreshContent(ResourceDefinition resourceDefinition, float quantity, SimulationObject context)
   {
      IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
      Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
      ResourceDefinition = resourceDefinition;
      // Casting truncates, so 7.9 becomes 7 and 0.6 becomes 0, which then hides the entry.
      Quantity = (int)quantity;
      GuiElement guiElement;
      if (guiPanelHelper.TryGetGuiElement(resourceDefinition.GetName(context), out guiElement))
      {
         LocalizedResourceName = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
         Texture2D image;
         if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out image))
         {
            ResourceImage.Image = image;
         }
         ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
         if (extendedGuiElement != null)
         {
            ResourceImage.TintColor = extendedGuiElement.Color;
         }
      }
      QuantityLabel.Text = GuiFormater.FormatGui(Quantity);
      // Every refresh deselects the entry.
      SelectionToggle.State = false;
      if (Quantity > 0)
      {
         this.AgeTransform.Enable = true;
         this.AgeTransform.Alpha = 1f;
         if (this.AgeTransform.AgeTooltip != null)
         {
            ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, parent.Empire);
            // Luxury resources get the booster named "Booster" plus the resource name in their
            // tooltip.
            if (resourceDefinition.ResourceType == global::ResourceDefinition.Type.Luxury)
            {
               IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>();
               if (database != null)
               {
                  resourceTooltipData.Constructible = database.GetValue("Booster" + resourceDefinition.Name);
               }
            }
            this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
            this.AgeTransform.AgeTooltip.Content = resourceDefinition.Name;
            this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
            return;
         }
      }
      else
      {
         // Nothing to sell: the entry is disabled and nearly transparent rather than fully
         // invisible, and its tooltip is emptied.
         this.AgeTransform.Enable = false;
         this.AgeTransform.Alpha = 0.005f;
         if (this.AgeTransform.AgeTooltip != null)
         {
            this.AgeTransform.AgeTooltip.Class = string.Empty;
            this.AgeTransform.AgeTooltip.Content = string.Empty;
            this.AgeTransform.AgeTooltip.ClientData = null;
         }
      }
   }
   #endregion

   #region Unity Methods
   /// <summary>
   /// Toggle callback that forwards this entry to the bound parent panel.
   /// </summary>
   private void OnToggleCB(GameObject obj)
   {
      this.parent.OnToggleSalableResourceStock(this);
   }
   #endregion
}
