using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders on an empire as a whole and on a city's administration: the
/// quest's elimination of an empire, the AI governor a player gives a city (or takes back), and
/// the strategic resource an empire chooses for its affinity (or gives up).
/// </summary>
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderChangeAdministrationSpeciality), "ChangeAdministrationSpeciality")]
[OrderProcessor(typeof(OrderSelectAffinityStrategicResource), "SelectAffinityStrategicResource")]
[OrderProcessor(typeof(OrderRemoveAffinityStrategicResource), "RemoveAffinityStrategicResource")]
public partial class GameServer
{
	private bool EliminateEmpirePreprocessor(OrderEliminateEmpire order)
	{
		return this.GetOrderEmpire(order.EmpireIndex) is MajorEmpire;
	}

	private bool ChangeAdministrationSpecialityPreprocessor(OrderChangeAdministrationSpeciality order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		City city;
		if (gameEntityRepositoryService == null || !gameEntityRepositoryService.TryGetValue<City>(order.CityGuid, out city) || city.Empire == null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the city is not valid.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// An empire whose faction may choose one, and that has chosen none yet, a strategic resource
	/// that has an affinity descriptor.
	/// </summary>
	private bool SelectAffinityStrategicResourcePreprocessor(OrderSelectAffinityStrategicResource order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		if (empire == null || !DepartmentOfTheInterior.CanUseAffinityStrategicResource(empire) || empire.SimulationObject.Tags.Contains(OrderSelectAffinityStrategicResource.AffinityResourceChosenDescriptor))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire {0} may not choose an affinity resource.", order.EmpireIndex);
			return false;
		}
		ResourceDefinition resourceDefinition = ResourceDefinition.GetResourceDefinition(order.ResourceName);
		if (resourceDefinition == null || resourceDefinition.ResourceType != ResourceDefinition.Type.Strategic || !DepartmentOfTheInterior.CanUseResourceAsAffinityResource(order.ResourceName))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because '{0}' is no strategic resource of affinity.", order.ResourceName);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The resource the empire chose for its affinity.
	/// </summary>
	private bool RemoveAffinityStrategicResourcePreprocessor(OrderRemoveAffinityStrategicResource order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		if (empire == null || string.IsNullOrEmpty(order.ResourceName) || !empire.SimulationObject.Tags.Contains(new StaticString("Affinity" + order.ResourceName)))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire {0} has not chosen '{1}' for its affinity.", order.EmpireIndex, order.ResourceName);
			return false;
		}
		return true;
	}
}
