using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ArmyAction_Siege : ArmyAction, IArmyActionWithToggle
{
	public static readonly StaticString SiegeCannotStart = "ArmyActionSiegeCannotStart";

	public static readonly StaticString InvalidDiplomaticAbilities = "ArmyActionSiegeInvalidDiplomaticAbilities";

	public static readonly StaticString CanNeverDeclareWar = "ArmyActionSiegeCanNeverDeclareWar";

	public bool IsToggled(Army army)
	{
		if (army == null)
		{
			return false;
		}
		Region region = GetRegion(army);
		return IsActive(army, region);
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsPillaging)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Unlike the other checks, this adds its flag only if it is not already listed, so
		// repeated calls do not stack duplicates.
		if (army.IsDismantlingDevice)
		{
			if (!failureFlags.Contains(ArmyAction.NoCanDoWhileDismantlingDevice))
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileDismantlingDevice);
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
		DepartmentOfDefense agency;
		// The first District in the parameters is the target. With parameters but no foreign
		// district, the result is always NoCanDoWhileHidden.
		if (parameters != null && parameters.Length > 0)
		{
			District district = null;
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is District)
				{
					district = (parameters[i] as District);
					break;
				}
			}
			if (district != null && district.Empire != army.Empire)
			{
				if (army.IsInEncounter)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
					return false;
				}
				// A siege held by another empire blocks this one, and no failure flag is added for
				// it.
				if (district.City.BesiegingEmpire != null && district.City.BesiegingEmpire != army.Empire)
				{
					return false;
				}
				if (district.City.Empire == army.Empire)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
					return false;
				}
				// When this empire already besieges the city, the command lifts the siege, so
				// CanBesiegeCity is not consulted.
				if (!IsActive(army, district.City.Region))
				{
					agency = army.Empire.GetAgency<DepartmentOfDefense>();
					if (agency != null)
					{
						if (!agency.CanBesiegeCity(army, district.City, ignoreInfluenceCost: false, deferredTest: true))
						{
							failureFlags.Add(SiegeCannotStart);
							return false;
						}
						return true;
					}
					failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
					return false;
				}
				return true;
			}
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		Region region = GetRegion(army);
		if (region.City == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (region.City.Empire == army.Empire)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (region.City.BesiegingEmpire != null && region.City.BesiegingEmpire != army.Empire)
		{
			return false;
		}
		// Without a district parameter, the army must stand on one of the city's district tiles.
		if (!region.City.Districts.Any((District match) => match.WorldPosition == army.WorldPosition))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Same rule as the district branch: lifting an active siege needs no besiege or diplomacy
		// check.
		if (!IsActive(army, region))
		{
			DepartmentOfDefense agency2 = army.Empire.GetAgency<DepartmentOfDefense>();
			if (agency2 != null)
			{
				if (agency2.CanBesiegeCity(army, region.City, ignoreInfluenceCost: false, deferredTest: true))
				{
					DepartmentOfForeignAffairs agency3 = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
					Cyrotor.Diagnostics.Assert(agency3 != null);
					// Privateers skip the attack check. Otherwise the siege is refused here only
					// when the empire can never declare war; when war is merely not declared yet,
					// this returns true and Execute opens the war declaration panel.
					bool flag = agency3.CanAttack(region.City) || army.IsPrivateers;
					if (!flag && DepartmentOfTheInterior.CanNeverDeclareWar(army.Empire))
					{
						failureFlags.Add(CanNeverDeclareWar);
						return false;
					}
					return true;
				}
				failureFlags.Add(SiegeCannotStart);
				return false;
			}
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null)
		{
			return;
		}
		City city = null;
		if (parameters != null && parameters.Length > 0)
		{
			District district = null;
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] is District)
				{
					district = (parameters[i] as District);
					break;
				}
			}
			// With parameters but no foreign district, city stays null and nothing is posted.
			if (district != null && district.Empire != army.Empire)
			{
				city = district.City;
			}
		}
		else
		{
			Region region = GetRegion(army);
			city = region.City;
		}
		if (city != null)
		{
			// The order carries the opposite of the current state: it starts a siege that is not
			// running and lifts one that is.
			bool flag = IsActive(army, city.Region);
			DepartmentOfForeignAffairs agency = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
			if (agency.CanBesiegeCity(city) || army.IsPrivateers)
			{
				OrderToggleSiege order = new OrderToggleSiege(army.Empire.Index, city.GUID, army.GUID, !flag);
				playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
			}
			else
			{
				IGuiService service = Services.GetService<IGuiService>();
				service.GetGuiPanel<WarDeclarationModalPanel>().Show(city.Empire, "ToggleSiege");
			}
		}
	}

	/// <summary>
	/// Only empires with this trait react to these events: their own relation changes, signed
	/// contracts they are part of, and city swaps.
	/// </summary>
	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}
		if (!army.Empire.SimulationObject.Tags.Contains("FactionTraitAffinityStrategic"))
		{
			return false;
		}
		EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = gameEvent as EventDiplomaticRelationStateChange;
		if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.Empire.Index == army.Empire.Index && eventDiplomaticRelationStateChange.DiplomaticRelationStateName != DiplomaticRelationState.Names.Unknown)
		{
			return true;
		}
		EventDiplomaticContractStateChange eventDiplomaticContractStateChange = gameEvent as EventDiplomaticContractStateChange;
		if (eventDiplomaticContractStateChange != null && eventDiplomaticContractStateChange.DiplomaticContract != null && (eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichProposes.Index == army.Empire.Index || eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichReceives.Index == army.Empire.Index) && eventDiplomaticContractStateChange.DiplomaticContract.State == DiplomaticContractState.Signed)
		{
			return true;
		}
		EventSwapCity eventSwapCity = gameEvent as EventSwapCity;
		if (eventSwapCity != null && eventSwapCity.Empire == army.Empire)
		{
			return true;
		}
		return base.IsConcernedByEvent(gameEvent, army);
	}

	private Region GetRegion(Army army)
	{
		IGameService service = Services.GetService<IGameService>();
		IWorldPositionningService service2 = service.Game.Services.GetService<IWorldPositionningService>();
		return service2.GetRegion(army.WorldPosition);
	}

	/// <summary>
	/// Active means this army's empire is besieging the region's city, whichever of its armies
	/// started it.
	/// </summary>
	private bool IsActive(Army army, Region region)
	{
		return region.City != null && region.City.BesiegingEmpire == army.Empire;
	}
}
[ArmyActionWorldCursor(typeof(ArmyActionTeleportInRangeWorldCursor))]
public class ArmyAction_TeleportInRange : ArmyActionWithCooldown, IArmyActionWithMovementEffect
{
	public static readonly StaticString NotEnoughRange = "ArmyActionNotEnoughRange";

	[XmlElement]
	public bool ZeroMovement { get; set; }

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
		IGameService service = Services.GetService<IGameService>();
		if (service == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		Game game = service.Game as Game;
		if (game == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		if (army.Empire == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		float teleportationRange = GetTeleportationRange(army);
		if (teleportationRange < 1f)
		{
			failureFlags.Add(NotEnoughRange);
			return false;
		}
		// CanExecute is asked with no parameters; the target tile is picked later with the world
		// cursor and checked again in Execute.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!CheckCooldownPrerequisites(army))
		{
			failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		if (!CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fetches the game services and the army's pathfinding context, then runs the full target
	/// check.
	/// </summary>
	public bool CanTeleportTo(Army army, WorldPosition worldPosition)
	{
		if (army == null)
		{
			return false;
		}
		IGameService service = Services.GetService<IGameService>();
		if (service != null && service.Game != null)
		{
			IPathfindingService service2 = service.Game.Services.GetService<IPathfindingService>();
			IVisibilityService service3 = service.Game.Services.GetService<IVisibilityService>();
			IWorldPositionningService service4 = service.Game.Services.GetService<IWorldPositionningService>();
			PathfindingContext pathfindingContext = army.GenerateContext();
			return CanTeleportTo(army, worldPosition, service2, pathfindingContext, service3, service4);
		}
		return false;
	}

	public bool CanTeleportTo(Army army, WorldPosition worldPosition, IPathfindingService pathfindingService, PathfindingContext pathfindingContext, IVisibilityService visibilityService, IWorldPositionningService worldPositionningService)
	{
		if (army == null)
		{
			return false;
		}
		if (army.IsLocked || army.IsInEncounter || !army.IsAbleToMove)
		{
			return false;
		}
		if (!worldPosition.IsValid)
		{
			return false;
		}
		bool flag = false;
		// A missing visibility service rejects every target. Missing positioning or pathfinding
		// services only skip their own checks.
		if (visibilityService != null)
		{
			flag = visibilityService.IsWorldPositionVisibleFor(worldPosition, army.Empire);
		}
		if (!flag)
		{
			return false;
		}
		if (worldPositionningService != null)
		{
			int distance = worldPositionningService.GetDistance(worldPosition, army.WorldPosition);
			// The army's own tile and adjacent tiles are never teleport targets.
			if (distance <= 1)
			{
				return false;
			}
			float teleportationRange = GetTeleportationRange(army);
			// Fractional range rounds down. A range of 4.7 allows distances 2 to 4.
			if (distance > (int)Math.Floor(teleportationRange))
			{
				return false;
			}
		}
		if (pathfindingContext != null)
		{
			bool flag2 = DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(worldPosition, pathfindingContext.MovementCapacities);
			if (!flag2)
			{
				return false;
			}
			if (pathfindingService != null)
			{
				bool flag3 = pathfindingService.IsTilePassable(worldPosition, army);
				if (!flag3)
				{
					return false;
				}
				bool flag4 = pathfindingService.IsTileStopable(worldPosition, army);
				if (!flag4)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		// The target is chosen after CanExecute passed, so it is validated again here before the
		// order is sent.
		if (parameters.Length <= 0 || !(parameters[0] is WorldPosition))
		{
			return;
		}
		WorldPosition worldPosition = (WorldPosition)parameters[0];
		if (CanTeleportTo(army, worldPosition))
		{
			OrderTeleportArmy orderTeleportArmy = new OrderTeleportArmy(army.Empire.Index, army.GUID, worldPosition);
			orderTeleportArmy.ArmyActionName = Name;
			// The order carries the action point cost and cooldown so both are applied with the
			// teleport.
			orderTeleportArmy.NumberOfActionPointsToSpend = GetCostInActionPoints();
			orderTeleportArmy.ArmyActionCooldownDuration = ComputeCooldownDuration(army);
			Cyrotor.Diagnostics.Assert(playerController != null);
			playerController.PostOrder(orderTeleportArmy, out ticket, ticketRaisedEventHandler);
		}
	}

	/// <summary>
	/// The range is capped at 66. An army-level property takes precedence. Otherwise each unit must
	/// have the property, and the smallest value wins. Units 5 and 8 give 5; an army value of 100
	/// gives 66. Any unit without it gives -1, which fails the range-below-1 check in CanExecute.
	/// </summary>
	public float GetTeleportationRange(Army army)
	{
		float num = 66f;
		SimulationProperty property = army.SimulationObject.GetProperty(SimulationProperties.TeleportationRange);
		if (property == null)
		{
			foreach (Unit unit in army.Units)
			{
				property = unit.SimulationObject.GetProperty(SimulationProperties.TeleportationRange);
				if (property == null)
				{
					return -1f;
				}
				num = Math.Min(num, property.Value);
			}
			return num;
		}
		num = Math.Min(num, property.Value);
		return num;
	}
}
[ArmyActionTerraformWorldPlacementCursor]
public class ArmyAction_Terraform : ArmyAction
{
	public static readonly StaticString NoCanDoWhileMinorUnitsOnly = "TerraformArmyActionNeedsMajorUnits";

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
		// Placement targets come from the world cursor, so parameters must be empty here.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// ArmyCanTerraform adds its own failure flag, so none is added here.
		if (!ArmyCanTerraform(army, failureFlags))
		{
			return false;
		}
		if (!CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		if (!CheckResourcesPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughResources);
			return false;
		}
		return true;
	}

	public StaticString GetTerraformDeviceDefinitionName()
	{
		IDatabase<TerraformDeviceDefinition> database = Databases.GetDatabase<TerraformDeviceDefinition>(false);
		Cyrotor.Diagnostics.Assert(database != null);
		TerraformDeviceDefinition[] values = database.GetValues();
		// When the database holds no definitions, this returns StaticString.Empty.
		if (values.Length > 0)
		{
			return values[0].Name;
		}
		return StaticString.Empty;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		OrderBuyoutAndPlaceTerraformationDevice order = new OrderBuyoutAndPlaceTerraformationDevice(army.Empire.Index, army.GUID, Name, "TerraformDevice1");
		Cyrotor.Diagnostics.Assert(playerController != null);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	/// <summary>
	/// With no list given, the check runs without recording any reason.
	/// </summary>
	private bool ArmyCanTerraform(Army army, List<StaticString> failureFlags = null)
	{
		if (army.Empire == null || army.Empire.Faction == null)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
			return false;
		}
		// Only empires carrying this faction trait tag may terraform.
		bool flag = army.Empire.SimulationObject.Tags.Contains("FactionTraitFlames1");
		if (!flag)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			}
			return false;
		}
		if (army.IsInEncounter)
		{
			if (failureFlags != null)
			{
				failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			}
			return false;
		}
		return true;
	}
}
