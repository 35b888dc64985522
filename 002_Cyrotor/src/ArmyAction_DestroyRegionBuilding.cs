using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Army action that razes the building (the improvement) of a point of interest next to the army,
/// in a region without a city or whose city belongs to another empire. The definition may narrow
/// the points of interest to some categories; the army may not raze again before its cooldown.
/// </summary>
[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_DestroyRegionBuilding : ArmyActionWithCooldown
{
	public static readonly StaticString NoValidPointOfInterest = "ArmyActionNoValidPointOfInterestToDestroy";

	private StaticString[] pointOfInterestCategories;

	/// <summary>
	/// The categories of the points of interest the action may raze; null: any.
	/// </summary>
	[XmlIgnore]
	public StaticString[] PointOfInterestCategories
	{
		get
		{
			if (this.pointOfInterestCategories == null && this.XmlSerializablePointOfInterestCategories != null)
			{
				this.pointOfInterestCategories = Array.ConvertAll(this.XmlSerializablePointOfInterestCategories, (string category) => new StaticString(category));
			}
			return this.pointOfInterestCategories;
		}
	}

	[XmlElement("PointOfInterestCategory")]
	public string[] XmlSerializablePointOfInterestCategories { get; set; }

	/// <summary>
	/// Needs one point of interest (the first parameter) that the army may raze now.
	/// </summary>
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
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		if (!this.CheckCooldownPrerequisites(army))
		{
			failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
			return false;
		}
		PointOfInterest pointOfInterest = (parameters != null && parameters.Length > 0) ? (parameters[0] as PointOfInterest) : null;
		if (!this.CanDestroy(army, pointOfInterest))
		{
			failureFlags.Add(ArmyAction_DestroyRegionBuilding.NoValidPointOfInterest);
			return false;
		}
		if (!this.CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Posts the order that razes the point of interest given as the first parameter.
	/// </summary>
	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest pointOfInterest = (parameters != null && parameters.Length > 0) ? (parameters[0] as PointOfInterest) : null;
		if (army == null || pointOfInterest == null)
		{
			return;
		}
		Diagnostics.Assert(playerController != null);
		OrderRazePointOfInterest order = new OrderRazePointOfInterest(army.Empire.Index, army.GUID, pointOfInterest.GUID);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	/// <summary>
	/// A point of interest with a building, of one of the action's categories, next to the army
	/// (or under it), and not in a region whose city is the army's empire's.
	/// </summary>
	private bool CanDestroy(Army army, PointOfInterest pointOfInterest)
	{
		if (pointOfInterest == null || pointOfInterest.PointOfInterestImprovement == null)
		{
			return false;
		}
		StaticString category = ((ICategoryProvider)pointOfInterest).Category;
		if (this.PointOfInterestCategories != null && Array.IndexOf(this.PointOfInterestCategories, category) < 0)
		{
			return false;
		}
		if (pointOfInterest.Region != null && pointOfInterest.Region.City != null && pointOfInterest.Region.City.Empire == army.Empire)
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IWorldPositionningService>() : null;
		return worldPositionningService != null && worldPositionningService.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition) <= 1;
	}
}
