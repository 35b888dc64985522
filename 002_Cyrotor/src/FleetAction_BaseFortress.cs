using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Base of the fleet actions aimed at the naval fortresses next to a fleet (their citadels and
/// facilities). Only a naval army may take them; PointsOfInterest holds the fortresses' points of
/// interest found by ListNearbyFortresses or passed in as parameters.
/// </summary>
public abstract class FleetAction_BaseFortress : ArmyAction_BasePointOfInterest
{
	public static readonly StaticString NoCanDoWhileFortressOccupied = "FleetActionFortressOccupied";

	public static readonly StaticString OneFortressOrManyLocked = "OneFortressOrManyLocked";

	public FleetAction_BaseFortress()
	{
	}

	/// <summary>
	/// A land army never sees a fleet action.
	/// </summary>
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (!army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		return true;
	}

	public override bool MayExecuteSomewhereLater(Army army)
	{
		return army != null && army.IsNaval && base.MayExecuteSomewhereLater(army);
	}

	/// <summary>
	/// Refills PointsOfInterest with the citadels and facilities on the tiles next to the army and
	/// returns how many were found.
	/// </summary>
	public int ListNearbyFortresses(Army army)
	{
		this.ListNearbyPointsOfInterestOfType(army, null);
		for (int index = this.PointsOfInterest.Count - 1; index >= 0; index--)
		{
			StaticString type = this.PointsOfInterest[index].Type;
			if (type != Fortress.Citadel && type != Fortress.Facility)
			{
				this.PointsOfInterest.RemoveAt(index);
			}
		}
		return this.PointsOfInterest.Count;
	}

	/// <summary>
	/// A fortress next to the fleet that changes occupant changes what the action allows.
	/// </summary>
	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		EventFortressOccupantSwapped eventFortressOccupantSwapped = gameEvent as EventFortressOccupantSwapped;
		if (eventFortressOccupantSwapped != null && eventFortressOccupantSwapped.Fortress != null && this.IsFortressNearby(eventFortressOccupantSwapped.Fortress, army))
		{
			return true;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	private bool IsFortressNearby(Fortress fortress, Army army)
	{
		IGameService service = Services.GetService<IGameService>();
		Game game = (service == null) ? null : (service.Game as Game);
		if (game == null)
		{
			return false;
		}
		List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
		for (int index = 0; index < neighbours.Count; index++)
		{
			if (neighbours[index] == fortress.WorldPosition)
			{
				return true;
			}
			if (fortress.Facilities != null)
			{
				for (int facilityIndex = 0; facilityIndex < fortress.Facilities.Count; facilityIndex++)
				{
					if (fortress.Facilities[facilityIndex] != null && fortress.Facilities[facilityIndex].WorldPosition == neighbours[index])
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
