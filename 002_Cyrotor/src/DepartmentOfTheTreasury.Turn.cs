using System.Collections;
using Cyrotor.Unity.Framework;

/// <summary>
/// The treasury's turn: at the turn's end each resource kept at the empire (its money, its
/// influence...) gets the empire's net income of it for the turn (NetEmpireMoney for the money,
/// its cities' summed); the research is kept by the department of science's pass.
/// </summary>
public partial class DepartmentOfTheTreasury
{
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "CollectResources", this.GameClientState_Turn_End_CollectResources);
	}

	private IEnumerator GameClientState_Turn_End_CollectResources(string context, string name)
	{
		IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		foreach (ResourceDefinition resourceDefinition in database)
		{
			float net;
			// The research's net goes to the research queue: the department of science's pass keeps what is left.
			if (resourceDefinition.Name != DepartmentOfTheTreasury.Resources.EmpireResearch && this.TryGetNetResourceValue(base.Empire.SimulationObject, resourceDefinition.Name, out net, true) && net != 0f)
			{
				this.TryTransferResources(base.Empire.SimulationObject, resourceDefinition.Name, net);
			}
		}
	}
}
