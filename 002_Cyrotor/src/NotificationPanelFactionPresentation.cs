/*
 * Introduces a faction when its presentation notification is shown. OnShow fills the name and
 * description from the GUI element for the faction's affinity, two images from the element for its
 * affinity mapping, and a characteristics text keyed by the faction name. The auto-popup toggle is
 * kept in step with a setting specific to this notification kind.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class NotificationPanelFactionPresentation : NotificationPanelBase
{
    public AgePrimitiveLabel    Name;
    public AgePrimitiveLabel    Description;
    public AgePrimitiveLabel    ContentDescription;

    #region NotificationPanelBase overrides

    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationFactionPresentation;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        // The setting is written before the base status update runs.
        guiNotificationSettingsService.AutoPopupNotificationFactionPresentation = autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }
    #endregion
    #region GuiBehaviour overrides

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // Don't remove base.OnShow call !
        yield return base.OnShow(parameters);

        // Updates the notification data.
        if (this.guiNotification != null)
        {
            GuiNotificationFactionPresentation notification = this.guiNotification as GuiNotificationFactionPresentation;
            // The cast gives null for any other event type, which skips all texts and images below
            // while the header is still set.
            EventFactionPresentation eventFactionPresentation = (notification.RaisedEvent as EventFactionPresentation);

            this.SetHeader();

            if (eventFactionPresentation != null)
            {
                GuiElement guiElement;
                // If no element matches the affinity, name and description keep their previous
                // text.
                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventFactionPresentation.Faction.Affinity, out guiElement))
                {
                    this.Name.Text =  AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                    this.Description.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
                }

                if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventFactionPresentation.Faction.AffinityMapping, out guiElement))
                {
                    Texture2D texture;

                    // The Mood size feeds the immersive image and LogoLarge the icon. A missing
                    // texture sets null, so an image from an earlier showing is not left on
                    // screen.
                    if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Mood, out texture))
                    {
                        ImmersiveImage.Image = texture;
                    }
                    else
                    {
                        ImmersiveImage.Image = null;
                    }

                    if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.LogoLarge, out texture))
                    {
                        Icon.Image = texture;
                    }
                    else
                    {
                        Icon.Image = null;
                    }
                }

                // The key is the prefix plus the faction name; e.g. a faction named "F" gives
                // "%NotificationFactionMainCharacteristicsF".
                ContentDescription.Text = AgeLocalizer.Instance.LocalizeString("%NotificationFactionMainCharacteristics" + eventFactionPresentation.Faction.Name);
            }
        }
    }

    #endregion
}
