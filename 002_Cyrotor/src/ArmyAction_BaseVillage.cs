/*
 * Narrows the point-of-interest base to villages: it lists adjacent points whose type is "Village"
 * and treats the pacification or destruction of an adjacent village as relevant to the army. It
 * also defines the failure flags that village actions report when a village is converted,
 * pacified, not pacified or dissented.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class ArmyAction_BaseVillage : ArmyAction_BasePointOfInterest
{
	public ArmyAction_BaseVillage()
	{
	}

	public static readonly Cyrotor.StaticString NoCanDoWhileVillageIsConverted = "ArmyActionConverted";

	public static readonly Cyrotor.StaticString NoCanDoWhileVillageIsPacified = "ArmyActionAlreadyPacified";

	public static readonly Cyrotor.StaticString NoCanDoWhileVillageIsNotPacified = "ArmyActionNotPacified";

	public static readonly Cyrotor.StaticString NoCanDoWhileVillageHasBeenDissented = "ArmyActionDissented";

	public void ListNearbyVillages(Army army)
	{
		// The count returned by the base is discarded; callers read PointsOfInterest instead.
		this.ListNearbyPointsOfInterestOfType(army, "Village");
	}

	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}

		EventVillagePacified eventVillagePacified = gameEvent as EventVillagePacified;
		if (eventVillagePacified != null && this.IsVillageNearby(eventVillagePacified.Village, army))
		{
			return true;
		}

		EventVillageDestroyed eventVillageDestroyed = gameEvent as EventVillageDestroyed;
		if (eventVillageDestroyed != null && this.IsVillageNearby(eventVillageDestroyed.Village, army))
		{
			return true;
		}

		return base.IsConcernedByEvent(gameEvent, army);
	}

	/// <summary>
	/// True when the village's position equals one of the army's neighbouring positions. The
	/// asserts mean a running game is expected here, whereas the base lookups return early when
	/// there is none.
	/// </summary>
	private bool IsVillageNearby(Village village, Army army)
	{
		IGameService service = Services.GetService<IGameService>();
		Cyrotor.Diagnostics.Assert(service != null);
		Game game = service.Game as Game;
		Cyrotor.Diagnostics.Assert(game != null);
		List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
		for (int i = 0; i < neighbours.Count; i++)
		{
			if (neighbours[i] == village.WorldPosition)
			{
				return true;
			}
		}
		return false;
	}
}
