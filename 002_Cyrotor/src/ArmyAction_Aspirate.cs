/*
 * Implements the toggle that starts or stops an army aspirating a resource deposit. CanExecute
 * runs the base checks, then rejects on any parameters, battle, siege, pillaging or device
 * dismantling. It also rejects a point of interest that is missing, is not a deposit, is not yet
 * visible, or is already exploited in a region with a city. Execute looks up the same point and
 * posts an OrderToggleAspirate, which stops an army that is already aspirating and starts one that
 * is not.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;

public class ArmyAction_Aspirate : ArmyAction_BasePointOfInterest, IArmyActionWithToggle
{
	public static readonly StaticString NoValidPOIAspirating = new StaticString("ArmyActionNoValidPOIAspirating");

	public static readonly StaticString NeedResourceDeposit = new StaticString("ArmyActionNeedResourceDeposit");

	public ArmyAction_Aspirate()
	{
	}
    /// <summary>
    /// A null army counts as not toggled.
    /// </summary>
    public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		return army.IsAspirating;
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		// This action takes no parameters; passing any argument hides it.
		int parameterCount = parameters.Length;
		if (parameterCount != 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		// From here on each flag is added only if it is absent, so repeated checks against the
		// same list keep one copy of each flag.
		if (army.SimulationObject.Tags.Contains(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName))
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileSieging))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileSieging);
			}
			return false;
		}
		if (army.IsPillaging)
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhilePillaging))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhilePillaging);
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
		PointOfInterest localPointsOfInterestOfType = this.GetLocalPointsOfInterestOfType(army, null);
		if (localPointsOfInterestOfType == null)
		{
			if (!failureFlags.Contains(NeedResourceDeposit))
			{
				failureFlags.Add(NeedResourceDeposit);
			}
			return false;
		}
		if (!this.IsAResourceDeposit(localPointsOfInterestOfType))
		{
			if (!failureFlags.Contains(NoValidPOIAspirating))
			{
				failureFlags.Add(NoValidPOIAspirating);
			}
			return false;
		}
		// An unseen deposit fails without adding any flag.
		if (!this.CanSeeResourceDeposit(army, localPointsOfInterestOfType))
		{
			return false;
		}
		// An exploited deposit blocks aspiration only when its region has a city.
		if (localPointsOfInterestOfType.Region.City != null)
		{
			if (localPointsOfInterestOfType.SimulationObject.Tags.Contains("ExploitedPointOfInterest"))
			{
				if (!failureFlags.Contains(NeedResourceDeposit))
				{
					failureFlags.Add(NeedResourceDeposit);
				}
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Does not call CanExecute; it repeats only the point-of-interest and exploited checks and
	/// returns with a null ticket when either fails.
	/// </summary>
	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest localPointsOfInterestOfType = this.GetLocalPointsOfInterestOfType(army, null);
		if (localPointsOfInterestOfType == null)
		{
			return;
		}
		if (localPointsOfInterestOfType.Region.City != null && localPointsOfInterestOfType.SimulationObject.Tags.Contains("ExploitedPointOfInterest"))
		{
			return;
		}
		OrderToggleAspirate orderToggleAspirate = null;
		// An army that is already aspirating gets the order built without the true argument;
		// otherwise the order is built with true to start aspirating.
		if (army.IsAspirating)
		{
			orderToggleAspirate = new OrderToggleAspirate(army.Empire.Index, army.GUID, localPointsOfInterestOfType.GUID);
		}
		else
		{
			// clears all failure flags before start
			ArmyAction.FailureFlags.Clear();
			orderToggleAspirate = new OrderToggleAspirate(army.Empire.Index, army.GUID, true, localPointsOfInterestOfType.GUID);
		}
		if (orderToggleAspirate != null)
		{
			Diagnostics.Assert(playerController != null);
			playerController.PostOrder(orderToggleAspirate, out ticket, ticketRaisedEventHandler);
		}
	}
	
	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		// An army with no empire is never concerned; otherwise the base class decides.
		if (army == null || army.Empire == null)
		{
			return false;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	/// <summary>
	/// True only when the definition has a Type entry equal to ResourceDeposit.
	/// </summary>
	private bool IsAResourceDeposit(PointOfInterest pointOfInterest)
	{
		string poiType;
		if (!pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out poiType))
		{
			return false;
		}
		return poiType == "ResourceDeposit";
	}

	/// <summary>
	/// The deposit is visible only when its definition names a VisibilityTechnology and the empire
	/// has researched it. A missing entry or a missing science department hides the deposit.
	/// </summary>
	private bool CanSeeResourceDeposit(Army army, PointOfInterest pointOfInterest)
	{
		string visibilityTechnology;
		DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience == null)
		{
			Diagnostics.LogError("DepartmentOfScience can't be null.");
			return false;
		}
		bool hasVisibilityTechnology = pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology);
		return hasVisibilityTechnology && departmentOfScience.GetTechnologyState(visibilityTechnology) == DepartmentOfScience.ConstructibleElement.State.Researched;
	}
}
