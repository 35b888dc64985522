using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// The department of defense's order processors written beside the first ones.
/// </summary>
public partial class DepartmentOfDefense
{
	/// <summary>
	/// A siege starts only from an army of the empire in the region of a city of another empire
	/// that the empire may besiege; it may be stopped any time.
	/// </summary>
	private bool ToggleSiegePreprocessor(OrderToggleSiege order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		IGameEntity gameEntity;
		if (army == null || !this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City))
		{
			Diagnostics.LogError("Order preprocessing failed because the army or the city is not valid.");
			return false;
		}
		City city = (City)gameEntity;
		if (!order.ToggleState)
		{
			return true;
		}
		if (city.Empire == null || city.Empire == base.Empire || this.WorldPositionningService.GetRegion(army.WorldPosition) != city.Region)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not in the region of a foreign city.");
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanBesiegeCity(army, city, false, false))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire may not besiege the city.");
			return false;
		}
		return true;
	}

	private IEnumerator ToggleSiegeProcessor(OrderToggleSiege order)
	{
		Army army = this.GetArmy(order.ArmyGuid);
		IGameEntity gameEntity;
		if (army == null || !this.GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City))
		{
			yield break;
		}
		City city = (City)gameEntity;
		DepartmentOfTheInterior cityDepartmentOfTheInterior = (city.Empire == null) ? null : city.Empire.GetAgency<DepartmentOfTheInterior>();
		if (cityDepartmentOfTheInterior == null)
		{
			yield break;
		}
		if (order.ToggleState)
		{
			cityDepartmentOfTheInterior.StartSiege(city, army);
			yield break;
		}
		army.RemoveDescriptorByName(DepartmentOfTheInterior.ArmyStatusBesiegerDescriptorName);
		army.Refresh(false);
		if (city.BesiegingEmpire == base.Empire && cityDepartmentOfTheInterior.NeedToStopSiege(city))
		{
			cityDepartmentOfTheInterior.StopSiege(city);
		}
	}
}
