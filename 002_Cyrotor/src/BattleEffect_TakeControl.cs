/// <summary>
/// Permanent, non-cancelable, non-cumulable override effect that first applies the inherited
/// targeting-weight changes, refreshes the target unit, then asks the simulation to move it to the
/// initiator's side; when the switch happens, the unit's targeting intention is cleared.
/// </summary>
public class BattleEffect_TakeControl : BattleEffect_UnitBehavior
{
	public BattleEffect_TakeControl()
	{
		base.ApplicationMethod = BattleEffect.BattleEffectApplicationMethod.Override;
		this.CanBeCanceled = false;
		this.IsPermanentEffect = true;
		this.IsCumulable = false;
		this.Duration = 1;
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
	{
		// Unlike the base effect, a null context returns silently instead of throwing.
		if (battleEffectContext == null)
		{
			return;
		}
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		base.ApplyEffect(battleEffectContext, instructionContainer);
		battleEffectContext.Target.Unit.Refresh(false);
		bool hasSwitchedSides = battleEffectContext.Simulation.SwitchSides(battleEffectContext.Target.Unit, battleEffectContext.Initiator, instructionContainer.ReportInstructions);
		if (hasSwitchedSides)
		{
			battleEffectContext.Target.Unit.Contender.SetTargetingIntentionForUnit(battleEffectContext.Target.Unit.UnitGUID, null);
		}
	}
}
