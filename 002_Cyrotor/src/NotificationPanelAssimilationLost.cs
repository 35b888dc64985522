/*
 * Pop-up for assimilation-lost notifications. On show it fills the header, looks up the GUI
 * element named after the lost minor faction, and builds the description from a localized template
 * with the faction's localized title. It also shows the faction's large icon when one resolves.
 * The auto-popup toggle mirrors a notification setting.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections;
using UnityEngine;

public class NotificationPanelAssimilationLost : NotificationPanelBase
{
    // Fields
    public AgePrimitiveImage FactionImage;

    public AgePrimitiveLabel Description;

    // Methods
    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationAssimilationLost;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        this.guiNotificationSettingsService.AutoPopupNotificationAssimilationLost = this.autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        if ((this.guiNotification != null) && (this.notificationItem != null))
        {
            this.SetHeader();
            GuiNotificationAssimilationLost guiNotificationAssimilationLost = this.guiNotification as GuiNotificationAssimilationLost;
            if (guiNotificationAssimilationLost != null)
            {
                MinorFaction minorFaction = (guiNotificationAssimilationLost.RaisedEvent as EventAssimilationLost).MinorFaction;
                GuiElement guiElement;
                // With no GUI element for the faction name, the description and image keep their
                // earlier values.
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(minorFaction.Name, out guiElement))
                {
                    // The localized template gets one argument, the localized faction title.
                    this.Description.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationAssimilationLostFullDescription"), AgeLocalizer.Instance.LocalizeString(guiElement.Title));
                    Texture2D texture;
                    // Only the large icon is tried; if no texture resolves, the previous image
                    // stays.
                    if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
                    {
                        this.FactionImage.Image = texture;
                    }
                }
            }
        }
    }
}
