/*
 * Asks other fleets to bring units to a target fleet that still has free slots, using the
 * reinforcement behavior. CheckValidity recomputes ReinforcementSlots, and ComputeFitness reads
 * that value, so fitness relies on the latest validity check. Candidate fleets that cannot help
 * score -1; the rest start from a constant and are adjusted by role, size match and distance.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class NavyTask_Reinforcement : NavyTask
{
	/// <summary>
	/// Resolved once in the constructor and used for district, frozen-water and distance lookups.
	/// </summary>
	private IWorldPositionningService worldPositionService;

	public NavyTask_Reinforcement(AILayer_Navy navyLayer, BaseNavyArmy navyArmy)
		: base(navyLayer)
	{
		NavyArmy = navyArmy;
		TargetGuid = navyArmy.Garrison.GUID;
		Behavior = new NavyBehavior_Reinforcement();
		Behavior.Initialize();
		worldPositionService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
	}

	public BaseNavyArmy NavyArmy { get; set; }

	public int ReinforcementSlots { get; set; }

	public override bool CheckValidity()
	{
		if (NavyArmy == null || NavyArmy.Garrison == null)
		{
			return false;
		}
		// Example: MaximumUnitSlot 8 and CurrentUnitSlot 5 give 3 free slots; a full fleet gives 0
		// and the task is dropped.
		ReinforcementSlots = NavyArmy.Garrison.MaximumUnitSlot - NavyArmy.Garrison.CurrentUnitSlot;
		if (ReinforcementSlots <= 0)
		{
			return false;
		}
		// An assigned army with no standard units has nothing to bring.
		if (AssignedArmy != null && AssignedArmy.Garrison.StandardUnits.Count == 0)
		{
			return false;
		}
		District district = worldPositionService.GetDistrict(NavyArmy.Garrison.WorldPosition);
		// A target fleet standing in a non-exploitation district of a besieged city is not
		// reinforced.
		if (district != null && district.Type != DistrictType.Exploitation && district.City.BesiegingEmpire != null)
		{
			return false;
		}
		if (worldPositionService.IsFrozenWaterTile(NavyArmy.Garrison.WorldPosition))
		{
			return false;
		}
		return true;
	}

	public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
	{
		HeuristicValue heuristicValue = new HeuristicValue(0f);
		// The checks run in order and the first match sets -1, marking the candidate as unusable.
		if (navyGarrison.Garrison.GUID == TargetGuid)
		{
			heuristicValue.Value = -1f;
			heuristicValue.Log("Cannot reinforce itself.");
		}
		else if (navyGarrison.Role == BaseNavyArmy.ArmyRole.Land || navyGarrison.Role == BaseNavyArmy.ArmyRole.Convoi)
		{
			heuristicValue.Value = -1f;
			heuristicValue.Log("Role is not valid for the task. Role={0}.", navyGarrison.Role.ToString());
		}
		else if (navyGarrison.Garrison.CurrentUnitSlot == navyGarrison.Garrison.MaximumUnitSlot)
		{
			heuristicValue.Value = -1f;
			heuristicValue.Log("Army is full, cannot be used as reinforcement.");
		}
		else if (navyGarrison.Garrison.StandardUnits.Count == 0)
		{
			heuristicValue.Value = -1f;
			heuristicValue.Log("Army is empty, cannot be used as reinforcement.");
		}
		else if (navyGarrison.Role == BaseNavyArmy.ArmyRole.Fortress)
		{
			heuristicValue.Value = -1f;
			heuristicValue.Log("Fortress should not reinforce other fleet.");
		}
		else
		{
			heuristicValue.Add(0.7f, "constant");
			if (NavyArmy.Role == BaseNavyArmy.ArmyRole.TaskForce)
			{
				heuristicValue.Boost(-0.2f, "avoid filling already useful taskforce first.");
			}
			if (navyGarrison.Role == BaseNavyArmy.ArmyRole.TaskForce)
			{
				heuristicValue.Boost(-0.4f, "constant avoid reinforce while task force.");
				float armySize = navyGarrison.Garrison.CurrentUnitSlot;
				// Example: 3 free slots and a 6-slot candidate give |3-6|/6 = 0.5 subtracted; a
				// 3-slot candidate loses nothing, so the best size match is penalized least.
				float slotGap = Math.Abs(ReinforcementSlots - armySize);
				HeuristicValue sizeRatio = new HeuristicValue(0f);
				sizeRatio.Add(slotGap, "ABS(TaskSlotNeeded - armySize)");
				sizeRatio.Divide(armySize, "Army size");
				heuristicValue.Subtract(sizeRatio, "Size ratio");
			}
			float distance = worldPositionService.GetDistance(navyGarrison.Garrison.WorldPosition, NavyArmy.Garrison.WorldPosition);
			// Distance measured in turns of the candidate's movement, e.g. distance 10 with
			// movement 5 gives 2.
			float distanceRatioFitness = distance / (float)navyGarrison.GetMaximumMovement();
			heuristicValue.Multiply(ComputeDistanceFitness(distanceRatioFitness, navyGarrison.Role), "Distance");
			// Extra boost when the candidate is already targeting this fleet and is at most two
			// movement ranges away.
			if (navyGarrison.MainAttackableTarget != null && navyGarrison.MainAttackableTarget.GUID == TargetGuid && distanceRatioFitness <= 2f)
			{
				heuristicValue.Boost(0.5f, "He is targetting me! and is not far.");
			}
		}
		return new NavyTaskEvaluation
		{
			Fitness = heuristicValue,
			Task = this
		};
	}
}
