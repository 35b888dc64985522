/*
 * Names the GuiElement for a battle effect from its update instruction by adding a level suffix.
 */
using Cyrotor;

public class GuiBattleEffect_BattleAction : GuiBattleEffect
{
	public GuiBattleEffect_BattleAction(BattleEffectUpdateInstruction battleEffectInstruction)
	{
		this.BattleEffectInstruction = battleEffectInstruction;
		global::Cyrotor.Diagnostics.Assert(this.BattleEffectInstruction != null);
	}

	public BattleEffectUpdateInstruction BattleEffectInstruction { get; private set; }

	protected override void GenerateGuiElement()
	{
		// The suffix is the ability level plus one, or 1 for levels of zero or below: level 0
		// gives 1, level 2 gives 3.
		int levelSuffix = 1;
		if (this.BattleEffectInstruction.UnitAbilityLevel > 0)
		{
			levelSuffix = this.BattleEffectInstruction.UnitAbilityLevel + 1;
		}
		base.GenerateGuiElement(this.BattleEffectInstruction.BattleEffectName + levelSuffix);
	}
}
