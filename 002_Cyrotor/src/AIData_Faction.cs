/*
 * Picks the district improvement names an empire's AI builds: the default improvement, or its
 * variant when the empire carries the tag FactionTraitNecrophages12, plus the docks improvement.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;

public class AIData_Faction
{
	public StaticString DistrictImprovement { get; set; }

	public StaticString DistrictImprovementDocks { get; set; }

	public void Initialize(Empire empire)
	{
		this.DistrictImprovement = "DistrictImprovement1";
		if (empire.SimulationObject.Tags.Contains("FactionTraitNecrophages12"))
		{
			this.DistrictImprovement = "DistrictImprovement1Necrophage";
		}
		this.DistrictImprovementDocks = "DistrictImprovementDocks";
	}
}
