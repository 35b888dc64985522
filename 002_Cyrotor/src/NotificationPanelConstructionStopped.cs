using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the constructions that stopped, city by city, each with why it stopped (the cause the
/// notification kept for it, by its rank in the city's list). Its auto-popup flag is
/// AutoPopupNotificationConstructionStopped.
/// </summary>
public class NotificationPanelConstructionStopped : NotificationPanelConstructionStatus
{
	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationConstructionStopped;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationConstructionStopped = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	/// <summary>
	/// Rank is the index within the city's own list, as are the causes.
	/// </summary>
	protected override void SetLine(City city, ConstructibleElement constructibleElement, GuiNotificationConstructionStatus constructionNofitication, int rank, AgeTransform lineTransform)
	{
		ConstructionStoppedLine constructionStoppedLine = lineTransform.GetComponent<ConstructionStoppedLine>();
		if (constructionStoppedLine == null)
		{
			return;
		}
		EventConstructionStopped.StopCause cause = default(EventConstructionStopped.StopCause);
		GuiNotificationConstructionStopped notification = constructionNofitication as GuiNotificationConstructionStopped;
		List<EventConstructionStopped.StopCause> causes;
		if (notification != null && notification.CauseByContext != null && notification.CauseByContext.TryGetValue(city.GUID, out causes) && rank < causes.Count)
		{
			cause = causes[rank];
		}
		constructionStoppedLine.RefreshContent(city, constructibleElement, cause, base.gameObject);
	}
}
