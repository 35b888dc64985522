/*
 * Fills one attribute row of a tooltip. The title, the description tooltip and a small icon come
 * from the GUI element for the attribute identifier. The value, or value and maximum, is read from
 * an attribute provider, and the value colour is chosen by the sign of the attribute's delta.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class FeatureItemAttribute : MonoBehaviour
{
  public AgeTransform AgeTransform;

  public AgePrimitiveImage Icon;
  public AgePrimitiveLabel Title;
  public AgePrimitiveLabel Value;
  public AgePrimitiveLabel Delta;

  /// <summary>
  /// Delta is left untinted, and a later SetContent recolours Value through RefreshDelta.
  /// </summary>
  public void SetColor(Color itemColor)
  {
    Icon.TintColor = itemColor;
    Title.TintColor = itemColor;
    Value.TintColor = itemColor;
  }

  public void SetContent(string identifier, string maxIdentifier, IGuiPanelHelper helper, IAttributeFeatureProvider target)
  {
    GuiElement element;
    Texture2D texture;
    if (helper.TryGetGuiElement(identifier, out element))
    {
      this.Title.Text = element.Title;
      this.AgeTransform.AgeTooltip.Content = element.Description;

      if (helper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out texture))
        this.Icon.Image = texture;

      ExtendedGuiElement extElement = element as ExtendedGuiElement;
      if (extElement != null)
        this.Title.TintColor = extElement.Color;
    }
    else
    {
      // Without a GUI element, the identifier itself is shown as the title.
      this.Title.Text = identifier;
      this.Value.Text = string.Empty;
    }

    float attributeValue = target.GetAttributeValue(identifier);
    this.Value.Text = GuiFormater.FormatGui(attributeValue, false, true,  false);

    // When a max identifier is given, both values are formatted the same way and joined by a
    // slash, so the row reads current/maximum.
    if (!string.IsNullOrEmpty(maxIdentifier))
    {
      attributeValue = target.GetAttributeValue(maxIdentifier);
      this.Value.Text += "/";
      this.Value.Text += GuiFormater.FormatGui(attributeValue, false, true, false);
    }

    // The delta of the maximum is used when one exists, otherwise the delta of the attribute
    // itself.
    string deltaIdentifier = !string.IsNullOrEmpty(maxIdentifier) ? maxIdentifier : identifier;
    this.RefreshDelta(target.GetAttributeDelta(deltaIdentifier));

    // Reserves room on the title's right for the value text plus 2 pixels, so the two labels do
    // not overlap.
    this.Title.AgeTransform.PixelMarginRight = 2f + this.Value.Font.ComputeTextWidth(this.Value.Text, this.Value.AutoTruncate, false);
  }

  private void RefreshDelta(float delta)
  {
    IGuiPanelHelper helper = Services.GetService<IGuiService>().GuiPanelHelper;
    Diagnostics.Assert(helper != null, "Unable to access GuiPanelHelper");
 
    string lookUpValue = string.Empty;
    // The sign picks one of three named GUI elements, whose colour, if it has one, tints the
    // value; an exact zero gets the normal style.
    if (delta < 0.0f)
      lookUpValue = "AttributeMalus";
    else if (delta > 0.0f)
      lookUpValue = "AttributeBonus";
    else
      lookUpValue = "AttributeNormal";

    GuiElement element;
    if (helper.TryGetGuiElement(lookUpValue, out element))
    {
      ExtendedGuiElement extElement = element as ExtendedGuiElement;
      if (extElement != null)
        this.Value.TintColor = extElement.Color;
    }
  }
}
