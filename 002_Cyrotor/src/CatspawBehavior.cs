using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The steps the catspaw behaviours build their trees from: a secondary target (an army hostile to
/// the empire that took the army over, within a turn's move; the target of the task first when it
/// is one), where to wait near the main target, and the moves and attacks that follow.
/// </summary>
public abstract class CatspawBehavior : ArmyBehavior
{
	#region Conditions

	public bool IsCloseEnoughToAttackSecondary(CatspawArmy army)
	{
		if (army == null || army.Garrison == null || army.SecondaryTarget == null)
		{
			return false;
		}
		return this.worldPositionService.GetDistance(army.Garrison.WorldPosition, army.SecondaryTarget.WorldPosition) <= 1;
	}

	/// <summary>
	/// The army has action points left (it may attack).
	/// </summary>
	public bool HasEnoughActionPoint(CatspawArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return false;
		}
		return army.Garrison.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) > army.Garrison.GetPropertyValue(SimulationProperties.ActionPointsSpent);
	}

	/// <summary>
	/// The secondary target is still an army to attack; one that is not is dropped.
	/// </summary>
	public bool IsSecondaryValid(CatspawArmy army)
	{
		if (army == null || army.SecondaryTarget == null)
		{
			return false;
		}
		if (!this.IsValidSecondary(army, army.SecondaryTarget))
		{
			army.SecondaryTarget = null;
			army.PathToSecondaryTarget = null;
			return false;
		}
		return true;
	}

	/// <summary>
	/// The roaming position is set and not reached yet.
	/// </summary>
	public bool IsRoamingValid(CatspawArmy army)
	{
		if (army == null || army.Garrison == null || !army.RoamingNextPosition.IsValid)
		{
			return false;
		}
		return army.Garrison.WorldPosition != army.RoamingNextPosition;
	}

	#endregion

	#region Actions

	/// <summary>
	/// Takes as secondary target the task's target when it is an army to attack, else the nearest
	/// army to attack.
	/// </summary>
	public BehaviorNodeReturnCode ChooseSecondaryAttackableTarget(CatspawArmy army)
	{
		if (army == null || army.Garrison == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.PathToSecondaryTarget = null;
		Army taskTarget = army.MainAttackableTarget as Army;
		if (taskTarget != null && this.IsValidSecondary(army, taskTarget))
		{
			army.SecondaryTarget = taskTarget;
			return BehaviorNodeReturnCode.Success;
		}
		army.SecondaryTarget = null;
		Game game = this.gameService.Game as Game;
		if (game == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		int bestDistance = int.MaxValue;
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			DepartmentOfDefense departmentOfDefense = game.Empires[empireIndex].GetAgency<DepartmentOfDefense>();
			if (departmentOfDefense == null || game.Empires[empireIndex] == army.Garrison.Empire)
			{
				continue;
			}
			for (int index = 0; index < departmentOfDefense.Armies.Count; index++)
			{
				Army candidate = departmentOfDefense.Armies[index];
				int distance = this.worldPositionService.GetDistance(army.Garrison.WorldPosition, candidate.WorldPosition);
				if (distance < bestDistance && this.IsValidSecondary(army, candidate))
				{
					bestDistance = distance;
					army.SecondaryTarget = candidate;
				}
			}
		}
		return (army.SecondaryTarget != null) ? BehaviorNodeReturnCode.Success : BehaviorNodeReturnCode.Failure;
	}

	/// <summary>
	/// Chooses where to wait: two tiles off the main target, on the army's side.
	/// </summary>
	public BehaviorNodeReturnCode ChoosePositionAwayFromMain(CatspawArmy army)
	{
		if (army == null || army.Garrison == null || army.MainAttackableTarget == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		WorldPosition mainPosition = army.MainAttackableTarget.WorldPosition;
		WorldOrientation orientation = this.worldPositionService.GetOrientation(mainPosition, army.Garrison.WorldPosition);
		if (orientation == WorldOrientation.Undefined)
		{
			orientation = WorldOrientation.East;
		}
		WorldPosition position = this.worldPositionService.GetNeighbourTile(mainPosition, orientation, 2);
		if (!position.IsValid)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.RoamingNextPosition = position;
		army.PathToRoamingPosition = null;
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// A path to the secondary target; without one the target is dropped.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToSecondary(CatspawArmy army)
	{
		if (army == null || army.SecondaryTarget == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.PathToSecondaryTarget = this.ComputePathToPosition(army, army.SecondaryTarget.WorldPosition, army.PathToSecondaryTarget);
		if (army.PathToSecondaryTarget == null)
		{
			army.SecondaryTarget = null;
			return BehaviorNodeReturnCode.Failure;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// A path to the roaming position; without one the position is dropped.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToRoaming(CatspawArmy army)
	{
		if (!this.IsRoamingValid(army))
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

	#endregion

	#region Orders

	public Order AttackSecondary(CatspawArmy army)
	{
		if (army == null || army.Garrison == null || army.SecondaryTarget == null)
		{
			return null;
		}
		return new OrderAttack(army.Garrison.Empire.Index, army.Garrison.GUID, army.SecondaryTarget.GUID);
	}

	/// <summary>
	/// Goes along the path to the secondary target and attacks it on arrival.
	/// </summary>
	public Order MoveSecondary(CatspawArmy army)
	{
		if (!this.HasMovementLeft(army) || army.SecondaryTarget == null || army.PathToSecondaryTarget == null || !army.PathToSecondaryTarget.IsValid)
		{
			return null;
		}
		return new OrderGoToAndAttack(army.Garrison.Empire.Index, army.Garrison.GUID, army.SecondaryTarget.GUID, army.PathToSecondaryTarget);
	}

	public Order MoveRoaming(CatspawArmy army)
	{
		if (!this.HasMovementLeft(army))
		{
			return null;
		}
		return this.FollowPath(army, army.PathToRoamingPosition);
	}

	#endregion

	protected abstract BehaviorNode<CatspawArmy> InitializeRoot();

	protected override BehaviorNode<ArmyWithTask> GenerateRoot()
	{
		return new CatspawBehavior.ConverterNode(this.InitializeRoot());
	}

	/// <summary>
	/// An army with units, of another empire than the army's, hostile to it (by the foreign
	/// affairs of the empire that took the army over), out of any encounter and within a turn's
	/// move.
	/// </summary>
	private bool IsValidSecondary(CatspawArmy army, IGarrisonWithPosition target)
	{
		if (target == null || target.Empire == null || target.UnitsCount == 0 || target.Empire == army.Garrison.Empire || target.IsInEncounter)
		{
			return false;
		}
		float reach = army.Garrison.GetPropertyValue(SimulationProperties.MaximumMovement);
		if (this.worldPositionService.GetDistance(army.Garrison.WorldPosition, target.WorldPosition) > reach)
		{
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = army.Garrison.Empire.GetAgency<DepartmentOfForeignAffairs>();
		return departmentOfForeignAffairs == null || departmentOfForeignAffairs.CanAttack(target);
	}

	/// <summary>
	/// Lets a tree built for CatspawArmy run where the army behaviour expects ArmyWithTask.
	/// </summary>
	public class ConverterNode : BehaviorNode<ArmyWithTask>
	{
		private BehaviorNode<CatspawArmy> catspawArmyNode;

		public ConverterNode(BehaviorNode<CatspawArmy> catspawArmyNode)
		{
			this.catspawArmyNode = catspawArmyNode;
		}

		public override BehaviorNodeReturnCode Behave(ArmyWithTask behaviorData)
		{
			return this.catspawArmyNode.Behave(behaviorData as CatspawArmy);
		}

		public override BehaviorNodeDebug DumpDebug()
		{
			return this.catspawArmyNode.DumpDebug();
		}

		public override void Reset()
		{
			this.catspawArmyNode.Reset();
		}
	}
}
