using System.Collections;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Popup of the diplomatic notifications (a contract proposed, signed or refused, an attitude of an
/// AI, the discovery of a major faction): the other empire's mood image and the notification's
/// description (which names that empire). Its auto-popup flag is
/// AutoPopupNotificationDiplomaticContractStateChange.
/// </summary>
public class NotificationPanelDiplomaticInteraction : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public string DescriptionText { get; private set; }

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationDiplomaticContractStateChange;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationDiplomaticContractStateChange = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.DescriptionText = string.Empty;
		GuiNotificationDiplomaticInteraction notification = this.guiNotification as GuiNotificationDiplomaticInteraction;
		if (notification == null || this.notificationItem == null || notification.OtherGuiEmpire == null)
		{
			yield break;
		}
		base.SetHeader();
		this.DescriptionText = notification.Description;
		if (this.Description != null)
		{
			this.Description.Text = this.DescriptionText;
		}
		if (this.ImmersiveImage != null && notification.OtherGuiEmpire.GuiFaction != null)
		{
			this.ImmersiveImage.Image = notification.OtherGuiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.Mood);
		}
	}
}
