/*
 * Lets an army claim diplomacy points from a village point of interest, paid in EmpirePoint.
 * CanExecute checks affordability through GetClaimCost and collects candidate points of interest
 * from its parameters into the inherited PointsOfInterest list. It then prunes that list through
 * FilterPointOfInterests and CanSearch, and the action is possible only if at least one candidate
 * survives. FillTargets lists targets from the same list after ListNearbyVillages, so
 * PointsOfInterest is shared state that calls overwrite. Execute takes the first parameter as the
 * target and posts an OrderClaimDiplomacyPoints whose drop list depends on the diplomatic standing
 * with the empire credited as sender.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.WorldGenerator.POI;
using System;
using System.Collections.Generic;
using UnityEngine;

  [ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
  public class ArmyAction_ReceiveDiplomacy : ArmyAction_BaseVillage, IArmyActionWithTargetSelection
  {
    public static readonly StaticString POIDiplomacy_Received = "ArmyActionPOIDiplomacyReceived";
    public static readonly StaticString POIUnclaimedRegion = "ArmyActionPOIUnclaimedRegion";
    private static readonly StaticString ActionMouseCursorKey = "HasArmyAction_DiplomacyClaim";

    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
      if (!base.CanExecute(army, ref failureFlags, parameters))
      {
        return false;
      }
      if (army.IsNaval)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }

      	// Every entry in the cost array must be affordable, and the first shortfall fails with
      	// CannotAfford.
      	ConstructionCost[] claimCost = this.GetClaimCost(army);
			DepartmentOfTheTreasury agency = army.Empire.GetAgency<DepartmentOfTheTreasury>();
			for (int i = 0; i < claimCost.Length; i++)
			{
			  if (!agency.CanAfford(claimCost[i].GetValue(), claimCost[i].ResourceName))
			  {
   			  failureFlags.Add(ArmyAction.CannotAfford);
				  return false;
				}
			}

      // The list is cleared and rebuilt from the parameters on every call, so candidates from an
      // earlier check do not linger. A parameter may be a single Village, whose point of interest
      // is taken, or a list of entities. Entries of any other type are ignored.
      this.PointsOfInterest.Clear();
      for (int i = 0; i < parameters.Length; i++)
      {
        if (parameters[i] is Village)
        {
          this.PointsOfInterest.Add((parameters[i] as Village).PointOfInterest);
        }
        else if (parameters[i] is List<IGameEntity>)
        {
          List<IGameEntity> list = parameters[i] as List<IGameEntity>;
          for (int j = 0; j < list.Count; j++)
          {
            // A list entry that is not a PointOfInterest is added as null. CanSearch rejects null,
            // so such entries are removed during filtering.
            this.PointsOfInterest.Add(list[j] as PointOfInterest);
          }
        }
      }
      bool available = false;
      // available turns true once any candidate is valid or gave a specific reason. The generic hidden
      // flag is added only when none did, so a specific reason is not buried.
      this.FilterPointOfInterests(army, ref available, ref failureFlags);
      if (this.PointsOfInterest.Count <= 0)
      {
        if (!available)
        {
          failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        }
        return false;
      }
      if (army.IsInEncounter)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
        return false;
      }
      if (army.IsNaval)
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
        return false;
      }
      if (!base.CheckActionPointsPrerequisites(army))
      {
        failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
        return false;
      }
      return true;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
      ticket = null;
      // Only the first parameter is used, either a Village or a PointOfInterest. Any other type,
      // or no parameters, leaves the target null, and no order is posted.
      PointOfInterest pointOfInterest = null;
      if (parameters != null && parameters.Length != 0)
      {
        if (parameters[0] is Village)
        {
          pointOfInterest = (parameters[0] as Village).PointOfInterest;
        }
        else
        {
          pointOfInterest = (parameters[0] as PointOfInterest);
        }
      }
      ArmyAction.FailureFlags.Clear();
      if (pointOfInterest != null)
      {
        int peacePointSender;
        // A converted village credits its own empire as sender. Any other village credits the
        // owner of its region.
        if (pointOfInterest.SimulationObject.Tags.Contains("ConvertedVillage"))
        {
          peacePointSender = pointOfInterest.Empire.Index;
        }
        else
        {
          peacePointSender = pointOfInterest.Region.Owner.Index;
        }
        string droplist = "DroplistPeacePoint";
        // The army's own empire, or an empire at Peace or Alliance with it, gets the allies drop
        // list. Any other relation state, or no relation found, keeps DroplistPeacePoint.
        if (peacePointSender == army.Empire.Index)
        {
          droplist = "AlliesDroplistPeacePoint";
        }
        else
        {
          var departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
          var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(peacePointSender);
          if ((diplomaticRelation != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Peace) || (diplomaticRelation != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Alliance))
          {
            droplist = "AlliesDroplistPeacePoint";
          }
        }
        OrderClaimDiplomacyPoints order = new OrderClaimDiplomacyPoints(army.Empire.Index, army.GUID, Name)
        {
          WorldPosition = army.WorldPosition,
          TargetGUID = pointOfInterest.GUID,
          ArmyActionName = this.Name,
          DroplistName = droplist,
          NumberOfActionPointsToSpend = this.GetCostInActionPoints()
        };
        	Diagnostics.Assert(playerController != null);
        playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
      }
    }

    public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
    {
      // Copies whatever PointsOfInterest holds after ListNearbyVillages runs. No CanSearch
      // filtering is applied here, and targets is appended to, not cleared.
      base.ListNearbyVillages(army);
      for (int i = 0; i < this.PointsOfInterest.Count; i++)
      {
        targets.Add(this.PointsOfInterest[i]);
      }
    }

    /// <summary>
    /// If the game service or the game is missing, this returns without filtering and leaves the
    /// list unchanged.
    /// </summary>
    private void FilterPointOfInterests(Army army, ref bool available, ref List<StaticString> failureFlags)
    {
      IGameService gameService = Services.GetService<IGameService>();
			if (gameService == null)
			{
				return;
			}
      Game game = gameService.Game as Game;
      if (game == null)
      {
        return;
      }
      // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
      for (int i = this.PointsOfInterest.Count - 1; i >= 0; i--)
      {
        if (!this.CanSearch(army, this.PointsOfInterest[i], ref available, ref failureFlags))
        {
          this.PointsOfInterest.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Accepts a village point of interest only if it is converted, or pacified with a city in its
    /// region. It must also not be locked for this empire and action, lie on land, and have no army
    /// on its tile. Rejections for an unclaimed region or an already received claim add a specific
    /// flag and set available, so CanExecute skips the generic hidden flag. Other rejections add
    /// nothing.
    /// </summary>
    private bool CanSearch(Army army, PointOfInterest pointOfInterest, ref bool available, ref List<StaticString> failureFlags)
    {
      IGameService gameService = Services.GetService<IGameService>();
			if (gameService == null)
			{
				return false;
			}
      Game game = gameService.Game as Game;
      if (game == null)
      {
        return false;
      }
      if (pointOfInterest == null)
      {
        return false;
      }
      if (pointOfInterest.Type != "Village")
      {
        return false;
      }
      if (pointOfInterest.SimulationObject.Tags.Contains("PacifiedVillage") && pointOfInterest.Region.City == null)
      {
        failureFlags.Add(ArmyAction_ReceiveDiplomacy.POIUnclaimedRegion);
        available = true;
        return false;
      }
      if (!pointOfInterest.SimulationObject.Tags.Contains("PacifiedVillage") && !pointOfInterest.SimulationObject.Tags.Contains("ConvertedVillage"))
      {
        return false;
      }
      if (pointOfInterest.Interaction.IsLocked(army.Empire.Index, this.Name))
      {
        failureFlags.Add(ArmyAction_ReceiveDiplomacy.POIDiplomacy_Received);
        available = true;
        return false;
      }
      IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
      if (worldPositionningService != null && worldPositionningService.IsWaterTile(pointOfInterest.WorldPosition))
      {
        return false;
      }
      // An army of any empire in game.Empires standing on the village tile blocks the claim.
      foreach (Empire empire in game.Empires)
      {
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        foreach (Army armyOnTile in departmentOfDefense.Armies)
        {
          if (armyOnTile.WorldPosition == pointOfInterest.WorldPosition)
          {
            return false;
          }
        }
      }
      available = true;
      return true;
    }

    public override bool IsConcernedByResource(Army army, StaticString resourcePropertyName)
    {
      // Reports interest only in EmpirePoint changes, the resource that the claim cost uses.
      return army != null && army.Empire != null && resourcePropertyName == SimulationProperties.EmpirePoint;
    }

		/// <summary>
		/// The base EmpirePoint cost is scaled by the game speed multiplier, and a multiplier of
		/// zero or below is treated as 1. For example, a base cost of 20 with a multiplier of 1.5
		/// gives 30.
		/// </summary>
		public ConstructionCost[] GetClaimCost(Army army)
		{
			float propertyValue = army.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
			if (propertyValue <= 0f)
			{
				propertyValue = 1f;
			}
			float costForResource = base.GetCostForResource(DepartmentOfTheTreasury.Resources.EmpirePoint);
			return new ConstructionCost[]
			{
				new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpirePoint, costForResource * propertyValue, true, false)
			};
		}

		public override StaticString MouseCursorKey()
		{
			return ActionMouseCursorKey;
		}

  }
