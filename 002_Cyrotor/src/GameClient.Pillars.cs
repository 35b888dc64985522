/*
 * Each build order first looks up its service and its definition in the database, and stops before
 * any payment if either is missing. Only then does PayStructureCosts take the resources from the
 * empire, and the service adds the structure under the GUID the order carries. A cost that cannot
 * be transferred is only logged, and the structure is still added.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Each client's processing of the orders that put a structure of an empire on the map: the
/// pillar, which the empire pays and activates; the terraformation device, which the empire pays
/// and the terraform device manager places where the army stands; the device's terraformation.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivatePillar), "BuyoutAndActivatePillar")]
[OrderProcessor(typeof(OrderBuyoutAndPlaceTerraformationDevice), "BuyoutAndPlaceTerraformationDevice")]
[OrderProcessor(typeof(OrderRunTerraformationForDevice), "RunTerraformationForDevice")]
public partial class GameClient
{
	private IEnumerator BuyoutAndActivatePillarProcessor(OrderBuyoutAndActivatePillar order)
	{
		IPillarService pillarService = this.Game.GetService<IPillarService>();
		PillarDefinition pillarDefinition;
		if (pillarService == null || !Databases.GetDatabase<PillarDefinition>(false).TryGetValue(order.PillarDefinitionName, out pillarDefinition))
		{
			yield break;
		}
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		this.PayStructureCosts(empire, order.ConstructionResourceStocks);
		pillarService.AddPillar(order.PillarGameEntityGUID, pillarDefinition, order.TargetPosition, empire);
	}

	private IEnumerator BuyoutAndPlaceTerraformationDeviceProcessor(OrderBuyoutAndPlaceTerraformationDevice order)
	{
		ITerraformDeviceService terraformDeviceService = this.Game.GetService<ITerraformDeviceService>();
		global::Empire empire = this.Game.Empires[order.EmpireIndex];
		Army army = empire.GetAgency<DepartmentOfDefense>().GetArmy(order.ArmyGuid);
		TerraformDeviceDefinition terraformDeviceDefinition;
		if (terraformDeviceService == null || army == null || !Databases.GetDatabase<TerraformDeviceDefinition>(false).TryGetValue(order.TerraformDeviceDefinitionName, out terraformDeviceDefinition))
		{
			yield break;
		}
		this.PayStructureCosts(empire, order.ConstructionResourceStocks);
		// The device is placed on the army's current world position, so the army must resolve
		// before anything is paid.
		terraformDeviceService.AddDevice(order.TerraformDeviceGameEntityGUID, terraformDeviceDefinition, army.WorldPosition, empire);
	}

	private IEnumerator RunTerraformationForDeviceProcessor(OrderRunTerraformationForDevice order)
	{
		// The repository service is used only when it is a TerraformDeviceManager itself; any
		// other implementation leaves the order without effect.
		TerraformDeviceManager terraformDeviceManager = this.Game.GetService<ITerraformDeviceRepositoryService>() as TerraformDeviceManager;
		TerraformDevice device;
		if (terraformDeviceManager != null && terraformDeviceManager.TryGetValue(order.DeviceGUID, out device))
		{
			terraformDeviceManager.RunTerraformation(device);
		}
		yield break;
	}

	private void PayStructureCosts(global::Empire empire, ConstructionResourceStock[] costs)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		// A null costs array pays nothing, and null entries are skipped.
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			// Each stock is passed negated, so a cost of 30 in a property becomes a transfer of
			// -30 on the empire's simulation object. A refused transfer is only logged, and the
			// remaining costs are still tried.
			if (costs[index] != null && !departmentOfTheTreasury.TryTransferResources(empire.SimulationObject, costs[index].PropertyName, -costs[index].Stock))
			{
				Diagnostics.LogError("[Net] The cost in '{0}' could not be paid.", costs[index].PropertyName);
			}
		}
	}
}
