using System.Collections;

/// <summary>
/// The interior's share of the cities' constructions: its handlers hear of the constructions the
/// department of industry completes, and the orders they leave pending (a district improvement,
/// a camp) go to the server once the turn has ended, with the other orders the passes post.
/// </summary>
public partial class DepartmentOfTheInterior
{
	private void AddConstructionChangeEventHandlers()
	{
		this.departmentOfIndustry.AddConstructionChangeEventHandler<CityImprovementDefinition>(this.DepartmentOfIndustry_CityImprovementConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<BoosterGeneratorDefinition>(this.DepartmentOfIndustry_BoosterGeneratorConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<CityConstructibleActionDefinition>(this.DepartmentOfIndustry_CityConstructibleActionConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<ConstructibleDistrictDefinition>(this.DepartmentOfIndustry_ConstructibleDistrictConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<DistrictImprovementDefinition>(this.DepartmentOfIndustry_DistrictImprovementConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PointOfInterestImprovementDefinition>(this.DepartmentOfIndustry_PointOfInterestImprovementConstructionChange);
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "PostPendingConstructionOrders", this.GameServerState_Turn_Ended_PostPendingConstructionOrders);
	}

	private IEnumerator GameServerState_Turn_Ended_PostPendingConstructionOrders(string context, string name)
	{
		PlayerController serverPlayerController = ((Empire)base.Empire).PlayerControllers.Server;
		if (serverPlayerController == null)
		{
			yield break;
		}
		for (int index = 0; index < this.pendingExtensions.Count; index++)
		{
			serverPlayerController.PostOrder(this.pendingExtensions[index]);
		}
		for (int index = 0; index < this.pendingDistrictConstructions.Count; index++)
		{
			serverPlayerController.PostOrder(this.pendingDistrictConstructions[index]);
		}
		this.pendingExtensions.Clear();
		this.pendingDistrictConstructions.Clear();
	}
}
