/*
 * Battle effect that asks the battle simulation to move the target unit to the nearest spot,
 * reporting instructions into the container; targets without a unit are ignored.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class BattleEffect_Teleport : BattleEffect
{
	public BattleEffect_Teleport()
	{
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
	{
		if (battleEffectContext == null)
		{
			// A null context is a caller error and throws.
			throw new ArgumentNullException("battleEffectContext");
		}
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		Diagnostics.Assert(battleEffectContext.Simulation != null);
		battleEffectContext.Simulation.TeleportUnit(battleEffectContext.Target.Unit, BattleEffect_Teleport.TeleportationMode.Nearest, instructionContainer.ReportInstructions);
	}

	public enum TeleportationMode
	{
		Nearest,
		Reinforcement
	}
}
