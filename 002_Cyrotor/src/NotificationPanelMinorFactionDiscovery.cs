/*
 * Shows the notification for discovering a minor faction. OnShow checks the notification, its
 * EventMinorFactionDiscovery and the faction, and hides the panel instantly if any of them is
 * missing. It then fills the title, the description and the faction slot. The event is kept in a
 * field so the show-location button can center the view on the discovery position. OnHide cleans
 * up the slot before the base hide runs.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelMinorFactionDiscovery : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgePrimitiveLabel Description;

	public MinorFactionSlot MinorFactionSlot;

	public AgeControlButton ShowLocationButton;

	protected EventMinorFactionDiscovery eventMinorFactionDiscovery;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationMinorFactionDiscovery;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationMinorFactionDiscovery = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		MinorFactionSlot.Cleanup();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification == null || notificationItem == null)
		{
			Hide(instant: true);
			yield break;
		}
		GuiNotificationMinorFactionDiscovery guiNotificationMinorFactionDiscovery = guiNotification as GuiNotificationMinorFactionDiscovery;
		if (guiNotificationMinorFactionDiscovery == null)
		{
			Hide(instant: true);
			yield break;
		}
		eventMinorFactionDiscovery = (guiNotificationMinorFactionDiscovery.RaisedEvent as EventMinorFactionDiscovery);
		if (eventMinorFactionDiscovery == null || eventMinorFactionDiscovery.MinorFaction == null)
		{
			Hide(instant: true);
			yield break;
		}
		SetHeader();
		// The title is looked up under the event name and formatted with the faction's localized
		// name. The description is looked up under the faction's own name. A missing entry leaves
		// that label unchanged.
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationMinorFactionDiscovery.RaisedEvent.EventName, out GuiElement guiElement))
		{
			Title.Text = string.Format(AgeLocalizer.Instance.LocalizeString(guiElement.Description), eventMinorFactionDiscovery.MinorFaction.LocalizedName);
		}
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(eventMinorFactionDiscovery.MinorFaction.Name, out guiElement))
		{
			// The text is set first because the height computed next uses Description.TextLines.
			// With a 200-high viewport and 14 lines of height 20, the label becomes 280 high; 5
			// lines keep it at 200.
			Description.Text = guiElement.Description;
			// The label is at least the scroll view's viewport height, and grows to fit its text.
			Description.AgeTransform.Height = Mathf.Max(DescriptionSW.Viewport.Height, Description.Font.LineHeight * Description.TextLines.Count);
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// The faction slot is set up for the active player's empire only when the player
		// controller service is found.
		if (playerControllerRepositoryService != null)
		{
			MinorFactionSlot.SetupFactionSlot(eventMinorFactionDiscovery.MinorFaction, 0, null, playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		}
	}

	/// <summary>
	/// Centers the view on where the faction was discovered, then closes the panel with its
	/// animation. Nothing happens until OnShow has stored an event.
	/// </summary>
	private void OnShowLocationCB(GameObject obj)
	{
		if (eventMinorFactionDiscovery != null)
		{
			IViewService viewService = Services.GetService<IViewService>();
			viewService.SelectAndCenter(eventMinorFactionDiscovery.DiscoveryPosition);
			Hide(instant: false);
		}
	}
}
