/*
 * Battle effect loaded from XML that grants simulation descriptors to the target unit on apply and
 * takes them back on remove. References resolve through the SimulationDescriptor database, and the
 * Silent flag and the instruction report list are passed to the unit for both add and remove.
 * After applying to an automatically simulated unit, an event carrying the effect context is sent
 * through the event service.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;

public class BattleEffect_UnitSimulation : BattleEffect
{
	public BattleEffect_UnitSimulation()
	{
		this.Duration = 1;
		this.Silent = false;
	}

	[XmlAttribute]
	public bool Silent
	{
		get;
		set;
	}

	[XmlElement("SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences
	{
		get;
		set;
	}

	public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionsList)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// A missing list is logged as a warning on apply but ignored silently on remove.
		if (this.SimulationDescriptorReferences == null)
		{
			Diagnostics.LogWarning("There is no descriptors in the BattleEffect_UnitSimulation");
			return;
		}
		for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
		{
			SimulationDescriptorReference reference = this.SimulationDescriptorReferences[i];
			SimulationDescriptor value = database.GetValue(reference);
			// An unresolved descriptor is logged and skipped; the loop continues with the rest.
			if (value == null)
			{
				Diagnostics.LogError("BattleAlterationSimulation {0} can't get its descriptor {1}.", new object[]
				{
					base.Name,
					reference
				});
			}
			else
			{
				battleEffectContext.Target.Unit.AddDescriptor(value, this.Silent, instructionsList.ReportInstructions);
			}
		}
		// The event is sent whenever the list is non-empty, even if every lookup failed.
		if (battleEffectContext.Target.Unit.IsBattleSimulated && this.SimulationDescriptorReferences.Length > 0)
		{
			IEventService service = Services.GetService<IEventService>();
			service.Notify(new EventAutomaticBattleUnitSimulationApplyBattleEffect(battleEffectContext));
		}
	}

	public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionsList)
	{
		if (battleEffectContext == null)
		{
			throw new ArgumentNullException("battleEffectContext");
		}
		base.RemoveEffect(battleEffectContext, instructionsList);
		if (battleEffectContext.Target.Unit == null)
		{
			return;
		}
		if (this.SimulationDescriptorReferences == null)
		{
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
		{
			SimulationDescriptorReference reference = this.SimulationDescriptorReferences[i];
			SimulationDescriptor value = database.GetValue(reference);
			if (value == null)
			{
				Diagnostics.LogError("BattleAlterationSimulation {0} can't get his descriptor {1}.", new object[]
				{
					base.Name,
					reference
				});
				// Unlike apply, a failed lookup ends removal, so descriptors listed after it stay
				// on the unit.
				return;
			}
			battleEffectContext.Target.Unit.RemoveDescriptor(value, this.Silent, instructionsList.ReportInstructions);
		}
	}
}
