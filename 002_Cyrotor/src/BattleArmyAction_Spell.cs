/*
 * Army action that also carries a spell name; it reuses the base constructors and builds a spell
 * instruction that puts the spell name ahead of the action name.
 */
using Cyrotor;
using System.Collections.Generic;

public class BattleArmyAction_Spell : BattleArmyAction
{
	public BattleArmyAction_Spell(StaticString spellName, StaticString actionName, List<BattleAction> battleActions, WorldPosition targetPosition) : base(actionName, battleActions, targetPosition)
	{
		this.SpellName = spellName;
	}

	public BattleArmyAction_Spell(StaticString spellName, StaticString actionName, BattleAction battleAction, WorldPosition targetPosition) : base(actionName, battleAction, targetPosition)
	{
		this.SpellName = spellName;
	}

	public StaticString SpellName { get; private set; }

	/// <summary>
	/// Callers holding a plain BattleArmyAction reference still get the spell instruction through
	/// this virtual call.
	/// </summary>
	public override ContenderActionInstruction BuildContenderActionInstruction(GameEntityGUID contenderGUID, int actionID, GameEntityGUID referenceUnitGUID)
	{
		ContenderActionInstruction result = new ContenderActionSpellInstruction(contenderGUID, this.SpellName, this.ActionName, actionID, referenceUnitGUID, this.TargetPosition);
		return result;
	}
}
