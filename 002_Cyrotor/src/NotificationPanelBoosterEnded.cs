/*
 * Lists the boosters from a booster ended notification that are still inactive for the event's
 * empire, one table row each, and posts an order to buy out and activate a row's booster when its
 * button is activated. While shown, the panel listens to the active player's booster collection
 * changes and to raised events, refreshing when a booster starts for that player; hiding removes
 * both subscriptions. OnLoadGame must run before the panel is shown, because showing, hiding and
 * row refresh all use the player controller repository it fetches.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

using UnityEngine;

public class NotificationPanelBoosterEnded : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform BoosterEndedTable;

	public Transform BoosterEndedPrefab;

	private List<BoosterDefinition> endedBoosters = new List<BoosterDefinition>();

	private IPlayerControllerRepositoryService playerControllerRepository;

	/// <summary>
	/// Rebuilds the list from scratch. When every listed booster is active again, the notification
	/// is dismissed through the list panel and this panel hides.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationBoosterEnded guiNotificationBoosterEnded = guiNotification as GuiNotificationBoosterEnded;
			endedBoosters.Clear();
			for (int i = 0; i < guiNotificationBoosterEnded.EndedBoosterList.Count; i++)
			{
				// A booster counts as ended unless the empire's active boosters hold the same
				// definition: with A and B listed and B active again, only A is shown. When the
				// event has no empire, every listed booster counts as ended.
				bool hasEnded = true;
				GameEvent gameEvent = guiNotificationBoosterEnded.RaisedEvent as GameEvent;
				if (gameEvent != null && gameEvent.Empire != null)
				{
					foreach (Booster activeBooster in gameEvent.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().GetActiveBoosters())
					{
						if (activeBooster.BoosterDefinition == guiNotificationBoosterEnded.EndedBoosterList[i])
						{
							hasEnded = false;
						}
					}
				}
				if (hasEnded)
				{
					endedBoosters.Add(guiNotificationBoosterEnded.EndedBoosterList[i]);
				}
			}
			if (endedBoosters.Count == 0)
			{
				base.GuiService.GetGuiPanel<NotificationListPanel>().DismissNotification(guiNotification);
				Hide(false);
				return;
			}
			// Rows are reserved for the count and filled by RefreshEndedBooster. Rows beyond the
			// count, left from a longer earlier list, are made transparent and lose their
			// definition, so a click on them posts nothing; going from 3 boosters to 1 blanks rows
			// 1 and 2.
			this.BoosterEndedTable.ReserveChildren(endedBoosters.Count, this.BoosterEndedPrefab, "Item");
			this.BoosterEndedTable.RefreshChildrenIList(endedBoosters, this.RefreshEndedBooster, true, false);
			for (int j = endedBoosters.Count; j < this.BoosterEndedTable.GetChildren().Count; j++)
			{
				this.BoosterEndedTable.GetChildren()[j].Alpha = 0f;
				this.BoosterEndedTable.GetChildren()[j].GetComponent<BoosterEndedLine>().BoosterDefinition = null;
			}
			ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationBoosterEnded;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationBoosterEnded = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	/// <summary>
	/// Removes the subscriptions made in OnShow; the booster handler is removed from the current
	/// active player's department, which must be the one OnShow subscribed to.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise -= EventService_EventRaise;
		}
		playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().BoosterCollectionChange -= NotificationPanelBoosterEnded_BoosterCollectionChange;
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Subscriptions are added after the base show, and RefreshContent then fills the table
		// once; it does nothing when the base show left the fields null.
		playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().BoosterCollectionChange += NotificationPanelBoosterEnded_BoosterCollectionChange;
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaise += EventService_EventRaise;
		}
		RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		playerControllerRepository = null;
		BoosterEndedTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// The button's OnActivateData holds the row index as text. A non-number, an index past the
	/// rows or a cleared row posts nothing; otherwise the active empire posts an order for that
	/// row's booster.
	/// </summary>
	private void OnActivateBoosterCB(GameObject obj)
	{
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		if (int.TryParse(button.OnActivateData, out int rowIndex))
		{
			List<BoosterEndedLine> children = BoosterEndedTable.GetChildren<BoosterEndedLine>(true);
			if (rowIndex < children.Count && children[rowIndex].BoosterDefinition != null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				if (gameService != null && gameService.Game != null && playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null)
				{
					OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(playerControllerRepository.ActivePlayerController.Empire.Index, children[rowIndex].BoosterDefinition.Name, 0uL, false);
					playerControllerRepository.ActivePlayerController.PostOrder(order);
				}
			}
		}
	}

	private void NotificationPanelBoosterEnded_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
	{
		RefreshContent();
	}

	/// <summary>
	/// Only boosters started by the active player's empire trigger a refresh; all other events are
	/// ignored.
	/// </summary>
	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		EventBoosterStarted eventBoosterStarted = e.RaisedEvent as EventBoosterStarted;
		if (eventBoosterStarted != null && eventBoosterStarted.Empire == playerControllerRepository.ActivePlayerController.Empire)
		{
			RefreshContent();
		}
	}

	/// <summary>
	/// Makes the row visible again, undoing the zero alpha given to spare rows, and passes the row
	/// index and this panel's game object to the line.
	/// </summary>
	private void RefreshEndedBooster(AgeTransform tableitem, BoosterDefinition boosterDefinition, int index)
	{
		tableitem.Alpha = 1f;
		BoosterEndedLine boosterEndedLine = tableitem.GetComponent<BoosterEndedLine>();
		boosterEndedLine.RefreshContentEnded(playerControllerRepository.ActivePlayerController.Empire as Empire, boosterDefinition, base.gameObject, index);
	}
}
