/*
 * Notification panel for a winter immunity bid refund. When shown, it fills the header and the
 * event description. Its button callback opens the Altar of Auriga screen, and its auto-popup
 * toggle is bound to its own setting.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelWinterImmunityBidRefund : NotificationPanelBase
{
  public AgePrimitiveLabel Description;
  public AgeControl OpenAltarOfAurigaButton;

  protected override void DefineAutoPopupStatus()
  {
    base.DefineAutoPopupStatus();
    this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationWinterImmunityBidRefund;
  }

  protected override void OnSwitchAutoPopupCB(GameObject obj)
  {
    this.guiNotificationSettingsService.AutoPopupNotificationWinterImmunityBidRefund = this.autoPopupToggle.State;
    base.DefineAutoPopupStatus();
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);

    if (this.guiNotification != null && this.notificationItem != null)
    {
      this.SetHeader();

      GuiNotificationWinterImmunityBidRefund winterImmunityBidRefundnNotification = this.guiNotification as GuiNotificationWinterImmunityBidRefund;

      // Event.
      GuiElement guiElement;
      // Both the notification's type and a GUI element for its event are required; otherwise the
      // description is not set.
      if (winterImmunityBidRefundnNotification != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(winterImmunityBidRefundnNotification.RaisedEvent.EventName, out guiElement))
          this.Description.Text = this.guiNotification.FormatDescription(guiElement.Description, base.GuiService);
    }
  }

  /// <summary>
  /// Button callback: the altar screen is shown with an empty parameter array before this
  /// notification hides itself.
  /// </summary>
  private void OnOpenAurigaAltarCB(GameObject obj)
  {
    GameAltarOfAurigaScreen guiPanel = base.GuiService.GetGuiPanel<GameAltarOfAurigaScreen>();
    guiPanel.Show(new object[0]);
    this.Hide(false);
  }
}
