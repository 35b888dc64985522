/*
 * Decides whether an army may switch its IsPrivateers state, and posts the order that flips it.
 * CanExecute runs the base checks and then a chain of guards. Each guard adds one failure flag and
 * returns at the first failure, in this order: catspaw, parameters, region ownership, district
 * tile, battle, hero, unit tags, siege, then action points. Execute reads the current state
 * through IsToggled and posts an OrderTogglePrivateers asking for the opposite value, charged at
 * the action's action-point cost. IsConcernedByEvent treats city-swap and colonize events of the
 * army's own empire as relevant and leaves other events to the base class.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.WorldGenerator.POI;
using System.Collections.Generic;
using UnityEngine;

  public class ArmyAction_Privateers : ArmyAction, IArmyActionWithToggle
  {
    public static readonly StaticString ReadOnlyName = "ArmyActionPrivateers";
    public static readonly StaticString NoCanDoWhileNonMercenaryUnitsInGarrison = "ArmyContainsNonMercenaries";
    public static readonly StaticString NoCanDoWhileHeroAssigned = "ArmyContainsHero";
    public static readonly StaticString NoCanDoWhileArmyInForeignRegion = "ArmyIsNotInAnEmpireRegion";
    public static readonly StaticString NoCanDoWhileArmyIsOnDistrictTile = "ArmyIsOnDistrictTile";
    public static readonly StaticString NoCanDoWhileBeseiging = "ArmyIsBesieging";
    public bool IsToggled(Army army)
    {
			// A null army counts as not privateers instead of throwing.
			if (army == null) return false;
			return army.IsPrivateers;
		}
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
      if (!base.CanExecute(army, ref failureFlags, parameters))
      {
        return false;
      }
      if (army != null && army.HasCatspaw)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      // The action takes no target, so any parameter makes it unavailable, reported with the
      // generic hidden flag instead of a specific reason.
      if (parameters != null && parameters.Length > 0)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
     var gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			var worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			Diagnostics.Assert(worldPositionningService != null);			
			Region region = worldPositionningService.GetRegion(army.WorldPosition);
			// A null region fails the same way as a region that does not belong to the army's
			// empire.
			if (region == null || !region.BelongToEmpire(army.Empire))
			{
				failureFlags.Add(ArmyAction_Privateers.NoCanDoWhileArmyInForeignRegion);
				return false;
			}
			District district = worldPositionningService.GetDistrict(army.WorldPosition);
			// No district on the tile passes; a district passes only if its type is Exploitation.
			if (district != null)
			{
				if (district.Type != DistrictType.Exploitation)
				{
					failureFlags.Add(ArmyAction_Privateers.NoCanDoWhileArmyIsOnDistrictTile);
					return false;
				}
			}      
      if (army.IsInEncounter)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
        return false;
      }
      if (army.Hero != null)
      {
        failureFlags.Add(ArmyAction_Privateers.NoCanDoWhileHeroAssigned);
        return false;
      }
      // Every standard unit must carry the mercenary tag, and the first one without it fails the
      // check. An army with no standard units passes this loop.
      foreach (Unit unit in army.StandardUnits)
      {
        Diagnostics.Assert(unit.UnitDesign != null);
        if (!(unit.UnitDesign.Tags.Contains(TradableUnit.ReadOnlyMercenary)))
        {
         	failureFlags.Add(ArmyAction_Privateers.NoCanDoWhileNonMercenaryUnitsInGarrison);
		      return false;
        }
      }
      if (army.SimulationObject.Tags.Contains("ArmyStatusBesieger"))
      {
        failureFlags.Add(ArmyAction_Privateers.NoCanDoWhileBeseiging);
        return false;
      }
      if (!CheckActionPointsPrerequisites(army))
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
        return false;
      }
			return true;
    }
    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, System.EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
      ticket = null;
      if (army == null || playerController == null)
      {
        return;
      }
      // The order carries the negation of the current state, so one action both enables and
      // disables: an army with IsPrivateers true posts false.
      bool toggled = this.IsToggled(army);
      OrderTogglePrivateers orderToggle = new OrderTogglePrivateers(army.Empire.Index, army.GUID, !toggled);
      orderToggle.NumberOfActionPointsToSpend = this.GetCostInActionPoints();
      Diagnostics.Assert(playerController != null);
      {
        bool hasTicketHandler = ticketRaisedEventHandler != null;
        // With a handler, the ticket comes back through the out parameter. Without one, the order
        // is posted without it and ticket stays null.
        if (hasTicketHandler)
        {
          playerController.PostOrder(orderToggle, out ticket, ticketRaisedEventHandler);
        }
        else
        {
          playerController.PostOrder(orderToggle);
        }
      }
    }
    public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
    {
      if (army == null || army.Empire == null)
      {
        return false;
      }
      EventSwapCity eventSwapCity = gameEvent as EventSwapCity;
      if (eventSwapCity != null && eventSwapCity.Empire == army.Empire)
      {
        return true;
      }
      EventColonize eventColonize = gameEvent as EventColonize;
      if (eventColonize != null && eventColonize.Empire == army.Empire)
      {
        return true;
      }
      return base.IsConcernedByEvent(gameEvent, army);
    }

  }
