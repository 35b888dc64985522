/*
 * Notification panel for wonder events. The GUI element key is the event name followed by the
 * wonder event type, with NoRefund appended for failures that returned no dust. That element
 * supplies the title, icon, description and effect subtitle. The sub box shows the wonder with a
 * tooltip of the wonder's class; its text lists refunded resources for failures with dust, and
 * otherwise the wonder's title. For building events, $Empire in the description is replaced by a
 * localized your-empire or another-empire phrase.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Linq;
using UnityEngine;

public class NotificationPanelWonder : NotificationPanelBase
{
  public AgePrimitiveLabel Description;
  public AgeTransform SubBoxGroup;
  public AgePrimitiveLabel SubBoxTitle;
  public AgePrimitiveLabel SubBoxText;

  /// <summary>
  /// Cached in OnInitialize from the sub box text's own tooltip component.
  /// </summary>
  AgeTooltip subBoxTooltip;

  protected override void DefineAutoPopupStatus()
  {
    base.DefineAutoPopupStatus();
    this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationWonder;
  }

  protected override void OnSwitchAutoPopupCB(GameObject obj)
  {
    this.guiNotificationSettingsService.AutoPopupNotificationWonder = this.autoPopupToggle.State;
    base.DefineAutoPopupStatus();
  }

  protected override IEnumerator OnInitialize()
  {
    subBoxTooltip = this.SubBoxText.GetComponent<AgeTooltip>();
    return base.OnInitialize();
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);

    if (this.guiNotification != null)
    {
      // Get some info about the wonder.
      GuiNotificationWonder notification = this.guiNotification as GuiNotificationWonder;
      StaticString eventFullName = $"{notification.RaisedEvent.EventName}{notification.Type}";
      // For example, event E of type Failed with a dust refund of 0 gives the key EFailedNoRefund,
      // while a refund of 50 keeps EFailed.
      if (notification.Type == EventWonder.EventWonderType.Failed && notification.DustRefund == 0)
        eventFullName += "NoRefund";

      GuiElement guiElement;
      if (notification != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(eventFullName, out guiElement))
      {
        ExtendedGuiElement notifGuiElement = guiElement as ExtendedGuiElement;
        // Only an extended GUI element fills the panel; a plain element leaves it as it was.
        if (notifGuiElement != null)
        {
          // Event name.
          this.Title.Text = notifGuiElement.Title;
          // The subtitle is a localization key built from the full event name, such as
          // %NotificationEFailedEffectTitle.
          this.SubBoxTitle.Text = $"%Notification{eventFullName}EffectTitle";

          // Sub box.
          this.subBoxTooltip.Class = notification.Wonder.TooltipClass;
          this.subBoxTooltip.Content = notification.Wonder.Name;
          this.subBoxTooltip.ClientData = notification.Wonder;

          Texture2D textureIcon;
          if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out textureIcon))
            this.Icon.Image = textureIcon;

          GuiElement wonderGuiElement;
          Texture2D textureImage;
          if (base.GuiService.GuiPanelHelper.TryGetGuiElement(notification.Wonder.Name, out wonderGuiElement) &&
              base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(wonderGuiElement, GuiPanel.IconSize.MoodVictory, out textureImage))
              this.ImmersiveImage.Image = textureImage;

          this.SubBoxGroup.Visible = true;
          if (notification.Type == EventWonder.EventWonderType.Failed)
          {
            var resourcesRefunded = new System.Collections.Generic.List<DroppableResource>();
            if (notification.DustRefund > 0)
            {
              // The refund list holds the dust first, then every wonder cost other than production
              // at its current value truncated to int; dust 50 plus a cost of 30.7 in another
              // resource lists 50 and 30.
              resourcesRefunded.Add(new DroppableResource(DepartmentOfTheTreasury.Resources.EmpireMoney, (int)notification.DustRefund));
              for (int costIndex = 0; costIndex < notification.Wonder.Costs.Length; costIndex++)
              {
                IConstructionCost cost = notification.Wonder.Costs[costIndex];
                if (cost.ResourceName != DepartmentOfTheTreasury.Resources.Production)
                  resourcesRefunded.Add(new DroppableResource(cost.ResourceName, (int)cost.GetValue()));
              }
              this.SubBoxText.Text = string.Join(", ", resourcesRefunded.Select(refund => refund.ToGuiString()).ToArray<string>());
            }
            else if (wonderGuiElement != null)
              this.SubBoxText.Text = wonderGuiElement.Title;
          }
          else if (wonderGuiElement != null)
            this.SubBoxText.Text = wonderGuiElement.Title;

          // Description.
          string descriptionText = AgeLocalizer.Instance.LocalizeString(notifGuiElement.Description);
          // Replace empire name.
          if (notification.Type == EventWonder.EventWonderType.Building && notification.BuilderEmpire != null)
          {
            // Compared by empire index: a builder index that differs from the player's gives
            // %AnotherEmpire, and an equal index gives %YourEmpire.
            StaticString empireString = AgeLocalizer.Instance.LocalizeString(notification.BuilderEmpire.Index != notification.PlayerEmpire.Index ? "%AnotherEmpire" : "%YourEmpire");
            descriptionText = descriptionText.Replace("$Empire", empireString);
          }
          this.Description.Text = descriptionText;
        }
      }
    }
  }
}
