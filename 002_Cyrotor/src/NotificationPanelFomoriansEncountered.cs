/*
 * Shows an encounter with Fomorians, with a lore text and a location button. Each time the panel
 * is shown, RefreshContent runs and stores the raised event. The location callback later uses that
 * event's discovery position. The auto-popup toggle mirrors a setting of its own.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationPanelFomoriansEncountered : NotificationPanelBase
{	public AgePrimitiveLabel Description;

	public AgeControl ShowLocationButton;

	protected EventFomoriansEncountered eventFomoriansEncountered;

	public NotificationPanelFomoriansEncountered()
	{
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationFomoriansEncountered guiNotificationFomoriansEncountered = this.guiNotification as GuiNotificationFomoriansEncountered;
			// The event is stored in a field so OnShowLocationCB can find the discovery position
			// after the refresh.
			this.eventFomoriansEncountered = (guiNotificationFomoriansEncountered.RaisedEvent as EventFomoriansEncountered);
			GuiElement guiElement;
			if (guiNotificationFomoriansEncountered != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationFomoriansEncountered.RaisedEvent.EventName, out guiElement))
			{
				// Builds a localization key from the element name, for example "Abc" becomes
				// "%NotificationAbcLore".
				this.Description.Text = "%Notification" + guiElement.Name + "Lore";
			}
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationFomoriansEncountered;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationFomoriansEncountered = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	/// <summary>
	/// Has no effect before a refresh has stored an event. Otherwise it centers the view on the
	/// discovery position and closes the panel.
	/// </summary>
	private void OnShowLocationCB(GameObject obj)
	{
		if (this.eventFomoriansEncountered != null)
		{
			IViewService service = Services.GetService<IViewService>();
			service.SelectAndCenter(this.eventFomoriansEncountered.DiscoveryPosition);
			this.Hide(false);
		}
	}
}
