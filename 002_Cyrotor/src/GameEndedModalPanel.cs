using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The end of the game (the notification of GuiNotificationGameEnded): the victory or defeat of the
/// player, told with the notification's description. It can't be dismissed: the player goes on
/// to the scores (the score screen, shown with the empires' infos), which tells the game that its
/// ending was dealt with (EventDealtWithGameEndingConditions).
/// </summary>
public class GameEndedModalPanel : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public AgeControlButton ScoresButton;

	public GuiNotificationGameEnded GuiNotificationGameEnded
	{
		get
		{
			return this.guiNotification as GuiNotificationGameEnded;
		}
	}

	public string DescriptionText { get; private set; }

	/// <summary>
	/// Tells the game that its ending was dealt with, and shows the scores.
	/// </summary>
	public void ShowScores()
	{
		GuiNotificationGameEnded notification = this.GuiNotificationGameEnded;
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventDealtWithGameEndingConditions());
		}
		this.Hide(false);
		if (notification != null && notification.EmpireInfo != null && base.GuiService != null)
		{
			base.GuiService.Show(typeof(MenuScoreScreen), new object[]
			{
				notification.EmpireInfo
			});
		}
	}

	public override bool HandleCancelRequest()
	{
		return true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		GuiNotificationGameEnded notification = this.GuiNotificationGameEnded;
		if (notification == null || this.notificationItem == null || notification.EmpireInfo == null)
		{
			yield break;
		}
		base.SetHeader();
		this.DescriptionText = notification.FormatDescription(string.Empty, base.GuiService);
		if (this.Description != null)
		{
			this.Description.Text = this.DescriptionText;
		}
	}

	private void OnScoresCB(GameObject obj)
	{
		this.ShowScores();
	}
}
