/*
 * One toggle in a filter bar, tied to a category and to the FilterTogglesContainer that owns it.
 * SetContent looks up the gui element named prefix + "Filter" + category, e.g. prefix "Shop" and
 * category "Food" gives "ShopFilterFood". That element supplies the label text, icon and tooltip,
 * laid out according to the container's ShowIcons and ShowLabels. Clicks reach the container's
 * OnToggleFilter with this toggle; if the element is missing, only an error is logged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FilterToggle : MonoBehaviour
{
  public AgePrimitiveImage IconImage;
  public AgePrimitiveLabel FilterLabel;
  private string labelBaseText;
  private GuiElement filterGuiElement;
  private FilterTogglesContainer parent;

  public StaticString Category { get; private set; }

  public AgeTransform AgeTransform
  {
    get
    {
      // Looked up with GetComponent on this same object each time the property is read.
      AgeTransform componentInParent = this.GetComponent<AgeTransform>();
      if (componentInParent == null)
        Diagnostics.Assert(componentInParent != null, "The FilterTogglesContainer does not contain a AgeTransform component");
      return componentInParent;
    }
  }

  public AgeControlToggle Toggle
  {
    get
    {
      AgeControlToggle componentInParent = this.GetComponent<AgeControlToggle>();
      Diagnostics.Assert(componentInParent != null, "The {0} does not contain a AgeControlToggle component", this.name);
      return componentInParent;
    }
  }

  public void SetContent(StaticString category, string guiElementPrefix, FilterTogglesContainer parent)
  {
    this.Category = category;
    this.parent = parent;
    IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
    Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
    string guiElementName = guiElementPrefix + "Filter" + (string) this.Category;
    if (!guiPanelHelper.TryGetGuiElement((StaticString) guiElementName, out this.filterGuiElement))
    {
      Diagnostics.LogError("Please add a GuiElement {0} to show the new category tab!", guiElementName);
    }
    else
    {
      this.labelBaseText = AgeLocalizer.Instance.LocalizeString(this.filterGuiElement.Title);
      Texture2D texture;
      if (guiPanelHelper.TryGetTextureFromIcon(this.filterGuiElement, GuiPanel.IconSize.Small, out texture))
        this.IconImage.Image = texture;
      this.IconImage.AgeTransform.Visible = this.parent.ShowIcons;
      this.FilterLabel.AgeTransform.Visible = this.parent.ShowLabels;
      this.RefreshLabel(0, false);
      // An icon shown alone is centered by anchoring at 50% and shifting left by half its width,
      // e.g. a width of 32 gives an offset of -16.
      if (this.parent.ShowIcons && !this.parent.ShowLabels)
      {
        this.IconImage.AgeTransform.PercentLeft = 50f;
        this.IconImage.AgeTransform.PixelOffsetLeft = (float) -((double) this.IconImage.AgeTransform.Width * 0.5);
      }
      else if (!this.parent.ShowIcons && this.parent.ShowLabels)
      {
        this.FilterLabel.AgeTransform.PercentLeft = 50f;
        this.FilterLabel.AgeTransform.PixelOffsetLeft = (float) -((double) this.IconImage.AgeTransform.Width * 0.5);
      }
      this.RefreshTooltip(string.Empty);
    }
  }

  public void UnsetContent()
  {
    this.filterGuiElement = null;
    this.parent = null;
    this.Category = null;
  }

  /// <summary>
  /// The label always restarts from the localized base text, so counts never accumulate; e.g.
  /// "Food" with 3 items becomes "Food (3)".
  /// </summary>
  public void RefreshLabel(int itemsCount = 0, bool withCount = false)
  {
    this.FilterLabel.Text = this.labelBaseText;
    if (!withCount)
      return;
    AgePrimitiveLabel agePrimitiveLabel = this.FilterLabel;
    string text = agePrimitiveLabel.Text;
    agePrimitiveLabel.Text = text + " (" + itemsCount + ")";
  }

  public void RefreshTooltip(string tooltipOverride = "")
  {
    AgeTooltip ageTooltip = this.AgeTransform.AgeTooltip;
    // Without a tooltip component nothing happens; an empty override falls back to the gui
    // element's description.
    if (!(bool)ageTooltip)
      return;
    if (string.IsNullOrEmpty(tooltipOverride))
      ageTooltip.Content = this.filterGuiElement.Description;
    else
      ageTooltip.Content = tooltipOverride;
  }

  /// <summary>
  /// Forwards the click to the owning container, passing this toggle.
  /// </summary>
  private void OnToggleFilterCB(GameObject obj)
  {
    this.parent.OnToggleFilter(this);
  }
}
