/*
 * Displays one resource amount with its icon, tint and tooltip; each RefreshContent call rebuilds
 * all three from the given definition, value and empire, and the widget keeps no state of its own.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResourceLeech : MonoBehaviour
{
   #region Unity Properties
   public AgeTransform AgeTransform;
   public AgePrimitiveImage Image;
   public AgePrimitiveLabel QuantityLabel;
   #endregion

   #region Public Methods
   public void RefreshContent(ResourceDefinition resourceDefinition, float value, Empire empire)
   {
      IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;

      GuiElement guiElement;
      // When no GUI element matches the empire-specific name, the icon and tint keep whatever they
      // showed before.
      if (guiPanelHelper.TryGetGuiElement(resourceDefinition.GetName(empire), out guiElement))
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
      // Values under 10, such as 4.5, pass 2 as the final formatting argument; 10 or more pass 1.
      QuantityLabel.Text = GuiFormater.FormatGui(value, false, false, true, value < 10f ? 2 : 1);

      if (this.AgeTransform.AgeTooltip != null)
      {
         ResourceTooltipData resourceTooltipData = new ResourceTooltipData(resourceDefinition, empire);
         this.AgeTransform.AgeTooltip.Class = resourceTooltipData.TooltipClass;
         this.AgeTransform.AgeTooltip.Content = resourceDefinition.Name;
         this.AgeTransform.AgeTooltip.ClientData = resourceTooltipData;
      }
   }
   #endregion
}
