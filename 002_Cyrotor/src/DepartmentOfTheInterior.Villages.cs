using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The department of the interior's processors of the orders by which an army of the empire wins
/// a minor faction's village over: a bribe pacifies it; a conversion makes it the empire's, its
/// villagers giving way to units of the empire's, which spawn in it (those the village cannot hold
/// gather in an army next to it).
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// An army of the empire that may bribe, out of battle, with the action's points, stands next
	/// to a village neither pacified nor converted nor locked for the action, whose bribe the
	/// empire can pay.
	/// </summary>
	private bool BribeVillagePreprocessor(OrderBribeVillage order)
	{
		Army army = this.GetOrderArmy(order.InstigatorGUID);
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		if (!this.CanWinVillageOver(army, village, order.NumberOfActionPointsToSpend) || !this.departmentOfScience.CanBribe())
		{
			return false;
		}
		if (village.HasBeenPacified || village.HasBeenConverted || village.PointOfInterest.Interaction.IsLocked(base.Empire.Index, order.ArmyActionName))
		{
			Diagnostics.LogError("Order preprocessing failed because the village cannot be bribed.");
			return false;
		}
		if (!this.departmentOfTheTreasury.CanAfford(new ArmyAction_Bribe().GetBribeCosts(army, village)))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the bribe.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The empire pays the bribe, the army spends the action's points, and the village is
	/// pacified.
	/// </summary>
	private IEnumerator BribeVillageProcessor(OrderBribeVillage order)
	{
		Army army = this.GetOrderArmy(order.InstigatorGUID);
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		if (army == null || village == null)
		{
			Diagnostics.LogError("Skipping bribe because the army or the village is not valid.");
			yield break;
		}
		foreach (ConstructionCost cost in new ArmyAction_Bribe().GetBribeCosts(army, village))
		{
			this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, cost.ResourceName, -cost.GetValue(base.Empire.SimulationObject));
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		village.SimulationObject.Tags.AddTag(Village.PacifiedVillage);
		village.PointOfInterest.SimulationObject.Tags.AddTag(Village.PacifiedVillage);
		village.Refresh(false);
		if (this.EventService != null)
		{
			this.EventService.Notify(new EventVillagePacified(base.Empire, village));
		}
	}

	/// <summary>
	/// An army of the empire able to convert (see IsArmyAbleToConvert), with the action's points,
	/// stands next to a village that nobody converted, and the empire can pay the conversion's
	/// costs. The server asks for the units of the empire's that take the villagers' place.
	/// </summary>
	private bool ConvertVillagePreprocessor(OrderConvertVillage order)
	{
		Army army = this.GetOrderArmy(order.InstigatorGUID);
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		if (!this.CanWinVillageOver(army, village, order.NumberOfActionPointsToSpend) || !DepartmentOfTheInterior.IsArmyAbleToConvert(army, false))
		{
			return false;
		}
		if (village.HasBeenConverted)
		{
			Diagnostics.LogError("Order preprocessing failed because the village is converted already.");
			return false;
		}
		for (int index = 0; order.ConvertionCost != null && index < order.ConvertionCost.Length; index++)
		{
			if (!this.departmentOfTheTreasury.CanAfford(order.ConvertionCost[index].GetValue(base.Empire), order.ConvertionCost[index].ResourceName))
			{
				Diagnostics.LogError("Order preprocessing failed because the empire cannot pay the conversion in '{0}'.", new object[]
				{
					order.ConvertionCost[index].ResourceName
				});
				return false;
			}
		}
		OrderSpawnConvertedVillageUnit orderSpawnConvertedVillageUnit = new OrderSpawnConvertedVillageUnit(base.Empire.Index, Math.Max(1, village.UnitsCount), village.GUID);
		((global::Empire)base.Empire).PlayerControllers.Server.PostOrder(orderSpawnConvertedVillageUnit);
		return true;
	}

	/// <summary>
	/// The empire pays, the army spends the action's points; the village becomes the empire's: its
	/// villagers leave, its tiles work for the empire, and it counts among the empire's converted
	/// villages.
	/// </summary>
	private IEnumerator ConvertVillageProcessor(OrderConvertVillage order)
	{
		Army army = this.GetOrderArmy(order.InstigatorGUID);
		Village village = this.GetVillageAt(order.VillageWorldPosition);
		MajorEmpire converter = base.Empire as MajorEmpire;
		if (army == null || village == null || converter == null)
		{
			Diagnostics.LogError("Skipping conversion because the army or the village is not valid.");
			yield break;
		}
		for (int index = 0; order.ConvertionCost != null && index < order.ConvertionCost.Length; index++)
		{
			this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ConvertionCost[index].ResourceName, -order.ConvertionCost[index].GetValue(base.Empire));
		}
		if (order.NumberOfActionPointsToSpend > 0f)
		{
			ArmyAction.SpendSomeNumberOfActionPoints(army, order.NumberOfActionPointsToSpend);
		}
		this.DisposeUnits(village);
		village.Converter = converter;
		converter.AddConvertedVillage(village);
		village.SimulationObject.Tags.AddTag(Village.ConvertedVillage);
		village.PointOfInterest.SimulationObject.Tags.AddTag(Village.ConvertedVillage);
		DepartmentOfTheInterior.GenerateFIMSEForConvertedVillage(base.Empire, village.PointOfInterest);
		village.Refresh(false);
		base.Empire.Refresh(false);
	}

	/// <summary>
	/// The village is there; the server gives each unit its GUID (and the army of those the
	/// village cannot hold its own, the last one) and counts them.
	/// </summary>
	private bool SpawnConvertedVillageUnitPreprocessor(OrderSpawnConvertedVillageUnit order)
	{
		Village village;
		if (!this.GameEntityRepositoryService.TryGetValue<Village>(order.VillageGUID, out village) || order.UnitsToCreateCount <= 0)
		{
			Diagnostics.LogError("Order preprocessing failed because there is no village to spawn units in.");
			return false;
		}
		int occupied = (village.Converter == base.Empire) ? village.UnitsCount : 0;
		int inside = Math.Max(0, Math.Min(order.UnitsToCreateCount, village.MaximumUnitSlot - occupied));
		order.OutsideUnitsToCreateCount = order.UnitsToCreateCount - inside;
		order.GameEntityGUIDs = new GameEntityGUID[order.UnitsToCreateCount + ((order.OutsideUnitsToCreateCount > 0) ? 1 : 0)];
		for (int index = 0; index < order.GameEntityGUIDs.Length; index++)
		{
			order.GameEntityGUIDs[index] = this.GameEntityRepositoryService.GenerateGUID();
		}
		return true;
	}

	/// <summary>
	/// Units of the village's faction's latest design, marked as the empire's converted villagers,
	/// spawn in the village the empire converted; the outside ones gather in a new army of the
	/// empire on the first free tile next to it.
	/// </summary>
	private IEnumerator SpawnConvertedVillageUnitProcessor(OrderSpawnConvertedVillageUnit order)
	{
		Village village;
		if (!this.GameEntityRepositoryService.TryGetValue<Village>(order.VillageGUID, out village) || village.Converter != base.Empire || order.GameEntityGUIDs == null)
		{
			Diagnostics.LogError("Skipping the converted village's units because the village is not the empire's.");
			yield break;
		}
		UnitDesign unitDesign;
		DepartmentOfDefense minorDefense = village.MinorEmpire.GetAgency<DepartmentOfDefense>();
		if (minorDefense == null || !minorDefense.UnitDesignDatabase.TryGetValue(village.MinorEmpire.GetAgency<BarbarianCouncil>().GetUpToDateDesignName(), out unitDesign, true))
		{
			Diagnostics.LogError("Skipping the converted village's units because its faction has no unit design.");
			yield break;
		}
		SimulationDescriptor convertedDescriptor;
		this.SimulationDescriptorDatabase.TryGetValue(DepartmentOfTheInterior.DefaultConvertedUnitDescriptorName, out convertedDescriptor);
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		int insideCount = order.GameEntityGUIDs.Length - ((order.OutsideUnitsToCreateCount > 0) ? order.OutsideUnitsToCreateCount + 1 : 0);
		Army army = null;
		if (order.OutsideUnitsToCreateCount > 0)
		{
			army = departmentOfDefense.CreateArmy(order.GameEntityGUIDs[order.GameEntityGUIDs.Length - 1], false);
			army.SetWorldPositionWithEstimatedTimeOfArrival(DepartmentOfDefense.GetFirstAvailablePositionForArmyCreation(village.WorldPosition), global::Game.Time);
		}
		for (int index = 0; index < insideCount + order.OutsideUnitsToCreateCount; index++)
		{
			Unit unit = DepartmentOfDefense.CreateUnitByDesign(order.GameEntityGUIDs[index], unitDesign);
			if (convertedDescriptor != null)
			{
				unit.AddDescriptor(convertedDescriptor, false);
			}
			unit.SimulationObject.Tags.AddTag(DepartmentOfTheInterior.TagConvertedVillageUnit);
			unit.Refresh(true);
			if (index < insideCount)
			{
				village.AddUnit(unit);
			}
			else
			{
				army.AddUnit(unit);
			}
			this.GameEntityRepositoryService.Register(unit);
		}
		village.LastUnitSpawnTurn = DepartmentOfTheInterior.Game.Turn;
		village.Refresh(false);
		if (army != null)
		{
			army.ClientLocalizedName = departmentOfDefense.GenerateArmyClientLocalizedName(army);
			army.Refresh(true);
			departmentOfDefense.AddArmy(army);
		}
	}

	/// <summary>
	/// An army of the empire, out of battle, with the points the action costs, next to a village.
	/// </summary>
	private bool CanWinVillageOver(Army army, Village village, float numberOfActionPointsToSpend)
	{
		if (army == null || army.IsInEncounter || village == null || village.PointOfInterest == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army or the village is not valid.");
			return false;
		}
		if (this.WorldPositionningService.GetDistance(army.WorldPosition, village.WorldPosition) > 1)
		{
			Diagnostics.LogError("Order preprocessing failed because the army does not stand next to the village.");
			return false;
		}
		if (numberOfActionPointsToSpend > 0f && army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - army.GetPropertyValue(SimulationProperties.ActionPointsSpent) < numberOfActionPointsToSpend)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has not enough action points left.");
			return false;
		}
		return true;
	}
}
