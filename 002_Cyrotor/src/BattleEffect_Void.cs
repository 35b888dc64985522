/// <summary>
/// Effect whose apply changes nothing on the target; it only marks itself cumulable.
/// </summary>
public class BattleEffect_Void : BattleEffect
{
	public BattleEffect_Void()
	{
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionsList)
	{
		this.IsCumulable = true;
	}
}
