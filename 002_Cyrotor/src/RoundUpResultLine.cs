/*
 * Shows a spy's portrait and the localized outcome of an anti-spy action against that spy; a null
 * spy leaves the line untouched.
 */
using UnityEngine;
using Cyrotor.Unity.Gui;

public class RoundUpResultLine : MonoBehaviour
{
   #region Unity Fields
   public AgePrimitiveImage	SpyPortrait;
   public AgePrimitiveLabel	AntiSpyOutcomeTitle;
   #endregion

   #region Public Methods
   public void RefreshContent(Unit spy, string baseFormat, DepartmentOfIntelligence.AntiSpyResult antiSpyResult, IGuiPanelHelper panelHelper)
   {
      if (spy == null)
      {
         return;
      }
      GuiHero guiHero = new GuiHero(spy, null);
      SpyPortrait.Image = guiHero.GetPortraitTexture(GuiPanel.IconSize.Large);
      // The localization key is baseFormat followed by the result's enum name, so a base "%A" and
      // a result named B look up "%AB"; the spy's title fills the format.
      AntiSpyOutcomeTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat + antiSpyResult), guiHero.Title);
   }
   #endregion
}
