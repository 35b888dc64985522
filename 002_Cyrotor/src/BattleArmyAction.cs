/*
 * Bundles a named army action, the battle actions it runs and its target position, and turns them
 * into a contender action instruction carrying the contender, action ID and reference unit;
 * subclasses override BuildContenderActionInstruction to emit a more specific instruction.
 */
using Cyrotor;
using System.Collections.Generic;

public class BattleArmyAction
{
	public BattleArmyAction(StaticString actionName, List<BattleAction> battleActions, WorldPosition targetPosition)
	{
		this.BattleActions = battleActions;
		this.TargetPosition = targetPosition;
		this.ActionName = actionName;
	}

	/// <summary>
	/// Wraps the single action in a new one-element list.
	/// </summary>
	public BattleArmyAction(StaticString actionName, BattleAction battleAction, WorldPosition targetPosition)
	{
		this.BattleActions = new List<BattleAction>();
		this.BattleActions.Add(battleAction);
		this.TargetPosition = targetPosition;
		this.ActionName = actionName;
	}

	public StaticString ActionName { get; private set; }

	public List<BattleAction> BattleActions { get; private set; }

	public WorldPosition TargetPosition { get; private set; }

	public virtual ContenderActionInstruction BuildContenderActionInstruction(GameEntityGUID contenderGUID, int actionID, GameEntityGUID referenceUnitGUID)
	{
		ContenderActionInstruction result = new ContenderActionInstruction(contenderGUID, this.ActionName, actionID, referenceUnitGUID, this.TargetPosition);
		return result;
	}
}
