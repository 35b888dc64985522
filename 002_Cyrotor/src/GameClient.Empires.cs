using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each client's processing of the orders on an empire as a whole and on a city's
/// administration.
/// </summary>
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderChangeAdministrationSpeciality), "ChangeAdministrationSpeciality")]
public partial class GameClient
{
	/// <summary>
	/// The empire is marked eliminated as the quest marked it on the server: by the
	/// EmpireEliminated descriptor, or its tag alone when the database has none; once.
	/// </summary>
	private IEnumerator EliminateEmpireProcessor(OrderEliminateEmpire order)
	{
		global::Empire empire = (this.Game != null && order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length) ? this.Game.Empires[order.EmpireIndex] : null;
		if (empire == null || empire.SimulationObject.Tags.Contains(global::Empire.TagEmpireEliminated))
		{
			yield break;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (database != null && database.TryGetValue(global::Empire.TagEmpireEliminated, out descriptor))
		{
			empire.AddDescriptor(descriptor, false);
			empire.Refresh(true);
		}
		else
		{
			empire.SimulationObject.Tags.AddTag(global::Empire.TagEmpireEliminated);
		}
	}

	/// <summary>
	/// The city takes the speciality its AI governor administers it by (none: the player's hand
	/// again).
	/// </summary>
	private IEnumerator ChangeAdministrationSpecialityProcessor(OrderChangeAdministrationSpeciality order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = (this.Game != null) ? this.Game.GetService<IGameEntityRepositoryService>() : null;
		City city;
		if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue<City>(order.CityGuid, out city))
		{
			city.AdministrationSpeciality = order.AdministrationSpeciality;
		}
		yield break;
	}
}
