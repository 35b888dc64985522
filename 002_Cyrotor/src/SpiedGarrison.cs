/*
 * A garrison identified by the GUID it is constructed with and named SpiedGarrison# followed by
 * that GUID. For the effect-provider interfaces it implements, it hands out its simulation object
 * and the descriptor of each holder on that object.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;


public class SpiedGarrison : Garrison, IDescriptorEffectProvider, IPropertyEffectFeatureProvider
{
	private GameEntityGUID guid;
			
	public SpiedGarrison(GameEntityGUID guid) : base("SpiedGarrison#" + guid)
	{
		this.guid = guid;
	}

	public override GameEntityGUID GUID
	{
		get
		{
			return this.guid;
		}
	}

	public int ActionInfiltrationCount { get; set; }

	public StaticString DefaultClass
	{
		get
		{
			return "SpiedGarrison";
		}
	}

	public Cyrotor.Unity.Simulation.SimulationObject GetSimulationObject()
	{
		return base.SimulationObject;
	}

	public IEnumerable<Cyrotor.Unity.Simulation.SimulationDescriptor> GetDescriptors()
	{
		int index;
		// Yields lazily in index order; the count is read again on each step, so holders added
		// during enumeration are also returned.
		for (index = 0; index < base.SimulationObject.DescriptorHolders.Count; index++)
		{
			yield return base.SimulationObject.DescriptorHolders[index].Descriptor;
		}
	}
}
