/*
 * Army action that starts or stops pillaging a point of interest picked from parameters or from
 * the world cursor's target list. CanExecute with no parameters only tests whether a running
 * pillage can be stopped. With parameters it fills the inherited PointsOfInterest list from
 * villages, entities or entity lists, and FilterPointOfInterests then drops the points that cannot
 * be pillaged. FillTargets reuses that same shared list and filter for cursor targets. Execute
 * stops the current pillage or posts an order to pillage the first point it resolves.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_TogglePillage : ArmyAction_BasePointOfInterest, IArmyActionWithTargetSelection, IArmyActionWithToggle
{
	public static readonly StaticString POIAlreadyPillaging = "ArmyActionPOIAlreadyPillaging";

	public static readonly StaticString NoValidPOIPillaging = "ArmyActionNoValidPOIPillaging";

	public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		// The action counts as toggled while the army holds a valid pillage target.
		return army.PillageTarget.IsValid;
	}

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
		// A besieging army cannot pillage. NoCanDoWhileSieging is added only if absent, and
		// NoCanDoWhileHidden is added as well when targets were passed.
		if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName))
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileSieging))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileSieging);
			}
			if (parameters.Length != 0)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
			return false;
		}
		if (army.IsAspirating)
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileAspirating))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileAspirating);
			}
			return false;
		}
		if (army.IsDismantlingDevice)
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileDismantlingDevice))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileDismantlingDevice);
			}
			return false;
		}
		// No parameters means the stop toggle: it succeeds only while a pillage target exists and
		// the army is not in an encounter.
		if (parameters.Length == 0)
		{
			GameEntityGUID pillageTarget = army.PillageTarget;
			if (pillageTarget.IsValid)
			{
				if (army.IsInEncounter)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
					return false;
				}
				return true;
			}
			failureFlags.Add(ArmyAction_TogglePillage.NoValidPOIPillaging);
		}
		else
		{
			bool available = false;
			// PointsOfInterest persists between calls and is shared with FillTargets, so it is
			// emptied before refilling.
			PointsOfInterest.Clear();
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is Village)
				{
					PointsOfInterest.Add((parameters[i] as Village).PointOfInterest);
				}
				else if (parameters[i] is IGameEntity)
				{
					// The 'as' cast adds null for entities that are not points of interest; the
					// filter removes those, because null fails its first check.
					PointsOfInterest.Add(parameters[i] as PointOfInterest);
				}
				else if (parameters[i] is List<IGameEntity>)
				{
					List<IGameEntity> list = parameters[i] as List<IGameEntity>;
					for (int j = 0; j < list.Count; j++)
					{
						PointsOfInterest.Add(list[j] as PointOfInterest);
					}
					// An empty list fails at once only when it is the sole parameter; otherwise
					// the other parameters are still examined.
					if (list.Count == 0 && parameters.Length == 1)
					{
						failureFlags.Add(ArmyAction_TogglePillage.NoValidPOIPillaging);
						return false;
					}
				}
			}
			// available turns true once any candidate passes the structural checks, even if
			// DepartmentOfDefense rejects it. So "available but nothing left" flags
			// NoValidPOIPillaging, while "nothing passed" flags NoCanDoWhileHidden.
			FilterPointOfInterests(army, ref available);
			if (available)
			{
				if (army.IsInEncounter)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
					return false;
				}
				// An army already pillaging passes without the action-point check, since executing
				// would stop its pillage.
				if (army.PillageTarget.IsValid)
				{
					return true;
				}
				if (PointsOfInterest.Count > 0)
				{
					if (!CheckActionPointsPrerequisites(army))
					{
						failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
						return false;
					}
					return true;
				}
				failureFlags.Add(ArmyAction_TogglePillage.NoValidPOIPillaging);
			}
			else
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
		}
		return false;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest pointOfInterest = null;
		if (parameters != null && parameters.Length != 0)
		{
			// Only the first parameter is examined here, unlike CanExecute, which scans every
			// parameter.
			if (parameters[0] is Village)
			{
				pointOfInterest = (parameters[0] as Village).PointOfInterest;
			}
			else if (parameters[0] is PointOfInterest)
			{
				pointOfInterest = (parameters[0] as PointOfInterest);
			}
			else if (parameters[0] is List<IGameEntity>)
			{
				List<IGameEntity> list = parameters[0] as List<IGameEntity>;
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] is Village)
					{
						pointOfInterest = (list[i] as Village).PointOfInterest;
						break;
					}
					if (list[i] is PointOfInterest)
					{
						pointOfInterest = (list[i] as PointOfInterest);
						break;
					}
				}
			}
		}
		OrderTogglePillage orderTogglePillage = null;
		// Matching or absent target while pillaging sends a stop order; otherwise a start order
		// for the resolved point. If no point resolved and no pillage is running, no order is
		// posted and ticket stays null.
		if (army.PillageTarget.IsValid && (pointOfInterest == null || pointOfInterest.GUID == army.PillageTarget))
		{
			orderTogglePillage = new OrderTogglePillage(army.Empire.Index, army.GUID);
		}
		else
		{
			ArmyAction.FailureFlags.Clear();
			if (pointOfInterest != null)
			{
				orderTogglePillage = new OrderTogglePillage(army.Empire.Index, army.GUID, true, pointOfInterest.GUID);
			}
		}
		if (orderTogglePillage != null)
		{
			Diagnostics.Assert(playerController != null);
			playerController.PostOrder(orderTogglePillage, out ticket, ticketRaisedEventHandler);
		}
	}

	public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
	{
		ListNearbyPointsOfInterestOfType(army, null);
		bool available = false;
		FilterPointOfInterests(army, ref available);
		for (int i = 0; i < PointsOfInterest.Count; i++)
		{
			// While pillaging, only the current target is offered, so the cursor can only pick the
			// stop target; otherwise every filtered point is offered.
			if (!army.PillageTarget.IsValid || PointsOfInterest[i].GUID == army.PillageTarget)
			{
				targets.Add(PointsOfInterest[i]);
			}
		}
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	private void FilterPointOfInterests(Army army, ref bool available)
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
		available = false;
		// Iterating backwards lets RemoveAt run without skipping items: with [A,B,C], removing B
		// at index 1 never shifts A, which was already visited.
		for (int index = PointsOfInterest.Count - 1; index >= 0; index--)
		{
			if (!CanStartPillageWithInformation(army, PointsOfInterest[index], ref available))
			{
				PointsOfInterest.RemoveAt(index);
			}
		}
	}

	private bool CanStartPillageWithInformation(Army army, PointOfInterest pointOfInterest, ref bool available)
	{
		if (pointOfInterest == null)
		{
			return false;
		}
		if (pointOfInterest.PointOfInterestImprovement == null)
		{
			return false;
		}
		if (pointOfInterest.Region.City == null)
		{
			return false;
		}
		// Quest locations are never pillageable, and villages only once tagged PacifiedVillage.
		if (pointOfInterest.Type == (StaticString)"QuestLocation" || pointOfInterest.Type == (StaticString)"NavalQuestLocation")
		{
			return false;
		}
		if (pointOfInterest.Type == (StaticString)"Village" && !pointOfInterest.SimulationObject.Tags.Contains((StaticString)"PacifiedVillage"))
		{
			return false;
		}
		available = true;
		return DepartmentOfDefense.CanStartPillage(army, pointOfInterest, false);
	}
}
