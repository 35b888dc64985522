/*
 * Battle effect loaded from XML that adds targeting behavior weights to the target unit when
 * applied and removes them when removed. Each named reference is looked up in the
 * BattleTargetingUnitBehaviorWeight database, and the effect's application method is passed to the
 * unit for both add and remove, so the two stay symmetric. The take-control effect reuses this
 * apply step before switching sides.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;

public class BattleEffect_UnitBehavior : BattleEffect
{
	public BattleEffect_UnitBehavior()
	{
	}

	/// <summary>
	/// One XML element per reference; when the XML has none the array is null, which makes both
	/// apply and remove no-ops.
	/// </summary>
	[XmlElement("BattleTargetingUnitBehaviorWeightReference")]
	public XmlNamedReference[] BattleTargetingUnitBehaviorWeightReferences
	{
		get;
		set;
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		if (this.BattleTargetingUnitBehaviorWeightReferences == null)
		{
			return;
		}
		IDatabase<BattleTargetingUnitBehaviorWeight> database = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>(false);
		Diagnostics.Assert(database != null);
		for (int i = 0; i < this.BattleTargetingUnitBehaviorWeightReferences.Length; i++)
		{
			XmlNamedReference target = this.BattleTargetingUnitBehaviorWeightReferences[i];
			BattleTargetingUnitBehaviorWeight value;
			// Missing references are logged and skipped; the remaining ones still apply.
			if (!database.TryGetValue(target, out value))
			{
				Diagnostics.LogError("Can't found the battle targetin unit behavior weight {0} in database.", new object[]
				{
					target
				});
			}
			else
			{
				battleEffectContext.Target.Unit.AddBattleTargetingUnitBehaviorWeight(value, base.ApplicationMethod);
			}
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}
		// The base removal runs before the unit checks, so it happens even for targets without a
		// unit.
		base.RemoveEffect(battleEffectContext, instructionContainer);
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		if (this.BattleTargetingUnitBehaviorWeightReferences == null)
		{
			return;
		}
		IDatabase<BattleTargetingUnitBehaviorWeight> database = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>(false);
		Diagnostics.Assert(database != null);
		for (int i = 0; i < this.BattleTargetingUnitBehaviorWeightReferences.Length; i++)
		{
			XmlNamedReference target = this.BattleTargetingUnitBehaviorWeightReferences[i];
			BattleTargetingUnitBehaviorWeight value;
			// Unresolved references are skipped silently here, matching those that were only
			// logged on apply.
			if (database.TryGetValue(target, out value))
			{
				battleEffectContext.Target.Unit.RemoveBattleTargetingUnitBehaviorWeight(value, base.ApplicationMethod);
			}
		}
	}
}
