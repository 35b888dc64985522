/*
 * Drives one entry in a notification list. InitContent binds the item to a GuiNotification, fills
 * caption, tooltip, icon and priority tint from the notification's gui element, and caches the
 * collapsed and expanded widths that the animation methods reuse. The item follows the
 * notification's Open flag through OpenChange and unsubscribes whenever it is rebound or
 * destroyed. Toggling opens the notification and closes any other open sibling, and dismissing
 * destroys it through the notification service.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System;
using UnityEngine;

public class NotificationItem : MonoBehaviour {
    public const float VerticalOffset = 2f;
    public AgeTransform AgeTransform;
    public AgeControlToggle Toggle;
    public AgePrimitiveImage Icon;
    public AgePrimitiveLabel Caption;
    public AgeModifierPosition ExpandModifier;
    public AgeModifierPosition VerticalModifier;
    public AgeModifierPosition HorizontalModifier;
    public AgePrimitiveImage Background;
    public Color InformativeColor;
    public Color WarningColor;
    public Color UrgentColor;
    private float minWidth;
    private float maxWidth;

    public GuiNotification GuiNotification { get; private set; }

    /// <summary>
    /// Slides the item along X between the expanded width and zero, and a fade-out plays the same
    /// path backwards. maxWidth is set only by InitContent, which must run first.
    /// </summary>
    public void AnimateHorizontal(bool fadeIn) {
        this.HorizontalModifier.AnimateX = true;
        this.HorizontalModifier.StartX = this.maxWidth;
        this.HorizontalModifier.EndX = 0f;
        if (fadeIn) {
            this.HorizontalModifier.StartAnimation();
        } else {
            this.HorizontalModifier.StartAnimationReverse();
        }
    }

    public void AnimateVertical(bool shiftUp) {
        this.VerticalModifier.AnimateY = true;
        if (shiftUp) {
            // The shift is the item's height plus a gap of 2, the same value as VerticalOffset,
            // scaled by the UI upscale factor. With height 30 and factor 1.5 the offset is 33.
            this.VerticalModifier.StartY = this.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
            this.VerticalModifier.EndY = 0f;
        } else {
            this.VerticalModifier.StartY = 0f;
            this.VerticalModifier.EndY = 0f + this.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        }
        this.VerticalModifier.StartAnimation();
    }

    public void AnimateExpand(bool expand) {
        this.ExpandModifier.AnimateWidth = true;
        this.ExpandModifier.StartWidth = this.minWidth;
        this.ExpandModifier.EndY = this.maxWidth;
        if (expand) {
            this.ExpandModifier.StartAnimation();
        } else {
            this.ExpandModifier.StartAnimationReverse();
        }
    }

    public void InitContent(GuiNotification guiNotification, GameObject client, bool expand) {
        // Both widths are read from the expand modifier's own start and end settings.
        this.minWidth = this.ExpandModifier.StartWidth;
        this.maxWidth = this.ExpandModifier.EndWidth;
        this.HorizontalModifier.AgeTransform.X = 0f;
        this.VerticalModifier.AgeTransform.Y = 0f;
        // Items can be rebound, so the previous notification's handler is removed first. Otherwise
        // its OpenChange would still flip this item's toggle.
        if (this.GuiNotification != null) {
            this.GuiNotification.OpenChange -= new EventHandler(this.GuiEvent_OpenChange);
            this.GuiNotification = null;
        }
        // With a null notification, or one without a raised event, the item stays unbound and its
        // caption, icon and tooltip keep their earlier content.
        if (guiNotification == null) {
            return;
        }
        if (guiNotification.RaisedEvent == null) {
            return;
        }
        this.GuiNotification = guiNotification;
        this.GuiNotification.OpenChange += new EventHandler(this.GuiEvent_OpenChange);
        this.Toggle.State = this.GuiNotification.Open;
        this.Toggle.OnSwitchObject = base.gameObject;
        IGuiService guiService = Services.GetService<IGuiService>();
        this.Icon.Image = null;
        this.Icon.AgeTransform.ResetAllModifiers(true, false);
        this.Icon.AgeTransform.UniformScale = 1f;
        this.AgeTransform.AgeTooltip.Content = null;
        this.Caption.Text = this.GuiNotification.FormatNotificationItemTitle(this.GuiNotification.Title, guiService);
        GuiElement guiElement;
        // If the gui element is missing, the tooltip and icon stay empty and only a warning is
        // logged.
        if (guiService.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out guiElement)) {
            this.AgeTransform.AgeTooltip.Content = guiNotification.FormatDescription(guiElement.Description, guiService);
            Texture2D iconTexture;
            if (guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out iconTexture)) {
                this.Icon.Image = iconTexture;
            } else {
                Diagnostics.LogWarning("Cannot find icon from guiElement " + guiNotification.GetGuiElementName());
            }
        } else {
            Diagnostics.LogWarning("Cannot find guiElement " + guiNotification.GetGuiElementName());
        }
        // Any priority other than these three keeps whatever tint the background already had.
        if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Informative) {
            this.Background.TintColor = this.InformativeColor;
        } else if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Warning) {
            this.Background.TintColor = this.WarningColor;
        } else if (this.GuiNotification.Priority == GuiNotification.GuiNotificationPriority.Urgent) {
            this.Background.TintColor = this.UrgentColor;
        }
        // The starting width matches the expand flag, so a later AnimateExpand starts from a
        // consistent size.
        this.AgeTransform.Width = ((!expand) ? this.minWidth : this.maxWidth);
    }

    /// <summary>
    /// Clearing the toggle target, the tooltip data and the event handler keeps the notification
    /// from calling into this item after it is destroyed.
    /// </summary>
    protected virtual void OnDestroy() {
        this.Toggle.OnSwitchObject = null;
        if (this.Toggle.AgeTransform.AgeTooltip != null) {
            this.Toggle.AgeTransform.AgeTooltip.ClientData = null;
        }
        if (this.GuiNotification != null) {
            this.GuiNotification.OpenChange -= new EventHandler(this.GuiEvent_OpenChange);
            this.GuiNotification = null;
        }
    }

    /// <summary>
    /// Keeps the toggle in step when Open changes elsewhere, such as when a sibling item closes
    /// this notification.
    /// </summary>
    private void GuiEvent_OpenChange(object sender, EventArgs e) {
        this.Toggle.State = this.GuiNotification.Open;
    }

    private void OnDismissItemCB(GameObject obj) {
        IGuiNotificationService guiNotificationService = Services.GetService<IGuiNotificationService>();
        // Dismissal does nothing when CanDismiss refuses. Otherwise the notification is closed if
        // open, destroyed through the service, and the item is disabled.
        if (this.GuiNotification != null && this.GuiNotification.CanDismiss()) {
            if (this.GuiNotification.Open) {
                this.GuiNotification.Open = false;
            }
            guiNotificationService.DestroyNotification(this.GuiNotification);
            this.AgeTransform.Enable = false;
        }
    }

    private void OnToggleEventCB(GameObject obj) {
        if (this.GuiNotification == null || this.GuiNotification.RaisedEvent == null) {
            return;
        }
        this.GuiNotification.Open = this.Toggle.State;
        if (this.GuiNotification.Open) {
            // Only one notification under the same parent stays open, because opening this one
            // closes every other open sibling.
            foreach (NotificationItem notificationItem in this.AgeTransform.GetParent().GetChildren<NotificationItem>(true)) {
                if (notificationItem != this && notificationItem.GuiNotification != null && notificationItem.GuiNotification.Open) {
                    notificationItem.GuiNotification.Open = false;
                }
            }
        }
        if (this.GuiNotification.GuiNotificationPanelType != null && this.GuiNotification.Open) {
            // A panel type that does not derive from NotificationPanelBase cannot be shown, so
            // Open is reset to false. Otherwise the show sound plays when the element is an
            // ExtendedGuiElement with a non-empty entry for it.
            if (!this.GuiNotification.GuiNotificationPanelType.IsSubclassOf(typeof(NotificationPanelBase))) {
                this.GuiNotification.Open = false;
            } else {
                IGuiService guiService = Services.GetService<IGuiService>();
                GuiElement elementDefinition = null;
                ExtendedGuiElement extendedGuiElement = null;
                if (guiService.GuiPanelHelper.TryGetGuiElement(this.GuiNotification.GetGuiElementName(), out elementDefinition)) {
                    extendedGuiElement = (elementDefinition as ExtendedGuiElement);
                    if (extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnShow] != string.Empty) {
                        global::AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnShow]);
                    }
                }
                // An unread notification counts as a first opening, which also plays the
                // first-show sound.
                NotificationPanelBase.FirstOpening = this.GuiNotification.Unread;
                if (NotificationPanelBase.FirstOpening && extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnFirstShow] != string.Empty) {
                    global::AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnFirstShow]);
                }
            }
            this.GuiNotification.OnItemClick(this);
        }
        // Any toggle of a notification with a raised event marks it as read, whether it opens or
        // closes it.
        this.GuiNotification.Unread = false;
    }
}
