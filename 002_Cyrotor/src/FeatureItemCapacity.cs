/*
 * Fills a unit ability entry with an icon, an optional title and a tooltip, all taken from the GUI
 * element keyed by the ability name followed by its level.
 */
using System.Linq;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class FeatureItemCapacity : MonoBehaviour
{
  // Used for units.

  public AgePrimitiveLabel Title;
  public AgePrimitiveImage Icon;
  // Use an ageTransform because sometimes this component maybe is use without a Title. We cannot have a title with a tooltip.
  public AgeTooltip Tooltip;

  public void SetContent(UnitAbilityReference abilityReference, IGuiPanelHelper guiPanelHelper)
  {
    if (this.Title != null)
      this.Title.Text = abilityReference.Name;

    // Negative levels are clamped to 0, so a level of -1 appends "0" to the name and a level of 2
    // appends "2".
    string abilityName = abilityReference.Name + Mathf.Max(abilityReference.Level, 0);
    GuiElement abilityGuiElement;
    if (!guiPanelHelper.TryGetGuiElement(abilityName, out abilityGuiElement))
    {
      Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the ability {0}", abilityName);
      // On a failed lookup, the title keeps the raw ability name, and the icon and tooltip keep
      // whatever they held before.
      return;
    }

    Texture2D texture;
    if (guiPanelHelper.TryGetTextureFromIcon(abilityGuiElement, GuiPanel.IconSize.Small, out texture))
    {
      this.Icon.Image = texture;
      this.Icon.AgeTransform.Visible = true;
    }
    else
    {
      Cyrotor.Diagnostics.LogWarning("Cannot find a texture Small in the GuiElement {0}", abilityName);
      this.Icon.AgeTransform.Visible = false;
    }

    if (this.Title != null)
    {
      this.Title.AgeTransform.Visible = true;
      this.Title.Text = AgeLocalizer.Instance.LocalizeString(abilityGuiElement.Title);
    }

    // The tooltip shows the localized title, a blank line and the localized description.
    this.Tooltip.Content = AgeLocalizer.Instance.LocalizeString(abilityGuiElement.Title) + "\n \n" + AgeLocalizer.Instance.LocalizeString(abilityGuiElement.Description);
  }
}
