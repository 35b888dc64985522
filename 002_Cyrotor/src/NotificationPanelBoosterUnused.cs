/*
 * Lists the booster definitions that the notification's empire could buy and activate now but has
 * not, and lets the player activate one from its row. RefreshContent builds that list from the
 * definitions loaded in OnLoadGame and fills one table row per entry through RefreshUnusedBooster.
 * When the list is empty, it closes the notification instead. OnShow subscribes to the empire's
 * booster collection changes and to raised events, so the list refreshes as boosters change or
 * start, and OnHide removes both handlers. OnLoadGame must run before OnShow, because both rely on
 * the player controller repository it stores.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Notification;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelBoosterUnused : NotificationPanelBase
{
	public AgePrimitiveLabel Description;
	public AgeControlScrollView ContentScrollView;
	public AgeTransform BoosterUnusedTable;
	public Transform BoosterUnusedPrefab;
	private IPlayerControllerRepositoryService playerControllerRepository;
	/// <summary>
	/// Reused across refreshes and cleared at the start of each one, so it holds only the result of
	/// the latest RefreshContent.
	/// </summary>
	private List<BoosterDefinition> unusedBoosters = new List<BoosterDefinition>();
	/// <summary>
	/// Every BoosterDefinition value from the database, filled in OnLoadGame; RefreshContent walks
	/// it, so it must not be called before a game is loaded.
	/// </summary>
	private BoosterDefinition[] boosterDefinitions;

	public NotificationPanelBoosterUnused()
	{
	}

	public override void RefreshContent()
	{
		GuiElement guiElement;
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.guiNotification.RaisedEvent.EventName, out guiElement))
			{
				this.Description.Text = guiElement.Description;
			}
			GuiNotificationBoosterUnused boosterUnusedNotification = this.guiNotification as GuiNotificationBoosterUnused;
			GameEvent gameEvent = boosterUnusedNotification.RaisedEvent as GameEvent;
			Empire empire = gameEvent.Empire as Empire;
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
			// Snapshot of the empire's running boosters, used below to drop definitions that are
			// already active.
			Booster[] activeBoosters = departmentOfPlanificationAndDevelopment.GetActiveBoosters();
			this.unusedBoosters.Clear();
			for (int i = 0; i < this.boosterDefinitions.Length; i++)
			{
				BoosterDefinition boosterDefinition = this.boosterDefinitions[i];
				// A definition is never listed when it has no costs, is not flagged NotifyUnused,
				// or has "Strategic" in its serializable name while the empire already runs some
				// strategic resource booster.
				if (boosterDefinition.Costs == null || boosterDefinition.Costs.Length == 0 || !boosterDefinition.NotifyUnused || boosterDefinition.XmlSerializableName.Contains("Strategic") && departmentOfPlanificationAndDevelopment.IsThereSomeActiveStrategicResourceBooster())
				{
					continue;
				}
				// Starts as unused and is cleared if any active booster points at this same
				// definition; the check compares references and keeps scanning after a match.
				bool isUnused = true;
				if (gameEvent != null && gameEvent.Empire != null)
				{
					int activeBoosterIndex = 0;
					while (activeBoosterIndex < activeBoosters.Length)
					{
						if (activeBoosters[activeBoosterIndex].BoosterDefinition == boosterDefinition)
						{
							isUnused = false;
						}
						activeBoosterIndex++;
					}
				}
				// A booster that is not active is still left out when it cannot be activated for
				// the empire or its instant costs cannot be paid, so only affordable, activatable
				// boosters are offered.
				if (isUnused && (!Booster.CanActivate(boosterDefinition, empire) || !departmentOfTheTreasury.CheckConstructibleInstantCosts(empire, boosterDefinition)))
				{
					isUnused = false;
				}
				if (!isUnused)
				{
					continue;
				}
				this.unusedBoosters.Add(boosterDefinition);
			}
			// With nothing to offer, the notification is dismissed from the notification list and
			// the panel hides instead of showing an empty table.
			if (this.unusedBoosters.Count == 0)
			{
				base.GuiService.GetGuiPanel<NotificationListPanel>().DismissNotification(this.guiNotification);
				base.Hide(false);
				return;
			}
			// Reserves at least one row per unused booster from the prefab; the table can keep
			// more rows from an earlier, longer list.
			this.BoosterUnusedTable.ReserveChildren(this.unusedBoosters.Count, this.BoosterUnusedPrefab, "Item");
			this.BoosterUnusedTable.RefreshChildrenIList<BoosterDefinition>(this.unusedBoosters, new AgeTransform.RefreshTableItem<BoosterDefinition>(this.RefreshUnusedBooster), true, false);
			// Extra rows left from earlier refreshes are hidden; for example, 2 unused boosters in
			// a 5-row table hide rows 2, 3 and 4.
			int rowIndex = this.unusedBoosters.Count;
			while (rowIndex < this.BoosterUnusedTable.GetChildren().Count)
			{
				this.BoosterUnusedTable.GetChildren()[rowIndex].Alpha = 0f;
				// Clearing the definition makes OnActivateBoosterCB ignore a click on a hidden
				// row.
				this.BoosterUnusedTable.GetChildren()[rowIndex].GetComponent<BoosterEndedLine>().BoosterDefinition = null;
				rowIndex++;
			}
			this.ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		// Shows the stored auto-popup setting for this notification type on the toggle.
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationBoosterUnused;
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			// Removes the handlers added in OnShow so a hidden panel stops refreshing.
			service.EventRaise -= new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
		}
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().BoosterCollectionChange -= new EventHandler<BoosterCollectionChangeEventArgs>(this.NotificationPanelBoosterEnded_BoosterCollectionChange);
		yield return base.OnHide(instant);
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		// Cached once per loaded game and scanned on every refresh.
		this.boosterDefinitions = database.GetValues();
	}

	private void NotificationPanelBoosterEnded_BoosterCollectionChange(object sender, BoosterCollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		EventBoosterStarted raisedEvent = e.RaisedEvent as EventBoosterStarted;
		// Only a started booster that belongs to the active player's empire triggers a refresh;
		// every other raised event is ignored.
		if (raisedEvent == null || raisedEvent.Empire != this.playerControllerRepository.ActivePlayerController.Empire)
		{
			return;
		}
		this.RefreshContent();
	}

	private void RefreshUnusedBooster(AgeTransform tableitem, BoosterDefinition boosterDefinition, int index)
	{
		// Makes the row visible again in case an earlier refresh hid it with alpha 0.
		tableitem.Alpha = 1f;
		BoosterEndedLine boosterLine = tableitem.GetComponent<BoosterEndedLine>();
		// The row index is passed on with the line, and OnActivateBoosterCB later parses a row
		// index from the button's activation data.
		boosterLine.RefreshContentUnused(this.playerControllerRepository.ActivePlayerController.Empire as Empire, boosterDefinition, base.gameObject, index);
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Subscribed after the base show, then refreshed at once so the list is current when the
		// panel appears.
		this.playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().BoosterCollectionChange += new System.EventHandler<BoosterCollectionChangeEventArgs>(this.NotificationPanelBoosterEnded_BoosterCollectionChange);
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			service.EventRaise += new EventHandler<EventRaiseEventArgs>(this.EventService_EventRaise);
		}
		this.RefreshContent();
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		// Stores the toggle state as the new setting, then reapplies the base auto-popup status.
		this.guiNotificationSettingsService.AutoPopupNotificationBoosterUnused = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepository = null;
		// Drops the rows built for this game, so the next game starts with an empty table.
		this.BoosterUnusedTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private void OnActivateBoosterCB(GameObject obj)
	{
		int rowIndex;
		AgeControlButton button = obj.GetComponent<AgeControlButton>();
		// The button's activation data must parse as an integer row index; any other value ignores
		// the click.
		if (!int.TryParse(button.OnActivateData, out rowIndex))
		{
			return;
		}
		List<BoosterEndedLine> children = this.BoosterUnusedTable.GetChildren<BoosterEndedLine>(true);
		// Out-of-range indexes and rows whose definition was cleared when they were hidden are
		// ignored.
		if (rowIndex >= children.Count || children[rowIndex].BoosterDefinition == null)
		{
			return;
		}
		IGameService service = Services.GetService<IGameService>();
		// No order is posted unless a game and an active player controller are available.
		if (service == null || service.Game == null || this.playerControllerRepository == null || this.playerControllerRepository.ActivePlayerController == null)
		{
			return;
		}
		// Asks the active player's controller to buy out and activate the booster, naming it by
		// its definition name for the player's empire index.
		OrderBuyoutAndActivateBooster orderBuyoutAndActivateBooster = new OrderBuyoutAndActivateBooster(this.playerControllerRepository.ActivePlayerController.Empire.Index, children[rowIndex].BoosterDefinition.Name, 0, false);
		this.playerControllerRepository.ActivePlayerController.PostOrder(orderBuyoutAndActivateBooster);
	}
}
