using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The department of science's turn: at the turn's end the empire's research (what its stock of
/// research holds and its net research of the turn) goes to the technologies of the research
/// queue, in order, each taking what its costs still lack; a technology whose costs are met is
/// researched (its effects apply) and the empire is told. What is left stays in the stock.
/// </summary>
public partial class DepartmentOfScience
{
	private IEnumerator GameClientState_Turn_End_ComputeResearchProgress(string context, string name)
	{
		this.ComputeResearchProgress();
		yield break;
	}

	private void ComputeResearchProgress()
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury == null)
		{
			return;
		}
		float stock;
		departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, out stock, true);
		float net;
		if (!departmentOfTheTreasury.TryGetNetResourceValue(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, out net, true))
		{
			net = base.Empire.GetPropertyValue(SimulationProperties.NetEmpireResearch);
		}
		float available = stock + net;
		foreach (Construction construction in this.ResearchQueue.PendingConstructions.ToArray())
		{
			DepartmentOfScience.ConstructibleElement technology = construction.ConstructibleElement as DepartmentOfScience.ConstructibleElement;
			if (technology == null || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire, technology, ConstructionFlags.Prerequisite))
			{
				continue;
			}
			bool costsMet = true;
			IConstructionCost[] costs = technology.Costs;
			for (int index = 0; costs != null && index < costs.Length && index < construction.CurrentConstructionStock.Length; index++)
			{
				if (costs[index] == null || costs[index].ResourceName != DepartmentOfTheTreasury.Resources.EmpireResearch)
				{
					continue;
				}
				float lacking = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, technology, costs[index], true) - construction.CurrentConstructionStock[index].Stock;
				float spent = Math.Max(0f, Math.Min(lacking, available));
				construction.CurrentConstructionStock[index].Stock += spent;
				available -= spent;
				costsMet &= spent >= lacking;
			}
			if (!costsMet)
			{
				break;
			}
			this.UnlockTechnology(technology, true);
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventTechnologyEnded(base.Empire, technology, false));
			}
		}
		departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, available - stock);
	}
}
