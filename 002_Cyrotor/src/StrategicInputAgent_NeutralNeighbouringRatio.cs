/*
 * Scores how much unclaimed land borders the empire. Every border of every city's region is
 * visited; ocean and wasteland neighbours are ignored, free regions count as both free and
 * neighbour, and regions held by another empire count only as neighbour. Regions owned by this
 * empire count as neither.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class StrategicInputAgent_NeutralNeighbouringRatio : StrategicInputAgent
{
	private DepartmentOfTheInterior departmentOfTheInterior;
	private Empire empire;
	private IWorldPositionningService worldPositioningService;

	public override void ComputeInitialValue()
	{
		base.ComputeInitialValue();
		float freeRegionCount = 0f;
		float neighbourRegionCount = 0f;
		for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
		{
			City city = departmentOfTheInterior.Cities[i];
			// A region bordering two of the empire's cities is met once per border, so it is
			// counted twice.
			for (int j = 0; j < city.Region.Borders.Length; j++)
			{
				Region region = worldPositioningService.GetRegion(city.Region.Borders[j].NeighbourRegionIndex);
				if (region.IsOcean || region.IsWasteland)
				{
					continue;
				}
				if (region.City == null)
				{
					freeRegionCount += 1f;
					neighbourRegionCount += 1f;
				}
				else if (region.City.Empire != empire)
				{
					neighbourRegionCount += 1f;
				}
			}
		}
		if (neighbourRegionCount == 0f)
		{
			base.InitialValue = 0f;
		}
		else
		{
			// E.g. 3 free and 1 foreign neighbour give 3 / 4 = 0.75; with no counted neighbours
			// the value is 0 instead of dividing by zero.
			base.InitialValue = freeRegionCount / neighbourRegionCount;
		}
	}

	public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		base.Initialize(network, agentDefinition);
		empire = base.network.Entity.Empire;
		// Without an empire the department and world service stay unset, and ComputeInitialValue
		// reads both.
		if (empire == null)
		{
			Diagnostics.LogError("Can't retrieve the empire.");
			return;
		}
		departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		IGameService service = Services.GetService<IGameService>();
		worldPositioningService = service.Game.Services.GetService<IWorldPositionningService>();
	}
}
