/*
 * Shows a notification that an oceanic region was first controlled, with a lore text and a button
 * that centers the map on the event. OnShow calls RefreshContent, which keeps the raised event in
 * a field so the location callback can use it later. The auto-popup toggle is read from and
 * written back to its own notification setting.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Unity.Event;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Audio;

public class NotificationPanelFirstOceanicRegionControlled : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public AgeControl ShowLocationButton;

	protected EventFirstOceanicRegionControlled eventFirstOceanicRegionControlled;

	public NotificationPanelFirstOceanicRegionControlled()
	{
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationFirstOceanicRegionControlled guiNotificationFirstOceanicRegionControlled = this.guiNotification as GuiNotificationFirstOceanicRegionControlled;
			// The event is kept even when the description lookup below fails, so the location
			// button can still work.
			this.eventFirstOceanicRegionControlled = (guiNotificationFirstOceanicRegionControlled.RaisedEvent as EventFirstOceanicRegionControlled);
			GuiElement guiElement;
			if (guiNotificationFirstOceanicRegionControlled != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationFirstOceanicRegionControlled.RaisedEvent.EventName, out guiElement))
			{
				// The text is a localization key built from the element's name, not the displayed
				// text: an element named "Abc" gives "%NotificationAbcLore".
				this.Description.Text = "%Notification" + guiElement.Name + "Lore";
			}
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationFirstOceanicRegionControlled;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationFirstOceanicRegionControlled = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	/// <summary>
	/// Does nothing until RefreshContent has stored an event. Otherwise it selects and centers the
	/// view on the event's world position, then hides this panel.
	/// </summary>
	private void OnShowLocationCB(GameObject obj)
	{
		if (this.eventFirstOceanicRegionControlled != null)
		{
			IViewService service = Services.GetService<IViewService>();
			service.SelectAndCenter(this.eventFirstOceanicRegionControlled.WorldPosition);
			this.Hide(false);
		}
	}
}
