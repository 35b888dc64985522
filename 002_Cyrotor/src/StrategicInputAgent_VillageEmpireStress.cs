/*
 * Measures the share of the empire's cities whose region holds a threatening minor empire: one
 * with any army, or else one with a village not yet pacified or converted by another empire. Each
 * city adds at most one, so the result runs from 0 to 1. Load overrides the base and does not call
 * it; it fetches the interior department that ComputeInitialValue needs.
 */
using System;
using Cyrotor;

public class StrategicInputAgent_VillageEmpireStress : StrategicInputAgent
{
	private DepartmentOfTheInterior deparmentOfTheInterior;
	private Empire empire;

	public override void ComputeInitialValue()
	{
		base.ComputeInitialValue();
		if (this.deparmentOfTheInterior.Cities.Count == 0)
		{
			base.InitialValue = 0f;
			return;
		}
		float stressedCityCount = 0f;
		for (int i = 0; i < this.deparmentOfTheInterior.Cities.Count; i++)
		{
			Region region = this.deparmentOfTheInterior.Cities[i].Region;
			if (region.MinorEmpire != null)
			{
				DepartmentOfDefense departmentOfDefense = region.MinorEmpire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense.Armies.Count > 0)
				{
					stressedCityCount += 1f;
				}
				else
				{
					BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
					for (int j = 0; j < barbarianCouncil.Villages.Count; j++)
					{
						if (!barbarianCouncil.Villages[j].HasBeenPacified || (barbarianCouncil.Villages[j].HasBeenConverted && barbarianCouncil.Villages[j].Converter != this.empire))
						{
							stressedCityCount += 1f;
							// One troubling village is enough, and breaking keeps the city from
							// being counted more than once.
							break;
						}
					}
				}
			}
		}
		// E.g. 1 stressed city out of 4 gives 0.25.
		base.InitialValue = stressedCityCount / this.deparmentOfTheInterior.Cities.Count;
	}

	public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		base.Initialize(network, agentDefinition);
		this.empire = base.network.Entity.Empire;
		if (this.empire == null)
		{
			Diagnostics.LogError("Can't retrieve the empire.");
		}
	}

	public override void Load()
	{
		this.deparmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
	}
}
