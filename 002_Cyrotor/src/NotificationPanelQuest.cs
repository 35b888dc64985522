using System.Collections;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Popup of the notifications of a quest (begun, a step changed, completed, failed): the
/// notification's description (which names the quest) and a button that opens the quest in the
/// quest screen. Its auto-popup flag is AutoPopupNotificationQuest.
/// </summary>
public class NotificationPanelQuest : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public Quest Quest { get; private set; }

	public string DescriptionText { get; private set; }

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationQuest;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationQuest = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Quest = null;
		this.DescriptionText = string.Empty;
		GuiNotificationQuest notification = this.guiNotification as GuiNotificationQuest;
		if (notification == null || this.notificationItem == null || notification.Quest == null)
		{
			yield break;
		}
		this.Quest = notification.Quest;
		base.SetHeader();
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(notification.GetGuiElementName(), out guiElement))
		{
			this.DescriptionText = notification.FormatDescription(guiElement.Description, GuiService);
		}
		if (this.Description != null)
		{
			this.Description.Text = this.DescriptionText;
		}
	}

	private void OnShowQuestCB(GameObject obj)
	{
		if (this.Quest == null)
		{
			return;
		}
		Quest quest = this.Quest;
		this.Hide(false);
		base.GuiService.GetGuiPanel<GameQuestScreen>().Show(new object[]
		{
			quest
		});
	}
}
