using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The steps the navy behaviours build their trees from: the fleet's main target (the target of
/// its task), the opportunities it takes on the way (weaker hostile armies within a turn's move),
/// roaming and exploring, safe positions, ruins to search, splitting mixed armies and handing ships
/// over to the fleet it reinforces. Steps that keep what they chose on the army (opportunities,
/// safe position, ruin) work on a NavyArmy and fail on other navy armies.
/// </summary>
public abstract class NavyBehavior : BaseNavyBehavior
{
	/// <summary>
	/// The army action a fleet searches a ruin at sea with.
	/// </summary>
	public static readonly StaticString SearchRuinActionName = new StaticString("FleetActionDive");

	/// <summary>
	/// The point of interest type of the ruins at sea.
	/// </summary>
	public static readonly StaticString NavalRuinType = new StaticString("NavalQuestLocation");

	protected IVisibilityService visibilityService;

	protected IGameEntityRepositoryService gameEntityRepositoryService;

	public override void Initialize()
	{
		base.Initialize();
		if (this.gameService != null && this.gameService.Game != null)
		{
			this.visibilityService = this.gameService.Game.Services.GetService<IVisibilityService>();
			this.gameEntityRepositoryService = this.gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		}
	}

	#region Conditions

	/// <summary>
	/// The army has a secondary target (an opportunity it chose) that is still worth attacking;
	/// one that is not is dropped.
	/// </summary>
	public bool HasSecondaryTarget(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.SecondaryTarget == null)
		{
			return false;
		}
		if (!this.IsValidOpportunity(navyArmy, navyArmy.SecondaryTarget))
		{
			navyArmy.SecondaryTarget = null;
			navyArmy.PathToSecondaryTarget = null;
			return false;
		}
		return true;
	}

	/// <summary>
	/// The roaming position is set and not reached yet.
	/// </summary>
	public bool HasValidRoamingPosition(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null || !army.RoamingNextPosition.IsValid)
		{
			return false;
		}
		return this.worldPositionService.GetDistance(army.Garrison.WorldPosition, army.RoamingNextPosition) > 0;
	}

	/// <summary>
	/// The main target of the army's task stands next to it (the task's target is taken as main
	/// target first).
	/// </summary>
	public bool IsCloseEnoughToAttackMain(BaseNavyArmy army)
	{
		return this.HasMainTarget(army) && base.IsCloseEnoughToAttackMain(army);
	}

	/// <summary>
	/// The main target is a city that a fleet of the army's empire already bombards.
	/// </summary>
	public bool IsMainTargetUnderBombardment(BaseNavyArmy army)
	{
		if (!this.HasMainTarget(army))
		{
			return false;
		}
		City city = army.MainAttackableTarget as City;
		if (city == null || city.BesiegingSeafaringArmies == null)
		{
			return false;
		}
		return city.BesiegingSeafaringArmies.Exists((Army match) => match.Empire == army.Garrison.Empire);
	}

	/// <summary>
	/// The army has action points left (it may attack).
	/// </summary>
	public bool HasEnoughActionPoint(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return false;
		}
		float maximum = army.Garrison.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
		float spent = army.Garrison.GetPropertyValue(SimulationProperties.ActionPointsSpent);
		return maximum > spent;
	}

	/// <summary>
	/// The army can stand next to its main target before its move this turn ends: its path to the
	/// target has no turn end before the tile next to the target.
	/// </summary>
	public bool CanReachTargetThisTurn(BaseNavyArmy army)
	{
		if (!this.HasMainTarget(army) || this.ComputePathToMain(army) != BehaviorNodeReturnCode.Success)
		{
			return false;
		}
		WorldPath path = army.PathToMainTarget;
		if (path.ControlPoints == null || path.ControlPoints.Length == 0)
		{
			return true;
		}
		return path.ControlPoints[0] >= path.Length - 2;
	}

	/// <summary>
	/// The army holds both ships and land units.
	/// </summary>
	public bool IsMixed(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return false;
		}
		return army.Garrison.HasSeafaringUnits() && !army.Garrison.HasOnlySeafaringUnits(false);
	}

	/// <summary>
	/// The main target (the fleet to reinforce) stands next to the army.
	/// </summary>
	public bool IsCloseEnoughToMain(BaseNavyArmy army)
	{
		if (!this.HasMainTarget(army))
		{
			return false;
		}
		return this.worldPositionService.GetDistance(army.Garrison.WorldPosition, army.MainAttackableTarget.WorldPosition) <= 1;
	}

	/// <summary>
	/// The main target may take ships: an army of the same empire, out of any encounter, with free
	/// unit slots.
	/// </summary>
	public bool IsMainTransfer(BaseNavyArmy army)
	{
		if (!this.HasMainTarget(army))
		{
			return false;
		}
		Army target = army.MainAttackableTarget as Army;
		if (target == null || target.Empire != army.Garrison.Empire || target.IsInEncounter)
		{
			return false;
		}
		return target.MaximumUnitSlot > target.CurrentUnitSlot;
	}

	/// <summary>
	/// The army has a safe position to go to, and it is still safe.
	/// </summary>
	public bool HasSafeTarget(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || !navyArmy.SafePosition.IsValid)
		{
			return false;
		}
		if (!this.IsSafePosition(navyArmy, navyArmy.SafePosition))
		{
			navyArmy.SafePosition = WorldPosition.Invalid;
			navyArmy.PathToSafePosition = null;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Where the army stands, no hostile army that can reach it this turn is stronger than it.
	/// </summary>
	public bool IsSafe(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return false;
		}
		return this.IsSafePosition(army, army.Garrison.WorldPosition);
	}

	#endregion

	#region Actions

	/// <summary>
	/// Lists the hostile armies worth attacking within a turn's move of the army (see
	/// IsValidOpportunity); fails when there is none.
	/// </summary>
	public BehaviorNodeReturnCode GatherOpportunities(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.Garrison == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		navyArmy.Opportunities.Clear();
		Game game = this.gameService.Game as Game;
		if (game == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			Empire empire = game.Empires[empireIndex];
			if (empire == null || empire == navyArmy.Garrison.Empire)
			{
				continue;
			}
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense == null)
			{
				continue;
			}
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army candidate = departmentOfDefense.Armies[index];
				if (this.IsValidOpportunity(navyArmy, candidate))
				{
					navyArmy.Opportunities.Add(candidate);
				}
			}
		}
		return (navyArmy.Opportunities.Count > 0) ? BehaviorNodeReturnCode.Success : BehaviorNodeReturnCode.Failure;
	}

	/// <summary>
	/// Takes as secondary target the opportunity with the best ratio of the army's power to its
	/// own, over one plus the distance in turns.
	/// </summary>
	public BehaviorNodeReturnCode SelectBestOpportunity(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.Opportunities.Count == 0)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		float myPower = navyArmy.Garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
		float movement = Math.Max(1f, navyArmy.GetMaximumMovement());
		float bestScore = float.MinValue;
		IGarrisonWithPosition best = null;
		for (int index = 0; index < navyArmy.Opportunities.Count; index++)
		{
			IGarrisonWithPosition candidate = navyArmy.Opportunities[index];
			float power = Math.Max(1f, candidate.GetPropertyValue(SimulationProperties.MilitaryPower));
			float turns = this.worldPositionService.GetDistance(navyArmy.Garrison.WorldPosition, candidate.WorldPosition) / movement;
			float score = myPower / power / (1f + turns);
			if (score > bestScore)
			{
				bestScore = score;
				best = candidate;
			}
		}
		navyArmy.SecondaryTarget = best;
		navyArmy.PathToSecondaryTarget = null;
		return (best != null) ? BehaviorNodeReturnCode.Success : BehaviorNodeReturnCode.Failure;
	}

	/// <summary>
	/// A path to the secondary target; without one the target is dropped.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToSecondary(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.SecondaryTarget == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		navyArmy.PathToSecondaryTarget = this.ComputePathToPosition(navyArmy, navyArmy.SecondaryTarget.WorldPosition, navyArmy.PathToSecondaryTarget);
		if (navyArmy.PathToSecondaryTarget == null)
		{
			navyArmy.SecondaryTarget = null;
			return BehaviorNodeReturnCode.Failure;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// Chooses where to roam: the nearest water tile not explored by the army's empire on the
	/// borders of its commander's region and of the water regions around it; when all are
	/// explored, the border tile of the commander's region farthest from the army.
	/// </summary>
	public BehaviorNodeReturnCode ChooseRoamingPosition(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null || army.Commander == null || army.Commander.RegionData == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		BaseNavyRegionData regionData = army.Commander.RegionData;
		int empireBits = army.Garrison.Empire.Bits;
		WorldPosition armyPosition = army.Garrison.WorldPosition;
		System.Random random = new System.Random((int)(ulong)army.Garrison.GUID + regionData.WaterRegionIndex);
		List<Region> regions = new List<Region>();
		regions.Add(regionData.WaterRegion);
		regions.AddRange(regionData.NeighbouringWaterRegions);
		WorldPosition unexplored = WorldPosition.Invalid;
		int unexploredDistance = int.MaxValue;
		WorldPosition farthest = WorldPosition.Invalid;
		int farthestDistance = 0;
		for (int regionIndex = 0; regionIndex < regions.Count; regionIndex++)
		{
			Region region = regions[regionIndex];
			for (int borderIndex = 0; borderIndex < region.Borders.Length; borderIndex++)
			{
				// Every third to ninth tile of a border is looked at.
				int step = random.Next(3, 10);
				WorldPosition[] positions = region.Borders[borderIndex].WorldPositions;
				for (int index = 0; index < positions.Length; index += step)
				{
					WorldPosition position = positions[index];
					if (!this.worldPositionService.IsWaterTile(position))
					{
						continue;
					}
					int distance = this.worldPositionService.GetDistance(armyPosition, position);
					if (distance > 0 && distance < unexploredDistance && (this.worldPositionService.GetExplorationBits(position) & empireBits) == 0)
					{
						unexploredDistance = distance;
						unexplored = position;
					}
					if (region == regionData.WaterRegion && distance > farthestDistance)
					{
						farthestDistance = distance;
						farthest = position;
					}
				}
			}
		}
		WorldPosition chosen = unexplored.IsValid ? unexplored : farthest;
		if (!chosen.IsValid)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.RoamingNextPosition = chosen;
		army.PathToRoamingPosition = null;
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// A path to the roaming position; without one the position is dropped, so another one is
	/// chosen next time.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToRoaming(BaseNavyArmy army)
	{
		if (!this.HasValidRoamingPosition(army))
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.PathToRoamingPosition = this.ComputePathToPosition(army, army.RoamingNextPosition, army.PathToRoamingPosition);
		if (army.PathToRoamingPosition == null)
		{
			army.RoamingNextPosition = WorldPosition.Invalid;
			return BehaviorNodeReturnCode.Failure;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// Chooses the nearest safe position: next to a fortress of the army's empire in its
	/// commander's region, or the region's centre, when that is water.
	/// </summary>
	public BehaviorNodeReturnCode SelectSafePosition(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.Garrison == null || navyArmy.Commander == null || navyArmy.Commander.RegionData == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		BaseNavyRegionData regionData = navyArmy.Commander.RegionData;
		List<WorldPosition> candidates = new List<WorldPosition>();
		for (int index = 0; index < regionData.RegionFortress.Count; index++)
		{
			Fortress fortress = regionData.RegionFortress[index];
			if (fortress == null || fortress.Occupant != navyArmy.Garrison.Empire)
			{
				continue;
			}
			for (int orientation = 0; orientation < 6; orientation++)
			{
				candidates.Add(this.worldPositionService.GetNeighbourTile(fortress.WorldPosition, (WorldOrientation)orientation, 1));
			}
		}
		candidates.Add(regionData.WaterRegion.Barycenter);
		WorldPosition best = WorldPosition.Invalid;
		int bestDistance = int.MaxValue;
		for (int index = 0; index < candidates.Count; index++)
		{
			WorldPosition candidate = candidates[index];
			if (!candidate.IsValid || !this.worldPositionService.IsWaterTile(candidate))
			{
				continue;
			}
			Army standing = this.worldPositionService.GetArmyAtPosition(candidate);
			if (standing != null && standing.GUID != navyArmy.Garrison.GUID)
			{
				continue;
			}
			int distance = this.worldPositionService.GetDistance(navyArmy.Garrison.WorldPosition, candidate);
			if (distance < bestDistance && this.IsSafePosition(navyArmy, candidate))
			{
				bestDistance = distance;
				best = candidate;
			}
		}
		navyArmy.SafePosition = best;
		navyArmy.PathToSafePosition = null;
		return best.IsValid ? BehaviorNodeReturnCode.Success : BehaviorNodeReturnCode.Failure;
	}

	/// <summary>
	/// A path to the safe position; without one the position is dropped.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToSafe(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || !navyArmy.SafePosition.IsValid)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		navyArmy.PathToSafePosition = this.ComputePathToPosition(navyArmy, navyArmy.SafePosition, navyArmy.PathToSafePosition);
		if (navyArmy.PathToSafePosition == null)
		{
			navyArmy.SafePosition = WorldPosition.Invalid;
			return BehaviorNodeReturnCode.Failure;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// Chooses the nearest ruin at sea not yet searched by the army's empire, within a turn's move,
	/// in the region the army sails in or in its commander's region.
	/// </summary>
	public BehaviorNodeReturnCode SelectRuinToSearch(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.Garrison == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		navyArmy.RuinToSearch = null;
		List<Region> regions = new List<Region>();
		Region current = this.worldPositionService.GetRegion(navyArmy.Garrison.WorldPosition);
		if (current != null)
		{
			regions.Add(current);
		}
		if (navyArmy.Commander != null && navyArmy.Commander.RegionData != null && !regions.Contains(navyArmy.Commander.RegionData.WaterRegion))
		{
			regions.Add(navyArmy.Commander.RegionData.WaterRegion);
		}
		int empireBits = navyArmy.Garrison.Empire.Bits;
		float reach = navyArmy.GetMaximumMovement();
		int bestDistance = int.MaxValue;
		for (int regionIndex = 0; regionIndex < regions.Count; regionIndex++)
		{
			PointOfInterest[] pointOfInterests = regions[regionIndex].PointOfInterests;
			if (pointOfInterests == null)
			{
				continue;
			}
			for (int index = 0; index < pointOfInterests.Length; index++)
			{
				PointOfInterest pointOfInterest = pointOfInterests[index];
				if (pointOfInterest == null || pointOfInterest.Type != NavyBehavior.NavalRuinType || pointOfInterest.Interaction == null || (pointOfInterest.Interaction.Bits & empireBits) != 0)
				{
					continue;
				}
				int distance = this.worldPositionService.GetDistance(navyArmy.Garrison.WorldPosition, pointOfInterest.WorldPosition);
				if (distance <= reach && distance < bestDistance)
				{
					bestDistance = distance;
					navyArmy.RuinToSearch = pointOfInterest;
				}
			}
		}
		return (navyArmy.RuinToSearch != null) ? BehaviorNodeReturnCode.Success : BehaviorNodeReturnCode.Failure;
	}

	#endregion

	#region Orders

	/// <summary>
	/// Attacks the secondary target when it stands next to the army, else goes along the path to
	/// it and attacks on arrival.
	/// </summary>
	public Order MoveSecondary(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.SecondaryTarget == null || !this.HasMovementLeft(navyArmy))
		{
			return null;
		}
		int empireIndex = navyArmy.Garrison.Empire.Index;
		if (this.worldPositionService.GetDistance(navyArmy.Garrison.WorldPosition, navyArmy.SecondaryTarget.WorldPosition) <= 1)
		{
			return new OrderAttack(empireIndex, navyArmy.Garrison.GUID, navyArmy.SecondaryTarget.GUID);
		}
		if (navyArmy.PathToSecondaryTarget == null || !navyArmy.PathToSecondaryTarget.IsValid)
		{
			return null;
		}
		return new OrderGoToAndAttack(empireIndex, navyArmy.Garrison.GUID, navyArmy.SecondaryTarget.GUID, navyArmy.PathToSecondaryTarget);
	}

	public Order MoveToRoaming(BaseNavyArmy army)
	{
		if (!this.HasMovementLeft(army))
		{
			return null;
		}
		return this.FollowPath(army, army.PathToRoamingPosition);
	}

	public Order MoveToSafe(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || !this.HasMovementLeft(navyArmy))
		{
			return null;
		}
		return this.FollowPath(navyArmy, navyArmy.PathToSafePosition);
	}

	/// <summary>
	/// Goes along the path to the main target and attacks it on arrival, in one order.
	/// </summary>
	public Order GotoAndAttackMain(BaseNavyArmy army)
	{
		return this.MoveMain(army);
	}

	/// <summary>
	/// Moves toward the main target: a target of the army's own empire (the fleet it reinforces)
	/// is joined next to it, any other is gone to and attacked.
	/// </summary>
	public Order MoveToMain(BaseNavyArmy army)
	{
		if (!this.HasMainTarget(army) || !this.HasMovementLeft(army))
		{
			return null;
		}
		if (army.MainAttackableTarget.Empire != army.Garrison.Empire)
		{
			return this.MoveMain(army);
		}
		WorldPath path = army.PathToMainTarget;
		if (path == null || path.Length < 3)
		{
			return null;
		}
		return new OrderGoTo(army.Garrison.Empire.Index, army.Garrison.GUID, path.WorldPositions[path.Length - 2]);
	}

	/// <summary>
	/// Puts the land units of a mixed army in a new army, on the first free tile next to it.
	/// </summary>
	public Order CreateArmyFromMixedArmy(BaseNavyArmy army)
	{
		if (!this.IsMixed(army))
		{
			return null;
		}
		List<GameEntityGUID> landUnits = new List<GameEntityGUID>();
		for (int index = 0; index < army.Garrison.StandardUnits.Count; index++)
		{
			Unit unit = army.Garrison.StandardUnits[index];
			if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit))
			{
				landUnits.Add(unit.GUID);
			}
		}
		if (landUnits.Count == 0)
		{
			return null;
		}
		WorldPosition position = WorldPosition.Invalid;
		for (int orientation = 0; orientation < 6 && !position.IsValid; orientation++)
		{
			WorldPosition neighbour = this.worldPositionService.GetNeighbourTile(army.Garrison.WorldPosition, (WorldOrientation)orientation, 1);
			if (neighbour.IsValid && this.worldPositionService.GetArmyAtPosition(neighbour) == null)
			{
				position = neighbour;
			}
		}
		if (!position.IsValid)
		{
			return null;
		}
		return new OrderTransferGarrisonToNewArmy(army.Garrison.Empire.Index, army.Garrison.GUID, landUnits.ToArray(), position, StaticString.Empty, false);
	}

	/// <summary>
	/// Hands the army's units over to the main target, as many as it has free slots.
	/// </summary>
	public Order TransferShips(BaseNavyArmy army)
	{
		if (!this.IsMainTransfer(army))
		{
			return null;
		}
		int freeSlots = army.MainAttackableTarget.MaximumUnitSlot - army.MainAttackableTarget.CurrentUnitSlot;
		List<GameEntityGUID> units = new List<GameEntityGUID>();
		for (int index = 0; index < army.Garrison.StandardUnits.Count && units.Count < freeSlots; index++)
		{
			units.Add(army.Garrison.StandardUnits[index].GUID);
		}
		if (units.Count == 0)
		{
			return null;
		}
		return new OrderTransferUnits(army.Garrison.Empire.Index, army.Garrison.GUID, army.MainAttackableTarget.GUID, units.ToArray(), false);
	}

	/// <summary>
	/// Searches the chosen ruin: goes to it and dives there.
	/// </summary>
	public Order SearchRuin(BaseNavyArmy army)
	{
		NavyArmy navyArmy = army as NavyArmy;
		if (navyArmy == null || navyArmy.RuinToSearch == null || !this.HasMovementLeft(navyArmy))
		{
			return null;
		}
		return new OrderGoToAndExecute(navyArmy.Garrison.Empire.Index, navyArmy.Garrison.GUID, NavyBehavior.SearchRuinActionName, navyArmy.RuinToSearch.WorldPosition, navyArmy.RuinToSearch.GUID);
	}

	#endregion

	#region Sub-trees

	/// <summary>
	/// With movement left, searches an unsearched ruin within a turn's move.
	/// </summary>
	protected BehaviorNode<BaseNavyArmy> SearchRuinSequence()
	{
		return new Sequence<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
		{
			new Condition<BaseNavyArmy>(this.HasMovementLeft),
			new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.SelectRuinToSearch),
			new OrderAction<BaseNavyArmy>(this.SearchRuin)
		});
	}

	/// <summary>
	/// With movement left and a main target, attacks an opportunity on the way (the one the army
	/// has, or the best one around) or else moves toward the main target.
	/// </summary>
	protected BehaviorNode<BaseNavyArmy> MoveMainWithOpportunity()
	{
		Selector<BaseNavyArmy> secondaryTargetSelector = new Selector<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
		{
			new Condition<BaseNavyArmy>(this.HasSecondaryTarget),
			new Sequence<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
			{
				new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.GatherOpportunities),
				new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.SelectBestOpportunity)
			})
		});
		Sequence<BaseNavyArmy> opportunitySequence = new Sequence<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
		{
			secondaryTargetSelector,
			new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.ComputePathToSecondary),
			new OrderAction<BaseNavyArmy>(this.MoveSecondary)
		});
		Sequence<BaseNavyArmy> moveToMainSequence = new Sequence<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
		{
			new Cyrotor.Unity.AI.SimpleBehaviorTree.Action<BaseNavyArmy>(this.ComputePathToMain),
			new OrderAction<BaseNavyArmy>(this.MoveToMain)
		});
		return new Sequence<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
		{
			new Condition<BaseNavyArmy>(this.HasMovementLeft),
			new Condition<BaseNavyArmy>(this.HasMainTarget),
			new Selector<BaseNavyArmy>(new BehaviorNode<BaseNavyArmy>[]
			{
				opportunitySequence,
				moveToMainSequence
			})
		});
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Takes the target of the army's task (found in the game's entities) as its main target, when
	/// it is not the army itself; true when the army has a main target.
	/// </summary>
	public bool HasMainTarget(BaseNavyArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return false;
		}
		ArmyTask task = army.CurrentMainTask;
		if (task != null && task.TargetGuid.IsValid && task.TargetGuid != army.Garrison.GUID && (army.MainAttackableTarget == null || army.MainAttackableTarget.GUID != task.TargetGuid))
		{
			IGarrisonWithPosition target = null;
			if (this.gameEntityRepositoryService != null)
			{
				this.gameEntityRepositoryService.TryGetValue<IGarrisonWithPosition>(task.TargetGuid, out target);
			}
			army.MainAttackableTarget = target;
			army.PathToMainTarget = null;
		}
		if (army.MainAttackableTarget != null && army.MainAttackableTarget.UnitsCount == 0 && !(army.MainAttackableTarget is City) && !(army.MainAttackableTarget is Fortress))
		{
			army.MainAttackableTarget = null;
			army.PathToMainTarget = null;
		}
		return army.MainAttackableTarget != null;
	}

	/// <summary>
	/// An opportunity is a hostile army with units, at sea, seen by the army's empire, within a
	/// turn's move of the army and weaker than it.
	/// </summary>
	protected bool IsValidOpportunity(BaseNavyArmy army, IGarrisonWithPosition target)
	{
		if (target == null || target.Empire == null || target.UnitsCount == 0 || target.Empire == army.Garrison.Empire || target.IsInEncounter)
		{
			return false;
		}
		if (!this.worldPositionService.IsWaterTile(target.WorldPosition))
		{
			return false;
		}
		int distance = this.worldPositionService.GetDistance(army.Garrison.WorldPosition, target.WorldPosition);
		if (distance > army.GetMaximumMovement())
		{
			return false;
		}
		if (!this.IsHostile(army, target) || !this.IsSeen(army, target))
		{
			return false;
		}
		return target.GetPropertyValue(SimulationProperties.MilitaryPower) < army.Garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
	}

	/// <summary>
	/// The army's empire may attack the target (an empire without foreign affairs, as the
	/// raiders, may attack anyone).
	/// </summary>
	protected bool IsHostile(BaseNavyArmy army, IGarrisonWithPosition target)
	{
		global::Empire empire = army.Garrison.Empire;
		DepartmentOfForeignAffairs departmentOfForeignAffairs = (empire != null) ? empire.GetAgency<DepartmentOfForeignAffairs>() : null;
		if (departmentOfForeignAffairs == null)
		{
			return true;
		}
		return departmentOfForeignAffairs.CanAttack(target);
	}

	/// <summary>
	/// The target's tile is seen by the army's empire, and detected when the target is
	/// camouflaged.
	/// </summary>
	protected bool IsSeen(BaseNavyArmy army, IGarrisonWithPosition target)
	{
		if (this.visibilityService == null)
		{
			return true;
		}
		global::Empire empire = army.Garrison.Empire;
		if (!this.visibilityService.IsWorldPositionVisibleFor(target.WorldPosition, empire))
		{
			return false;
		}
		Army targetArmy = target as Army;
		return targetArmy == null || !targetArmy.IsCamouflaged || this.visibilityService.IsWorldPositionDetectedFor(target.WorldPosition, empire);
	}

	/// <summary>
	/// No hostile army that can reach the position this turn is stronger than the army.
	/// </summary>
	protected bool IsSafePosition(BaseNavyArmy army, WorldPosition position)
	{
		Game game = this.gameService.Game as Game;
		if (game == null)
		{
			return true;
		}
		float myPower = army.Garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			Empire empire = game.Empires[empireIndex];
			if (empire == null || empire == army.Garrison.Empire)
			{
				continue;
			}
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense == null)
			{
				continue;
			}
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army enemy = departmentOfDefense.Armies[index];
				if (enemy.UnitsCount == 0 || enemy.GetPropertyValue(SimulationProperties.MilitaryPower) <= myPower)
				{
					continue;
				}
				float reach = enemy.GetPropertyValue(SimulationProperties.MaximumMovement);
				if (this.worldPositionService.GetDistance(enemy.WorldPosition, position) <= reach + 1f && this.IsHostile(army, enemy))
				{
					return false;
				}
			}
		}
		return true;
	}

	#endregion
}
