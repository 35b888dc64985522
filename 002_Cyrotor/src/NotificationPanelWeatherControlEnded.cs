/*
 * Notification panel for the end of a weather control effect. When shown, it fills the header and
 * takes its description from the GUI element named after the raised event, formatted by the
 * notification. Its auto-popup toggle is bound to its own setting.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelWeatherControlEnded : NotificationPanelBase
{
  public AgePrimitiveLabel Description;

  protected override void DefineAutoPopupStatus()
  {
    base.DefineAutoPopupStatus();
    this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationWeatherControlEnded;
  }

  protected override void OnSwitchAutoPopupCB(GameObject obj)
  {
    this.guiNotificationSettingsService.AutoPopupNotificationWeatherControlEnded = this.autoPopupToggle.State;
    base.DefineAutoPopupStatus();
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);

    if (this.guiNotification != null && this.notificationItem != null)
    {
      this.SetHeader();

      // Description.
      GuiElement eventGuiElement;
      // Without a matching GUI element, the description keeps its previous text.
      if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.guiNotification.RaisedEvent.EventName, out eventGuiElement))
        this.Description.Text = this.guiNotification.FormatDescription(eventGuiElement.Description, base.GuiService);
    }
  }
}
