/*
 * Lets an army bribe an adjacent minor-faction village, paying empire money derived from the
 * village's bribe cost. CanExecute checks services, army state and the empire's ability to bribe,
 * then accepts the first bribable village found in its parameters, given either as a Village or as
 * a list of entities. Along the way it records a formatted cost, which FormatDescription later
 * inserts into the description text. FillTargets supplies selectable targets from the adjacent
 * village list, and Execute posts a bribe order for the chosen point and plays a parley sound. The
 * event and resource hooks tie relevance to the parley technology and to the bank account.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_Bribe : ArmyAction_BaseVillage, IArmyActionWithTargetSelection
{
	public ArmyAction_Bribe()
	{
	}

	public static readonly Cyrotor.StaticString ReadOnlyName = "ArmyActionBribe";

	public static readonly Cyrotor.StaticString CannotAfford = "ArmyActionCannotAffordBribe";

	public static readonly Cyrotor.StaticString OneVillageOrManyLocked = "ArmyActionOneVillageOrManyLocked";

	private static readonly Cyrotor.StaticString ActionMouseCursorKey = "HasArmyAction_Bribe";

	/// <summary>
	/// Set by the Village overload of CanBribe once a village passes the pacified, converted and
	/// locked checks. It is reset at every CanExecute so a cost from an earlier check is not
	/// carried over.
	/// </summary>
	private string lastBribeCostDescription;

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		lastBribeCostDescription = string.Empty;
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}

		Game game = gameService.Game as Game;
		if (game == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}

		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		if (worldPositionningService == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}

		if (army.Empire == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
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
		DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
		if (!departmentOfScience.CanBribe())
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		// Becomes true as soon as an actual village is examined. A village that fails only on
		// pacification, lock or cost therefore keeps its specific flag instead of receiving the
		// hidden flag.
		bool shouldDisplayAction = false;
		// Only the first Village parameter or entity list is considered, because both branches
		// stop the loop after handling it, whether or not bribing is possible.
		for (int i = 0; i < parameters.Length; i++)
		{
			if (parameters[i] is Village)
			{
				if (CanBribe(army, parameters[i] as Village, ref shouldDisplayAction, failureFlags))
				{
					if (!CheckActionPointsPrerequisites(army))
					{
						failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
						return false;
					}
					return true;
				}
				break;
			}
			else if (parameters[i] is List<IGameEntity>)
			{
				List<IGameEntity> gameEntities = parameters[i] as List<IGameEntity>;
				if (army.IsInEncounter)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
					return false;
				}
				// Within a list, the first entity that can be bribed wins. Entities may be Village
				// objects or points of interest, which are resolved to their village through the
				// region's minor empire.
				for (int j = 0; j < gameEntities.Count; j++)
				{
					if (gameEntities[j] is Village)
					{
						if (CanBribe(army, gameEntities[j] as Village, ref shouldDisplayAction, failureFlags))
						{
							if (!CheckActionPointsPrerequisites(army))
							{
								failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
								return false;
							}
							return true;
						}
					}
					else if (gameEntities[j] is PointOfInterest && CanBribe(army, gameEntities[j] as PointOfInterest, worldPositionningService, ref shouldDisplayAction, failureFlags))
					{
						if (!CheckActionPointsPrerequisites(army))
						{
							failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
							return false;
						}
						return true;
					}
				}
				break;
			}
		}
		if (!shouldDisplayAction)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
		}
		return false;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest pointOfInterest = null;
		// The first parameter may be a point of interest or a village; for a village, its point
		// supplies the target position.
		if (parameters != null && parameters.Length != 0)
		{
			if (parameters[0] is PointOfInterest)
			{
				pointOfInterest = (parameters[0] as PointOfInterest);
			}
			else if (parameters[0] is Village)
			{
				Village village = parameters[0] as Village;
				pointOfInterest = village.PointOfInterest;
			}
		}
		// The shared failure flags are cleared even when no target is resolved.
		ArmyAction.FailureFlags.Clear();
		if (pointOfInterest == null)
		{
			return;
		}
		OrderBribeVillage orderBribeVillage = new OrderBribeVillage(army.Empire.Index, army.GUID, pointOfInterest.WorldPosition, this.Name);
		// The order is identified by this action's name and carries its action point cost.
		orderBribeVillage.NumberOfActionPointsToSpend = this.GetCostInActionPoints();
		Cyrotor.Diagnostics.Assert(playerController != null);
		playerController.PostOrder(orderBribeVillage, out ticket, ticketRaisedEventHandler);
		IAudioEventService service = Cyrotor.Unity.Framework.Services.GetService<IAudioEventService>();
		service.Play2DEvent("Gui/Interface/InGame/Parley");
	}

	public void FillTargets(Army army, List<IGameEntity> gameEntities, ref List<StaticString> failureFlags)
	{
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		if (gameService == null)
		{
			return;
		}
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Cyrotor.Diagnostics.Assert(worldPositionningService != null);
		base.ListNearbyPointsOfInterestOfType(army, "Village");
		bool shouldDisplayAction = false;
		// Entities are added when bribable or merely worth showing, so targets that cannot be
		// bribed still appear for selection with their failure flags filled.
		for (int i = 0; i < this.PointsOfInterest.Count; i++)
		{
			PointOfInterest target = this.PointsOfInterest[i];
			bool canBribe = CanBribe(army, this.PointsOfInterest[i], worldPositionningService, ref shouldDisplayAction, failureFlags);
			if (canBribe || shouldDisplayAction)
			{
				gameEntities.Add(target);
			}
		}
	}

	public ConstructionCost[] GetBribeCosts(Army army, Village village)
	{
		if (army == null || village == null)
		{
			return null;
		}
		float bribeCost = village.GetPropertyValue(SimulationProperties.BribeCost);
		float convertedBribeCost = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, "Bribe", bribeCost, army.Empire);
		// For example, a converted cost of 123.7 with a BribeCostReduction of 0.2 gives 123.7 ×
		// 0.8 = 98.96, which is floored to 98.
		convertedBribeCost *= 1f - army.GetPropertyValue("BribeCostReduction");
		convertedBribeCost = Mathf.Floor(convertedBribeCost);
		return new ConstructionCost[]
		{
			new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, convertedBribeCost, true, false)
		};
	}

	public override StaticString MouseCursorKey()
	{
		return ActionMouseCursorKey;
	}
	
	public override bool MayExecuteSomewhereLater(Army army)
	{
		DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
		bool canBribe = agency != null && agency.CanBribe();
		return base.MayExecuteSomewhereLater(army) && canBribe;
	}

	public override string FormatDescription(string description)
	{
		// The localized text is used as a format string with the last recorded cost as {0};
		// without a recorded cost it is returned unformatted.
		description = AgeLocalizer.Instance.LocalizeString(description);
		if (!string.IsNullOrEmpty(this.lastBribeCostDescription))
		{
			description = string.Format(description, this.lastBribeCostDescription);
		}
		return description;
	}
	
	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}

		// Completing TechnologyDefinitionMapActionParley counts as relevant for the army's own
		// empire. It is checked before the bribe ability, so it applies even while bribing is not
		// yet possible.
		EventTechnologyEnded eventTechnologyEnded = gameEvent as EventTechnologyEnded;
		if (eventTechnologyEnded != null && eventTechnologyEnded.Empire == army.Empire)
		{
			TechnologyDefinition technologyDefinition = eventTechnologyEnded.ConstructibleElement as TechnologyDefinition;
			if (technologyDefinition.Name == "TechnologyDefinitionMapActionParley")
			{
				return true;
			}
		}

		DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
		if (!agency.CanBribe())
		{
			return false;
		}

		return base.IsConcernedByEvent(gameEvent, army);
	}

	public override bool IsConcernedByResource(Army army, StaticString resourcePropertyName)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		DepartmentOfScience agency = army.Empire.GetAgency<DepartmentOfScience>();
		if (!agency.CanBribe())
		{
			return false;
		}
		// Only bank account changes matter here, matching the bribe cost being charged in empire
		// money.
		return resourcePropertyName == SimulationProperties.BankAccount;
	}
	
	/// <summary>
	/// Resolves a point to its village only when the point has an improvement and lies in a region
	/// with a minor empire; otherwise it returns false without touching shouldDisplayAction or the
	/// flags.
	/// </summary>
	private bool CanBribe(Army army, PointOfInterest target, IWorldPositionningService worldPositionningService, ref bool shouldDisplayAction, List<StaticString> failureFlags = null)
	{
		if (target.PointOfInterestImprovement != null)
		{
			Region region = worldPositionningService.GetRegion(target.WorldPosition);
			if (region != null && region.MinorEmpire != null)
			{
				BarbarianCouncil agency = region.MinorEmpire.GetAgency<BarbarianCouncil>();
				Village village = agency.GetVillageAt(target.WorldPosition);
				return CanBribe(army, village, ref shouldDisplayAction, failureFlags);
			}
		}
		return false;
	}

	private bool CanBribe(Army army, Village village, ref bool shouldDisplayAction, List<StaticString> failureFlags)
	{
		if (village != null)
		{
			shouldDisplayAction = true;
			// Checks run in the order pacified, converted, locked, then cost, and only the first
			// failure is flagged.
			if (village.HasBeenPacified)
			{
				failureFlags.Add(ArmyAction_BaseVillage.NoCanDoWhileVillageIsPacified);
				return false;
			}
			if (village.HasBeenConverted)
			{
				failureFlags.Add(ArmyAction_BaseVillage.NoCanDoWhileVillageIsConverted);
				return false;
			}
			if (village.PointOfInterest.Interaction.IsLocked(army.Empire.Index, this.Name))
			{
				// The lock flag is added only once, even when several villages are locked.
				if (!failureFlags.Contains(ArmyAction_Bribe.OneVillageOrManyLocked))
				{
					failureFlags.Add(ArmyAction_Bribe.OneVillageOrManyLocked);
				}
				return false;
			}
			// The cost is formatted before affordability is known, so the description shows the
			// price even when it cannot be paid.
			ConstructionCost[] bribeCosts = this.GetBribeCosts(army, village);
			this.lastBribeCostDescription = GuiFormater.FormatCost(army.Empire, bribeCosts, false, 1, null);
			DepartmentOfTheTreasury agency = army.Empire.GetAgency<DepartmentOfTheTreasury>();
			if (agency.CanAfford(bribeCosts))
			{
				return true;
			}
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction_Bribe.CannotAfford);
			}
		}
		return false;
	}
}
