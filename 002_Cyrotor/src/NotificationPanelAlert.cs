/*
 * Pop-up for alert notifications: its auto-popup toggle is hidden, and on show it fills the header
 * and sets the description to the alert event's message, then scrolls the description back to its
 * top.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelAlert : NotificationPanelBase
{
    // Fields
    public AgeControlScrollView DescriptionSW;
    public AgePrimitiveLabel Description;

    // Methods
    protected override void DefineAutoPopupStatus()
    {
        autoPopupToggle.AgeTransform.Visible = false;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        if ((guiNotification != null) && (notificationItem != null))
        {
            this.SetHeader();
            GuiNotificationAlert guiNotificationAlert = this.guiNotification as GuiNotificationAlert;
            if (guiNotificationAlert != null)
            {
                // The raised event is read as an EventAlert only once the notification has been
                // confirmed as a GuiNotificationAlert.
                var raisedEvent = guiNotificationAlert.RaisedEvent as EventAlert;
                this.Description.Text = raisedEvent.Message;
                this.DescriptionSW.ResetUp();
            }
        }
    }
}
