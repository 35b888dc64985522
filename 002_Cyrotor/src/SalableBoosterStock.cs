/*
 * One selectable entry in a sale list for a stack of identical boosters. Bind stores the stack and
 * the owning SalablesListPanel. RefreshContent copies the icon, tint, count and tooltip from the
 * stack, and toggling the entry reports back to the panel. Both need Bind first, while the
 * read-only properties return null, 0 or an empty string when unbound.
 */
using UnityEngine;

public class SalableBoosterStock : MonoBehaviour
{
   #region Unity Fields
   public AgeTransform	AgeTransform;
   public AgePrimitiveImage	BoosterImage;
   public AgePrimitiveLabel	QuantityLabel;
   public AgeControlToggle	SelectionToggle;
   #endregion

   #region Private Fields
   private	SalablesListPanel	parent = null;
   #endregion

   #region Public Methods
   public void Bind(GuiStackedBooster guiStackedBooster, SalablesListPanel parent)
   {
      this.GuiStackedBooster = guiStackedBooster;
      this.parent = parent;
   }

   public void Unbind()
   {
      this.parent = null;
      this.GuiStackedBooster = null;
   }

   public void RefreshContent()
   {
      this.BoosterImage.Image = this.GuiStackedBooster.IconTexture;
      this.BoosterImage.TintColor = this.GuiStackedBooster.IconColor;
      this.QuantityLabel.Text = this.GuiStackedBooster.Quantity.ToString();
      this.AgeTransform.AgeTooltip.Class = this.GuiStackedBooster.BoosterDefinition.TooltipClass;
      this.AgeTransform.AgeTooltip.Content = this.GuiStackedBooster.BoosterDefinition.Name;
      // The stack itself becomes the tooltip data.
      this.AgeTransform.AgeTooltip.ClientData = this.GuiStackedBooster;
   }
   #endregion

   #region Unity Methods
   private void OnToggleCB(GameObject obj)
   {
      this.parent.OnToggleSalableBoosterStock(this);
   }
   #endregion

   #region Public Properties
   public BoosterDefinition BoosterDefinition
   {
      get
      {
         if (this.GuiStackedBooster == null)
         {
            return null;
         }
         return this.GuiStackedBooster.BoosterDefinition;
      }
   }

   public int Quantity
   {
      get
      {
         if (this.GuiStackedBooster == null)
         {
            return 0;
         }

         return this.GuiStackedBooster.Quantity;
      }
   }

   public string LocalizedName
   {
      get
      {
         if (this.GuiStackedBooster == null)
         {
            return string.Empty;
         }
         return this.GuiStackedBooster.LocalizedName;
      }
   }

   /// <summary>
   /// Set by Bind and cleared by Unbind; every other member reads through it.
   /// </summary>
   public GuiStackedBooster GuiStackedBooster { get; private set; }
   #endregion
}
