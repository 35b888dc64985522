/*
 * Shows a camp's garrison as a selectable unit list and lets the owning player move the selected
 * units into a new army at the camp. Binding a camp subscribes to its Refreshed event, so each
 * camp refresh re-runs RefreshContent, which reselects all units and rewrites the title with slot
 * counts. RefreshButtons enables the create button only when CanCreateAndExplain passes, and that
 * check also sets a tooltip giving the reason. Clicking posts a transfer order through the player
 * controller service fetched in OnLoadGame, and a processed order leads to the new army being
 * selected and centered a frame later.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using UnityEngine;

public class CampGarrisonPanel : UnitListPanel
{
	public Camp Camp
	{
		get
		{
			return this.camp;
		}
		private set
		{
			// The old camp is unsubscribed before being replaced, so a rebound panel stops
			// refreshing for the previous camp.
			if (this.camp != null)
			{
				this.camp.Refreshed -= this.Camp_Refreshed;
			}
			this.camp = value;
			if (this.camp != null)
			{
				this.camp.Refreshed += this.Camp_Refreshed;
			}
		}
	}

	public void Bind(Camp camp)
	{
		base.Bind(camp, null, null);
		this.Camp = camp;
		this.CreateButton.Visible = true;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// Auto-selection is skipped for another empire's camp or one locked in an encounter, where
		// creating is refused anyway.
		if (!base.IsOtherEmpire && !this.Garrison.IsInEncounter)
		{
			base.SelectAll();
		}
		int currentUnitSlot = this.Camp.CurrentUnitSlot;
		int maximumUnitSlot = this.Camp.MaximumUnitSlot;
		// Counts above one use the plural format; zero and one use the singular, e.g. 1 of 4 slots
		// fills $Number with 1 and $Max with 4.
		if (currentUnitSlot > 1)
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatPlural").Replace("$Number", currentUnitSlot.ToString()).Replace("$Max", maximumUnitSlot.ToString());
		}
		else
		{
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%GarrisonUnitsFormatSingle").Replace("$Number", currentUnitSlot.ToString()).Replace("$Max", maximumUnitSlot.ToString());
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		if (this.Camp != null)
		{
			// Going through the property also removes the Refreshed subscription.
			this.Camp = null;
		}
	}

	protected override bool CheckLeaderAbility(Unit unit)
	{
		// Any non-null unit passes this check.
		return unit != null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		Diagnostics.Assert(base.Game != null);
		this.playerControllerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override void RefreshButtons()
	{
		base.RefreshButtons();
		if (this.CreateButton != null)
		{
			this.CreateButton.Enable = this.CanCreateAndExplain();
		}
	}

	protected void OnCreateResponse(object sender, TicketRaisedEventArgs args)
	{
		// Re-enables the panel that OnCreateCB disabled while the order was pending, whatever the
		// result.
		base.AgeTransform.Enable = true;
		this.OnOrderResponse(sender, args);
		if (args.Result == PostOrderResponse.Processed)
		{
			OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = args.Order as OrderTransferGarrisonToNewArmy;
			if (orderTransferGarrisonToNewArmy != null && orderTransferGarrisonToNewArmy.ArmyGuid.IsValid)
			{
				IGameEntityRepositoryService service = this.Game.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (service != null && service.TryGetValue(orderTransferGarrisonToNewArmy.ArmyGuid, out gameEntity))
				{
					Army army = gameEntity as Army;
					if (army != null)
					{
						// The army is handed to a coroutine so selecting and centering it waits a
						// frame.
						base.StartCoroutine("DeferredCreateArmy", army);
					}
				}
			}
		}
	}

	private bool CanCreateAndExplain()
	{
		if (base.IsOtherEmpire)
		{
			this.CreateButton.AgeTooltip.Content = "%CreateTabEnemyUnitsDescription";
			return false;
		}
		if (this.Garrison.IsInEncounter)
		{
			this.CreateButton.AgeTooltip.Content = "%CityLockedInBattleDescription";
			return false;
		}
		// Checks run in a fixed order and the first failure decides the tooltip text.
		if (this.selectedUnits.Count == 0)
		{
			this.CreateButton.AgeTooltip.Content = "%ArmyEmptySelectionDescription";
			return false;
		}
		for (int i = 0; i < this.selectedUnits.Count; i++)
		{
			// Every selected unit needs positive movement; a single unit at zero blocks the whole
			// transfer.
			if (this.selectedUnits[i].GetPropertyValue(SimulationProperties.Movement) <= 0f)
			{
				this.CreateButton.AgeTooltip.Content = "%ArmyActionNotEnoughMovementToTransferDescription";
				return false;
			}
		}
		if (!DepartmentOfDefense.CanCreateNewArmyInCamp(this.Camp))
		{
			this.CreateButton.AgeTooltip.Content = "%NoPositionAvailableToCreateNewArmy";
			return false;
		}
		this.CreateButton.AgeTooltip.Content = "%CreateTabOKDescription";
		return true;
	}

	private void OnCreateCB(GameObject obj)
	{
		// Placement is checked again here because the camp may have changed since the button state
		// was last refreshed.
		if (base.Game != null && DepartmentOfDefense.CanCreateNewArmyInCamp(this.Camp))
		{
			this.AgeTransform.Enable = false;
			OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.Camp.Empire.Index, this.Camp.GUID, this.selectedUnits.ConvertAll<GameEntityGUID>((Unit unit) => unit.GUID).ToArray(), this.Camp.WorldPosition, StaticString.Empty, false);
			Ticket ticket;
			this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnCreateResponse));
			// Selection is cleared right after posting, before any response comes back.
			this.UnselectAll();
		}
	}

	private IEnumerator DeferredCreateArmy(Army army)
	{
		// Skipping one frame lets the new army settle before the view selects it.
		yield return null;
		if (army != null)
		{
			IViewService service = Services.GetService<IViewService>();
			if (service != null)
			{
				service.SelectAndCenter(army, true);
			}
		}
		yield break;
	}

	private void Camp_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	public AgeTransform CreateButton;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private Camp camp;
}
