/*
 * Pop-up for Altar of Auriga notifications. RefreshContent, run on each show, fills the header and
 * formats the description from the GUI element named after the raised event. The auto-popup toggle
 * mirrors a notification setting, and the button callback opens the altar screen and hides this
 * panel.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections;
using UnityEngine;

public class NotificationPanelAltarOfAuriga : NotificationPanelBase
{
    // Fields
    public AgePrimitiveLabel Description;
    public AgeControl OpenAltarOfAurigaButton;

    // Methods
    public override void RefreshContent()
    {
        base.RefreshContent();
        if ((this.guiNotification != null) && (this.notificationItem != null))
        {
            this.SetHeader();
            GuiNotificationAltarOfAuriga auriga = this.guiNotification as GuiNotificationAltarOfAuriga;
            GuiElement guiElement;
            if ((auriga != null) && base.GuiService.GuiPanelHelper.TryGetGuiElement(auriga.RaisedEvent.EventName, out guiElement))
            {
                // The description is set only when the notification has that type and a GUI
                // element exists for the event name; otherwise it keeps its earlier text.
                this.Description.Text = this.guiNotification.FormatDescription(guiElement.Description, base.GuiService);
            }
        }
    }

    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationAltarOfAuriga;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        // Saves the toggle into the setting, then runs only the base status logic, not this
        // override.
        this.guiNotificationSettingsService.AutoPopupNotificationAltarOfAuriga = this.autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
    }

    private void OnOpenAurigaAltarCB(GameObject obj)
    {
        base.GuiService.GetGuiPanel<GameAltarOfAurigaScreen>().Show(new object[0]);
        this.Hide(false);
    }
}
