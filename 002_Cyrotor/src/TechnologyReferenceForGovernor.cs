/*
 * A simulation agent whose initial value and current value always end as zero. The base
 * computation runs first, and then its result is overwritten with 0. The other overrides only
 * delegate to the base class.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;

public class TechnologyReferenceForGovernor : SimulationAgent
	{
		public TechnologyReferenceForGovernor()
		{
		}

		public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
		{
			base.Initialize(agentDefinition, parentGroup);
		}

		public override void Release()
		{
			base.Release();
		}

		public override void Reset()
		{
			base.Reset();
		}

		protected override void ComputeInitValue()
		{
			base.ComputeInitValue();
			base.ValueInit = 0f;
		}

		protected override void ComputeValue()
		{
			base.ComputeValue();
			base.Value = 0f;
		}
	}
