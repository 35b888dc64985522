/*
 * Notification panel listing villages in dissent. Each show calls RefreshContent, which copies the
 * notification's villages into a new list and fills one VillageDissentLine per village through
 * SetupVillageDissent. Selecting a row centers the view on the village held in the button's
 * OnActivateDataObject. It then closes the notification by setting Open to false instead of
 * calling Hide.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelVillageDissent : NotificationPanelBase
{
	public AgeControlScrollView VillageDissentScrollView;

	public AgeTransform VillageDissentTable;

	public Transform VillageDissentPrefab;

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationVillageDissent guiNotificationVillageDissent = guiNotification as GuiNotificationVillageDissent;
			List<Village> villages = new List<Village>();
			// With no village list, or a notification of another type, the table is left
			// unchanged.
			if (guiNotificationVillageDissent != null && guiNotificationVillageDissent.Villages != null)
			{
				for (int i = 0; i < guiNotificationVillageDissent.Villages.Count; i++)
				{
					villages.Add(guiNotificationVillageDissent.Villages[i]);
				}
				VillageDissentTable.ReserveChildren(villages.Count, VillageDissentPrefab, "Item");
				// Passes the method group, so a new delegate is created on each refresh.
				VillageDissentTable.RefreshChildrenIList(villages, SetupVillageDissent);
			}
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
	}

	protected override void OnUnloadGame(IGame game)
	{
		base.OnUnloadGame(game);
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationVillageDissent;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationVillageDissent = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshContent();
	}

	private void OnSelectCB(GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		// The village comes from the row's button; the cast gives null if that data is not a
		// Village.
		Village village = button.OnActivateDataObject as Village;
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(village);
		}
		// The notification is marked closed even when no view service was found.
		if (guiNotification != null)
		{
			guiNotification.Open = false;
		}
	}

	private void SetupVillageDissent(AgeTransform tableitem, Village village, int index)
	{
		VillageDissentLine villageDissentLine = tableitem.GetComponent<VillageDissentLine>();
		villageDissentLine.RefreshContent(village, base.gameObject);
	}
}
