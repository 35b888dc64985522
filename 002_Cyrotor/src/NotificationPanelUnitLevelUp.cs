/*
 * Notification panel for units that have leveled up. OnLoad caches the cursor services and the
 * world camera controller from the current view. OnLoadGame creates unitList, the row delegate and
 * the entity repository reference; OnUnloadGame and OnUnload release them again. RefreshContent
 * runs on each show, turns the notification's GUIDs into Unit entities and fills one
 * UnitLevelUpLine per unit. A click on a row parses a GUID from the button data, centers the view
 * on the unit's army or on a city, and hides the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelUnitLevelUp : NotificationPanelBase
{
	public AgeControlScrollView ContentScrollView;

	public AgeTransform UnitLevelUpTable;

	public Transform UnitLevelUpLinePrefab;

	private AgeTransform.RefreshTableItem<Unit> refreshUnitLevelUpDelegate;

	/// <summary>
	/// Rebuilt on each refresh and cleared on hide; it is null while no game is loaded.
	/// </summary>
	private List<Unit> unitList;

	[Service]
	private IGameEntityRepositoryService GameEntityRepositoryService
	{
		get;
		set;
	}

	[Service]
	private ICursorService CursorService
	{
		get;
		set;
	}

	[Service]
	private ICursorTargetService CursorTargetService
	{
		get;
		set;
	}

	[Service]
	private IWorldViewCameraController WorldViewCameraController
	{
		get;
		set;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (guiNotification != null && notificationItem != null)
		{
			SetHeader();
			GuiNotificationUnitLevelUp guiNotificationUnitLevelUp = guiNotification as GuiNotificationUnitLevelUp;
			// Emptied first so a second refresh does not add the same units again.
			unitList.Clear();
			for (int i = 0; i < guiNotificationUnitLevelUp.UnitLevelUp.Count; i++)
			{
				IGameEntity gameEntity;
				// GUIDs that no longer resolve, or that resolve to something other than a Unit,
				// are skipped, so the table can have fewer rows than the notification has GUIDs.
				if (GameEntityRepositoryService.TryGetValue(guiNotificationUnitLevelUp.UnitLevelUp[i], out gameEntity) && gameEntity is Unit)
				{
					unitList.Add(gameEntity as Unit);
				}
			}
			UnitLevelUpTable.Height = 0f;
			UnitLevelUpTable.ReserveChildren(unitList.Count, UnitLevelUpLinePrefab, "Item");
			UnitLevelUpTable.RefreshChildrenIList(unitList, refreshUnitLevelUpDelegate);
			UnitLevelUpTable.ArrangeChildren();
			ContentScrollView.ResetUp();
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationUnitLevelUp;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationUnitLevelUp = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		CursorService = Services.GetService<ICursorService>();
		CursorTargetService = Services.GetService<ICursorTargetService>();
		Cyrotor.Unity.View.IViewService viewService = Services.GetService<Cyrotor.Unity.View.IViewService>();
		// Taken from whichever view is current when the panel loads; the cast gives null if that
		// camera controller is not a world-view controller.
		this.WorldViewCameraController = (viewService.CurrentView.CameraController as IWorldViewCameraController);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		refreshUnitLevelUpDelegate = RefreshUnitLevelUp;
		unitList = new List<Unit>();
		GameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(GameEntityRepositoryService != null);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Each row is cleared before the list is emptied on hide; the row objects stay in the
		// table.
		for (int i = 0; i < UnitLevelUpTable.GetChildren().Count; i++)
		{
			UnitLevelUpTable.GetChildren()[i].GetComponent<UnitLevelUpLine>().Clear();
		}
		unitList.Clear();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		GameEntityRepositoryService = null;
		// Set to null here, so RefreshContent and OnHide can only run between OnLoadGame and this
		// call.
		unitList = null;
		refreshUnitLevelUpDelegate = null;
		base.OnUnloadGame(game);
	}

	protected override void OnUnload()
	{
		this.WorldViewCameraController = null;
		CursorTargetService = null;
		CursorService = null;
		base.OnUnload();
	}

	private void OnUnitLevelUpClickCB(GameObject obj)
	{
		int guidValue = 0;
		// A failed parse leaves guidValue at 0, and the lookup is then tried with GUID 0.
		int.TryParse(obj.GetComponent<AgeControlButton>().OnActivateData, out guidValue);
		GameEntityGUID gameEntityGUID = new GameEntityGUID((ulong)guidValue);
		IGameEntity gameEntity;
		if (GameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
		{
			if (gameEntity is Unit)
			{
				Unit unit = gameEntity as Unit;
				// Only a unit whose garrison is an Army moves the view; any other unit leaves it
				// unchanged.
				if (unit.Garrison is Army)
				{
					Army army = unit.Garrison as Army;
					IViewService viewService = Services.GetService<IViewService>();
					if (viewService != null)
					{
						viewService.SelectAndCenter(army);
					}
				}
			}
			else if (gameEntity is City)
			{
				// The button data may also name a City, which is selected and centered directly.
				City city = gameEntity as City;
				IViewService viewService = Services.GetService<IViewService>();
				if (viewService != null)
				{
					viewService.SelectAndCenter(city);
				}
			}
		}
		// The panel hides whether or not the lookup succeeded.
		Hide();
	}

	private void RefreshUnitLevelUp(AgeTransform tableitem, Unit unit, int index)
	{
		UnitLevelUpLine component = tableitem.GetComponent<UnitLevelUpLine>();
		component.RefreshContent(unit, base.gameObject);
	}
}
