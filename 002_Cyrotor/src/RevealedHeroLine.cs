/*
 * Writes one line about a hero that has been revealed, with the hero's portrait and a localized
 * sentence coloured by empire.
 */
using UnityEngine;
using Cyrotor;

public class RevealedHeroLine : MonoBehaviour
{
   #region Unity Fields
   public AgeTransform	AgeTransform;
   public AgePrimitiveImage	HeroPortrait;
   public AgePrimitiveLabel	RevealDescription;
   #endregion

   #region Private Variables
   /// <summary>
   /// Colour-key buffers: temp gets the revealed empire's key and temp2 the revealing empire's key.
   /// </summary>
   private	string	temp = string.Empty;
   private	string	temp2 = string.Empty;
   #endregion

   #region Public Methods
   public void RefreshContent(Empire revealingEmpire, Empire revealedEmpire, Unit hero)
   {
      Diagnostics.Assert(revealingEmpire != null, "Invalid revealing empire");
      Diagnostics.Assert(revealedEmpire != null, "Invalid revealed empire");
      Diagnostics.Assert(hero != null, "Invalid hero");

      GuiHero guiHero = new GuiHero(hero, null);
      HeroPortrait.Image = guiHero.GetPortraitTexture(GuiPanel.IconSize.Large);
      var revealedDoi = revealedEmpire.GetAgency<DepartmentOfIntelligence>();
      IGarrison garrison;
      InfiltrationProcessus.InfiltrationState infiltrationState;
      // A spy still placed in a City gets the reveal text naming the hero and the city. The hero's
      // name carries its owner's colour key and ends with #REVERT#, and the city name carries the
      // revealing empire's colour. A garrison that is not a City leaves the label unchanged.
      if (revealedDoi.TryGetGarrisonForSpy(hero.GUID, out garrison, out infiltrationState))
      {
         var city = garrison as City;
         if (city != null)
         {
            AgeUtils.ColorToHexaKey(revealedEmpire.Color, out temp);
            AgeUtils.ColorToHexaKey(revealingEmpire.Color, out temp2);
            RevealDescription.Text = string.Format(
               AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealHeroFormat"),
               temp + hero.UnitDesign.LocalizedName + "#REVERT#", temp2 + city.LocalizedName);
         }
      }
      else
      {
         // Without a garrison, the reveal-and-wound text is used, with only the coloured hero
         // name.
         AgeUtils.ColorToHexaKey(revealedEmpire.Color, out temp);
         AgeUtils.ColorToHexaKey(revealingEmpire.Color, out temp2);
         RevealDescription.Text = string.Format(
               AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealAndWoundHeroFormat"),
               temp + hero.UnitDesign.LocalizedName + "#REVERT#");
      }
   }
   #endregion
}
