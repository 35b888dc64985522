/*
 * Shows a fortress's garrison units and lets the fortress's occupant move the selected units out
 * into a new army. Bind stores the fortress and works out whether the active player's empire is
 * someone other than the occupant, and if so hides the create button. RefreshButtons enables that
 * button through CanCreateAndExplain, which also sets its tooltip. OnCreateCB picks a tile, posts
 * a transfer order and disables the panel until OnCreateResponse re-enables it. On success the new
 * army is selected and centred one frame later. The player controller service field is filled on
 * game load and cleared on unload, and OnCreateCB relies on it.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FortressGarrisonPanel : UnitListPanel
{
	public AgeTransform CreateButton;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public Fortress Fortress
	{
		get;
		private set;
	}

	public void Bind(Fortress fortress)
	{
		base.Bind(fortress, null, null);
		Fortress = fortress;
		IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// IsOtherEmpire then stops RefreshContent from auto-selecting units and makes
		// CanCreateAndExplain refuse creation.
		this.IsOtherEmpire = (service.ActivePlayerController.Empire != this.Fortress.Occupant);
		this.CreateButton.Visible = !this.IsOtherEmpire;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (!this.IsOtherEmpire && !this.Garrison.IsInEncounter)
		{
			base.SelectAll();
		}
		int currentUnitSlot = this.Fortress.CurrentUnitSlot;
		int maximumUnitSlot = this.Fortress.MaximumUnitSlot;
		// Only counts above 1 use the plural format, so 0 and 1 both get the singular one; for
		// example 1 of 4 fills $Number with 1 and $Max with 4.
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
		if (this.Fortress != null)
		{
			this.Fortress = null;
		}
	}

	protected override bool CanDisplayRetrofitCost()
	{
		// Retrofit costs are never shown for garrison units.
		return false;
	}

	protected override bool CheckLeaderAbility(Unit unit)
	{
		// Any non-null unit passes the leader check.
		return unit != null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		Diagnostics.Assert(base.Game != null);
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null);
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
		// The panel disabled by OnCreateCB is re-enabled whatever the order's result.
		base.AgeTransform.Enable = true;
		this.OnOrderResponse(sender, args);
		if (args.Result == PostOrderResponse.Processed && args.Order is OrderTransferGarrisonToNewArmy)
		{
			OrderTransferGarrisonToNewArmy orderTransferGarrisonToNewArmy = (OrderTransferGarrisonToNewArmy)args.Order;
			if (orderTransferGarrisonToNewArmy.ArmyGuid.IsValid)
			{
				IGameEntityRepositoryService service = base.Game.Services.GetService<IGameEntityRepositoryService>();
				if (service != null)
				{
					IGameEntity gameEntity;
					if (service.TryGetValue(orderTransferGarrisonToNewArmy.ArmyGuid, out gameEntity))
					{
						Army army = gameEntity as Army;
						if (army != null)
						{
							// The coroutine is started by its method name and waits a frame before
							// selecting the army.
							base.StartCoroutine("DeferredCreateArmy", army);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks run in a fixed order, and the first failure writes its tooltip key and returns false.
	/// The tooltip is overwritten on every call, ending with the OK key on success.
	/// </summary>
	private bool CanCreateAndExplain()
	{
		if (this.IsOtherEmpire)
		{
			this.CreateButton.AgeTooltip.Content = "%CreateTabEnemyUnitsDescription";
			return false;
		}
		if (this.Garrison.IsInEncounter)
		{
			this.CreateButton.AgeTooltip.Content = "%FortressLockedInBattleDescription";
			return false;
		}
		if (this.selectedUnits.Count == 0)
		{
			this.CreateButton.AgeTooltip.Content = "%ArmyEmptySelectionDescription";
			return false;
		}
		// More selected units than the garrison's MaximumUnitSlotCount blocks creation; for
		// example 5 selected against a maximum of 4 fails.
		if (this.selectedUnits.Count > this.Garrison.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount))
		{
			this.CreateButton.AgeTooltip.Content = "%NotEnoughSlotDescription";
			return false;
		}
		for (int i = 0; i < this.selectedUnits.Count; i++)
		{
			// A single selected unit with zero or negative movement left blocks the whole
			// transfer.
			if (this.selectedUnits[i].GetPropertyValue(SimulationProperties.Movement) <= 0f)
			{
				this.CreateButton.AgeTooltip.Content = "%ArmyActionNotEnoughMovementToTransferDescription";
				return false;
			}
		}
		if (base.Game != null)
		{
			IPathfindingService service = base.Game.Services.GetService<IPathfindingService>();
			if (service != null)
			{
				List<WorldPosition> availablePositionsForArmyCreation = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.Fortress);
				// The loop walks backwards so that RemoveAt never shifts entries it has not
				// checked yet. If Game or the pathfinding service is missing, this check is
				// skipped and creation is allowed.
				for (int j = availablePositionsForArmyCreation.Count - 1; j >= 0; j--)
				{
					if (!service.IsTileStopable(availablePositionsForArmyCreation[j], PathfindingMovementCapacity.Ground | PathfindingMovementCapacity.Water, PathfindingFlags.IgnoreFogOfWar))
					{
						availablePositionsForArmyCreation.RemoveAt(j);
					}
				}
				if (availablePositionsForArmyCreation.Count == 0)
				{
					this.CreateButton.AgeTooltip.Content = "%NoPositionAvailableToCreateNewArmy";
					return false;
				}
			}
		}
		this.CreateButton.AgeTooltip.Content = "%CreateTabOKDescription";
		return true;
	}

	private void OnCreateCB(GameObject obj)
	{
		// Candidate tiles are tried in list order. The first one that every selected unit can pay
		// the transition cost to reach, and that is stoppable for ground or water, is used. If no
		// tile qualifies, no order is posted and the panel stays enabled.
		List<WorldPosition> availablePositionsForArmyCreation = DepartmentOfDefense.GetAvailablePositionsForArmyCreation(this.Fortress);
		if (base.Game != null)
		{
			IPathfindingService service = base.Game.Services.GetService<IPathfindingService>();
			if (service != null)
			{
				for (int i = 0; i < availablePositionsForArmyCreation.Count; i++)
				{
					WorldPosition worldPosition = availablePositionsForArmyCreation[i];
					bool isReachable = true;
					for (int j = 0; j < this.selectedUnits.Count; j++)
					{
						Unit selectedUnit = this.selectedUnits[j];
						float transitionCost = service.GetTransitionCost(this.Fortress.WorldPosition, worldPosition, selectedUnit, PathfindingFlags.IgnoreFogOfWar, null);
						float remainingMovement = selectedUnit.GetPropertyValue(SimulationProperties.Movement);
						// For example, a unit with 2 movement facing a cost of 3 rules this tile
						// out.
						if (remainingMovement < transitionCost)
						{
							isReachable = false;
							break;
						}
					}
					if (!service.IsTileStopable(worldPosition, PathfindingMovementCapacity.Ground | PathfindingMovementCapacity.Water, PathfindingFlags.IgnoreFogOfWar))
					{
						isReachable = false;
					}
					if (isReachable)
					{
						base.AgeTransform.Enable = false;
						// The order carries the fortress's empire index and GUID, the selected
						// units' GUIDs, the chosen tile, an empty StaticString and false.
						OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.Fortress.Empire.Index, this.Fortress.GUID, this.selectedUnits.ConvertAll<GameEntityGUID>((Unit unit) => unit.GUID).ToArray(), worldPosition, StaticString.Empty, false);
						Ticket ticket;
						this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnCreateResponse));
						// The selection is cleared right after posting, before any response
						// arrives.
						base.UnselectAll();
						break;
					}
				}
			}
		}
	}

	private IEnumerator DeferredCreateArmy(Army army)
	{
		// Waits one frame before using the army.
		yield return null;
		if (army != null)
		{
			IViewService service = Services.GetService<IViewService>();
			if (service != null)
			{
				service.SelectAndCenter(army, true);
			}
		}
	}
}
