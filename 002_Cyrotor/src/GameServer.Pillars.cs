using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders that put a structure of an empire on the map: a pillar
/// bought from the pillars' banner and placed with its cursor, a terraformation device that an
/// army places where it stands, and the device's terraformation once it is charged.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivatePillar), "BuyoutAndActivatePillar")]
[OrderProcessor(typeof(OrderBuyoutAndPlaceTerraformationDevice), "BuyoutAndPlaceTerraformationDevice")]
[OrderProcessor(typeof(OrderRunTerraformationForDevice), "RunTerraformationForDevice")]
public partial class GameServer
{
	/// <summary>
	/// An empire that invokes pillars places one of the database, whose prerequisites it meets and
	/// whose instant costs it can pay, where a pillar may stand; the order gets the costs and the
	/// pillar's GUID.
	/// </summary>
	private bool BuyoutAndActivatePillarPreprocessor(OrderBuyoutAndActivatePillar order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		IPillarService pillarService = (this.Game != null) ? this.Game.GetService<IPillarService>() : null;
		IDatabase<PillarDefinition> database = Databases.GetDatabase<PillarDefinition>(false);
		PillarDefinition pillarDefinition;
		if (empire == null || pillarService == null || database == null || !database.TryGetValue(order.PillarDefinitionName, out pillarDefinition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the pillar '{0}' is unknown.", order.PillarDefinitionName);
			return false;
		}
		if (!DepartmentOfTheInterior.CanInvokePillarsAndSpells(empire) || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, pillarDefinition, ConstructionFlags.Prerequisite))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire may not invoke the pillar '{0}'.", order.PillarDefinitionName);
			return false;
		}
		if (!pillarService.IsPositionValidForPillar(empire, order.TargetPosition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because no pillar may stand at {0}.", order.TargetPosition);
			return false;
		}
		if (!this.GetStructureCosts(empire, pillarDefinition, order.ConstructionResourceStocks, out ConstructionResourceStock[] costs))
		{
			return false;
		}
		order.ConstructionResourceStocks = costs;
		order.PillarGameEntityGUID = this.Game.GetService<IGameEntityRepositoryService>().GenerateGUID();
		return true;
	}

	/// <summary>
	/// An army of an empire that invokes terraformation devices, out of battle, places a device of
	/// the database (whose prerequisites the empire meets and whose instant costs it can pay)
	/// where it stands, if a device may stand there; the order gets the costs and the device's GUID.
	/// </summary>
	private bool BuyoutAndPlaceTerraformationDevicePreprocessor(OrderBuyoutAndPlaceTerraformationDevice order)
	{
		global::Empire empire = this.GetOrderEmpire(order.EmpireIndex);
		Army army = (empire != null) ? empire.GetAgency<DepartmentOfDefense>().GetArmy(order.ArmyGuid) : null;
		ITerraformDeviceService terraformDeviceService = (this.Game != null) ? this.Game.GetService<ITerraformDeviceService>() : null;
		IDatabase<TerraformDeviceDefinition> database = Databases.GetDatabase<TerraformDeviceDefinition>(false);
		TerraformDeviceDefinition terraformDeviceDefinition;
		if (army == null || army.IsInEncounter || terraformDeviceService == null || database == null || !database.TryGetValue(order.TerraformDeviceDefinitionName, out terraformDeviceDefinition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the army or the device '{0}' is not valid.", order.TerraformDeviceDefinitionName);
			return false;
		}
		if (!DepartmentOfTheInterior.CanInvokeTerraformationDevices(empire) || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, terraformDeviceDefinition, ConstructionFlags.Prerequisite))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire may not place the device '{0}'.", order.TerraformDeviceDefinitionName);
			return false;
		}
		if (!terraformDeviceService.IsPositionValidForDevice(empire, army.WorldPosition))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because no device may stand at {0}.", army.WorldPosition);
			return false;
		}
		if (!this.GetStructureCosts(empire, terraformDeviceDefinition, order.ConstructionResourceStocks, out ConstructionResourceStock[] costs))
		{
			return false;
		}
		order.ConstructionResourceStocks = costs;
		order.TerraformDeviceGameEntityGUID = this.Game.GetService<IGameEntityRepositoryService>().GenerateGUID();
		return true;
	}

	/// <summary>
	/// The device still stands and has its charges.
	/// </summary>
	private bool RunTerraformationForDevicePreprocessor(OrderRunTerraformationForDevice order)
	{
		ITerraformDeviceRepositoryService terraformDeviceRepositoryService = (this.Game != null) ? this.Game.GetService<ITerraformDeviceRepositoryService>() : null;
		TerraformDevice device;
		if (terraformDeviceRepositoryService == null || !terraformDeviceRepositoryService.TryGetValue(order.DeviceGUID, out device) || !device.IsReadyToTerraform)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the device is not ready to terraform.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The instant costs of the structure, which the empire must afford.
	/// </summary>
	private bool GetStructureCosts(global::Empire empire, ConstructibleElement constructibleElement, ConstructionResourceStock[] givenCosts, out ConstructionResourceStock[] costs)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
		costs = givenCosts;
		if (!departmentOfTheTreasury.CheckConstructibleInstantCosts(empire, constructibleElement) || !departmentOfTheTreasury.GetInstantConstructionResourceCostForBuyout(empire, constructibleElement, out costs))
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the empire cannot pay '{0}'.", constructibleElement.Name);
			return false;
		}
		return true;
	}
}
