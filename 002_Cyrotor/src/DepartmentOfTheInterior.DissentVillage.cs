using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of the interior's processors of the orders that act on a minor faction's
/// village: dissent.
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// An empire with the dissent trait makes a pacified village rise, when it can afford the
	/// dissention cost.
	/// </summary>
	private bool DissentVillagePreprocessor(OrderDissentVillage order)
	{
		if (!base.Empire.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitDissent))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has no dissent trait.");
			return false;
		}
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		if (village == null || !village.HasBeenPacified)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no pacified village at {0}.", new object[]
			{
				order.VillageWorldPosition
			});
			return false;
		}
		if (this.departmentOfTheTreasury == null || !this.departmentOfTheTreasury.CanAfford(DepartmentOfTheInterior.GetDissentionCost(base.Empire, village)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot afford the dissention.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The cost is paid and the village's council marks it dissented.
	/// </summary>
	private IEnumerator DissentVillageProcessor(OrderDissentVillage order)
	{
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		if (village == null)
		{
			Diagnostics.LogError("Skipping dissent because there is no village at {0}.", new object[]
			{
				order.VillageWorldPosition
			});
			yield break;
		}
		ConstructionCost[] costs = DepartmentOfTheInterior.GetDissentionCost(base.Empire, village);
		for (int index = 0; index < costs.Length; index++)
		{
			if (!this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costs[index].ResourceName, -costs[index].GetValue(base.Empire.SimulationObject)))
			{
				Diagnostics.LogError("Skipping dissent because the empire cannot pay it.");
				yield break;
			}
		}
		village.MinorEmpire.GetAgency<BarbarianCouncil>().DissentVillage(village);
	}

	/// <summary>
	/// The village of the minor empire of the position's region that stands there; none when it
	/// has none.
	/// </summary>
	private Village GetVillageAt(WorldPosition worldPosition)
	{
		Region region = this.WorldPositionningService.GetRegion(worldPosition);
		if (region == null || region.MinorEmpire == null)
		{
			return null;
		}
		BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
		return (barbarianCouncil == null) ? null : barbarianCouncil.GetVillageAt(worldPosition);
	}
}
