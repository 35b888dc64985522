using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of the interior's processors of the orders that end a city of the empire or
/// give it to another empire, found a city anew with a unit that resettles, and assimilate or
/// dismiss the minor factions whose villages the empire holds.
/// </summary>
public partial class DepartmentOfTheInterior
{
	/// <summary>
	/// A city of the empire, out of battle, may be destroyed (by its owner, or by the empire that
	/// razed it).
	/// </summary>
	private bool DestroyCityPreprocessor(OrderDestroyCity order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null || city.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a city of the empire out of battle.");
			return false;
		}
		if (order.DestroyerEmpireIndex >= 0 && (DepartmentOfTheInterior.Game == null || order.DestroyerEmpireIndex >= DepartmentOfTheInterior.Game.Empires.Length))
		{
			Diagnostics.LogError("Order preprocessing failed because the destroyer #{0} is no empire.", new object[]
			{
				order.DestroyerEmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The city leaves the world: its roads, its construction queue, its governor, its units, its
	/// camp and its districts go with it, and its region has no city any more. The empire is told
	/// when the order raises the event.
	/// </summary>
	private IEnumerator DestroyCityProcessor(OrderDestroyCity order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			Diagnostics.LogError("Skipping city destruction because the city is not valid.");
			yield break;
		}
		Region region = city.Region;
		ICadasterService cadasterService = DepartmentOfTheInterior.Game.GetService<ICadasterService>();
		if (cadasterService != null && city.CadastralMap.ConnectedMovementCapacity != PathfindingMovementCapacity.None)
		{
			cadasterService.Disconnect(city, city.CadastralMap.ConnectedMovementCapacity, true);
		}
		this.departmentOfIndustry.RemoveQueueFrom<City>(city);
		if (city.Hero != null)
		{
			base.Empire.GetAgency<DepartmentOfEducation>().UnassignHero(city.Hero);
		}
		this.RemoveCamp(city);
		this.DisposeUnits(city);
		if (city.Militia != null)
		{
			this.DisposeUnits(city.Militia);
			this.GameEntityRepositoryService.Unregister(city.Militia);
		}
		foreach (District district in city.Districts.ToArray())
		{
			city.RemoveDistrict(district);
			this.GameEntityRepositoryService.Unregister(district);
			district.Dispose();
		}
		foreach (CityImprovement cityImprovement in city.CityImprovements.ToArray())
		{
			this.GameEntityRepositoryService.Unregister(cityImprovement);
		}
		this.RemoveCity(city, true);
		this.GameEntityRepositoryService.Unregister(city);
		city.Dispose();
		DepartmentOfHealth departmentOfHealth = base.Empire.GetAgency<DepartmentOfHealth>();
		if (departmentOfHealth != null)
		{
			departmentOfHealth.RefreshApprovalStatus();
		}
		if (order.RaiseEvent && this.EventService != null)
		{
			global::Empire destroyer = (order.DestroyerEmpireIndex >= 0) ? DepartmentOfTheInterior.Game.Empires[order.DestroyerEmpireIndex] : (base.Empire as global::Empire);
			this.EventService.Notify(new EventCityRazed(base.Empire, region, destroyer, false));
		}
	}

	/// <summary>
	/// A city of the empire, out of battle, goes to another empire that has cities.
	/// </summary>
	private bool SwapCityOwnerPreprocessor(OrderSwapCityOwner order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null || city.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the target is not a city of the empire out of battle.");
			return false;
		}
		if (order.NewOwnerEmpireIndex == base.Empire.Index || order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= DepartmentOfTheInterior.Game.Empires.Length || DepartmentOfTheInterior.Game.Empires[order.NewOwnerEmpireIndex].GetAgency<DepartmentOfTheInterior>() == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire #{0} cannot take the city.", new object[]
			{
				order.NewOwnerEmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The city, its districts, units and militia change hands with its construction queue (the
	/// pending constructions are dropped); its governor goes back to the empire that loses it.
	/// </summary>
	private IEnumerator SwapCityOwnerProcessor(OrderSwapCityOwner order)
	{
		City city = this.GetCity(order.CityGuid);
		if (city == null)
		{
			Diagnostics.LogError("Skipping city owner swap because the city is not valid.");
			yield break;
		}
		global::Empire newOwner = DepartmentOfTheInterior.Game.Empires[order.NewOwnerEmpireIndex];
		if (city.Hero != null)
		{
			base.Empire.GetAgency<DepartmentOfEducation>().UnassignHero(city.Hero);
		}
		this.departmentOfIndustry.RemoveQueueFrom<City>(city);
		this.RemoveCity(city, true);
		city.ChangeOwner(newOwner);
		DepartmentOfIndustry newOwnerIndustry = newOwner.GetAgency<DepartmentOfIndustry>();
		if (newOwnerIndustry != null)
		{
			newOwnerIndustry.AddQueueTo(city);
		}
		newOwner.GetAgency<DepartmentOfTheInterior>().AddCity(city, true);
		city.Refresh(true);
		foreach (DepartmentOfHealth departmentOfHealth in new DepartmentOfHealth[] { base.Empire.GetAgency<DepartmentOfHealth>(), newOwner.GetAgency<DepartmentOfHealth>() })
		{
			if (departmentOfHealth != null)
			{
				departmentOfHealth.RefreshApprovalStatus();
			}
		}
		if (this.EventService != null)
		{
			this.EventService.Notify(new EventSwapCity(newOwner, city, base.Empire.Index, newOwner.Index, false));
		}
	}

	/// <summary>
	/// As a colonization, by a unit that resettles.
	/// </summary>
	private bool ResettlePreprocessor(OrderResettle order)
	{
		return this.ColonizePreprocessor(order);
	}

	private IEnumerator ResettleProcessor(OrderResettle order)
	{
		return this.ColonizeProcessor(order);
	}

	/// <summary>
	/// Each instruction dismisses an assimilated faction, or assimilates a minor faction whose
	/// villages the empire holds, within the empire's slots; the assimilation costs influence, as
	/// the assimilation formula gives it (an assimilation that takes the slot of a faction the
	/// same order dismisses costs as if that slot were free).
	/// </summary>
	private bool AssimilateFactionPreprocessor(OrderAssimilateFaction order)
	{
		if (order.Instructions == null || order.Instructions.Length == 0)
		{
			return false;
		}
		List<StaticString> assimilated = this.assimilatedFactions.Select((Faction faction) => faction.Name).ToList();
		float cost = 0f;
		for (int index = 0; index < order.Instructions.Length; index++)
		{
			OrderAssimilateFaction.AssimilationInstruction instruction = order.Instructions[index];
			Faction faction;
			if (!this.FactionDatabase.TryGetValue(instruction.FactionName, out faction) || !(faction is MinorFaction))
			{
				Diagnostics.LogError("Order preprocessing failed because '{0}' is no minor faction.", new object[]
				{
					instruction.FactionName
				});
				return false;
			}
			if (!instruction.AssimilationState)
			{
				if (!assimilated.Remove(instruction.FactionName))
				{
					Diagnostics.LogError("Order preprocessing failed because '{0}' is not assimilated.", new object[]
					{
						instruction.FactionName
					});
					return false;
				}
				continue;
			}
			if (assimilated.Contains(instruction.FactionName) || assimilated.Count >= DepartmentOfTheInterior.MaximumNumberOfAssimilatedEmpires || this.GetNumberOfConvertedOrPacifiedVillage((MinorFaction)faction, true) <= 0)
			{
				Diagnostics.LogError("Order preprocessing failed because '{0}' cannot be assimilated.", new object[]
				{
					instruction.FactionName
				});
				return false;
			}
			cost += DepartmentOfTheInterior.GetAssimilationCost(base.Empire as global::Empire, assimilated.Count - this.assimilatedFactions.Count);
			assimilated.Add(instruction.FactionName);
		}
		if (!this.departmentOfTheTreasury.CanAfford(cost, DepartmentOfTheTreasury.Resources.EmpirePoint))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot pay {0} for the assimilation.", new object[]
			{
				cost
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The instructions are carried out in their order; each assimilation is paid as it is made.
	/// </summary>
	private IEnumerator AssimilateFactionProcessor(OrderAssimilateFaction order)
	{
		for (int index = 0; index < order.Instructions.Length; index++)
		{
			OrderAssimilateFaction.AssimilationInstruction instruction = order.Instructions[index];
			Faction faction;
			if (!this.FactionDatabase.TryGetValue(instruction.FactionName, out faction))
			{
				continue;
			}
			if (!instruction.AssimilationState)
			{
				this.DeassimilateFaction(faction);
				continue;
			}
			float cost = DepartmentOfTheInterior.GetAssimilationCost(base.Empire as global::Empire, 0);
			if (!this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, -cost))
			{
				Diagnostics.LogError("Skipping the assimilation of '{0}' because the empire cannot pay it.", new object[]
				{
					instruction.FactionName
				});
				continue;
			}
			this.AssimilateMinorFaction(instruction.FactionName);
		}
		yield break;
	}

	/// <summary>
	/// The garrison's units leave the game.
	/// </summary>
	private void DisposeUnits(Garrison garrison)
	{
		foreach (Unit unit in garrison.StandardUnits.ToArray())
		{
			garrison.RemoveUnit(unit);
			this.GameEntityRepositoryService.Unregister(unit);
			unit.Dispose();
		}
	}
}
