/*
 * Shows the global new-era notification. OnShow formats the description from the event's GUI
 * element and uses the first unlock in the WonderMedal category for the immersive image. It then
 * builds the table rows through SetupNewEraGlobalUnlock. Nothing is filled when the notification
 * is not a GuiNotificationNewEraGlobal or has no unlock list.
 */
using System.Collections;
using System.Linq;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelNewEraGlobal : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public AgeControlScrollView GlobalUnlocksScrollView;

	public AgeTransform GlobalEraUnlocksTable;

	public Transform GlobalEraUnlockPrefab;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationNewEraGlobal;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationNewEraGlobal = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (guiNotification != null)
		{
			SetHeader();
			GuiNotificationNewEraGlobal guiNotificationNewEraGlobal = guiNotification as GuiNotificationNewEraGlobal;
			if (guiNotificationNewEraGlobal != null && guiNotificationNewEraGlobal.Unlocks != null)
			{
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out GuiElement element))
				{
					Description.Text = guiNotificationNewEraGlobal.FormatDescription(element.Description, base.GuiService);
				}
				GuiNotificationNewEraGlobal.Unlock wonderMedalUnlock = guiNotificationNewEraGlobal.Unlocks.FirstOrDefault((GuiNotificationNewEraGlobal.Unlock unlock) => unlock.Category == "WonderMedal");
				if (wonderMedalUnlock != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(wonderMedalUnlock.Definition, out element) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.MoodVictory, out Texture2D texture2D))
				{
					ImmersiveImage.Image = texture2D;
				}
				// Children are reserved from GlobalEraUnlockPrefab to match the unlock count
				// before the refresh. The refresh then calls SetupNewEraGlobalUnlock with each
				// unlock and its index.
				GlobalEraUnlocksTable.ReserveChildren(guiNotificationNewEraGlobal.Unlocks.Count, GlobalEraUnlockPrefab, "Item");
				GlobalEraUnlocksTable.RefreshChildrenIList(guiNotificationNewEraGlobal.Unlocks, SetupNewEraGlobalUnlock, true, false);
			}
		}
	}

	/// <summary>
	/// Fills one row from the unlock's GUI element. The name's tooltip carries the element name as
	/// content, the unlock category as its class and the unlock's quest as client data. The icon
	/// copies that tooltip only when a small icon texture exists. An unlock with no GUI element
	/// leaves the row untouched.
	/// </summary>
	private void SetupNewEraGlobalUnlock(AgeTransform tableitem, GuiNotificationNewEraGlobal.Unlock unlock, int index)
	{
		NewEraGlobalUnlockLine unlockLine = tableitem.GetComponent<NewEraGlobalUnlockLine>();
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(unlock.Definition, out GuiElement element))
		{
			unlockLine.UnlockName.Text = element.Title;
			unlockLine.UnlockName.AgeTransform.AgeTooltip.Content = (string)element.Name;
			unlockLine.UnlockName.AgeTransform.AgeTooltip.Class = unlock.Category;
			unlockLine.UnlockName.AgeTransform.AgeTooltip.ClientData = unlock.Quest;
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out Texture2D texture2D))
			{
				unlockLine.UnlockIcon.Image = texture2D;
				unlockLine.UnlockIcon.AgeTransform.AgeTooltip.Copy(unlockLine.UnlockName.AgeTransform.AgeTooltip);
			}
		}
	}
}
