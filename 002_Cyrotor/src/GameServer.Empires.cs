using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders on an empire as a whole and on a city's administration: the
/// quest's elimination of an empire, and the AI governor a player gives a city (or takes back).
/// </summary>
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderChangeAdministrationSpeciality), "ChangeAdministrationSpeciality")]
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
}
