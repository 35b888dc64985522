/*
 * Construction-ended variant of the construction status panel: it reads and writes its own
 * auto-popup setting and fills each row the base panel lays out by passing the city and element to
 * a ConstructionCompleteLine.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelConstructionEnded : NotificationPanelConstructionStatus
{
	public NotificationPanelConstructionEnded()
	{
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationConstructionEnded;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationConstructionEnded = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	/// <summary>
	/// Called by the base RefreshContent once per constructible element; the notification and rank
	/// arguments are not needed to fill this line.
	/// </summary>
	protected override void SetLine(City city, ConstructibleElement constructibleElement, GuiNotificationConstructionStatus constructionNofitication, int rank, AgeTransform lineTransform)
	{
		ConstructionCompleteLine constructionCompleteLine = lineTransform.GetComponent<ConstructionCompleteLine>();
		constructionCompleteLine.RefreshContent(city, constructibleElement, base.gameObject);
	}
}
