using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of intelligence's processor of the order that sends a spy into a foreign city
/// or calls it back.
/// </summary>
[OrderProcessor(typeof(OrderToggleInfiltration), "ToggleInfiltration")]
public partial class DepartmentOfIntelligence
{
	/// <summary>
	/// Going in: a spy hero of the empire, neither locked nor captive, into a foreign city that no
	/// other empire besieges and that the empire does not spy yet; sent from the espionage screen,
	/// the empire must also afford the infiltration cost. Coming back: a ground infiltration is
	/// stopped while it goes on, a spy is called back unless its city is besieged.
	/// </summary>
	private bool ToggleInfiltrationPreprocessor(OrderToggleInfiltration order)
	{
		Unit hero = this.GetEmpireHero(order.HeroGuid);
		City city;
		if (hero == null || !DepartmentOfIntelligence.TryGetEntity<City>(order.CityGuid, out city))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not one of the empire's or the city is unknown.");
			return false;
		}
		if (!order.ToggleState)
		{
			if (order.IsAGroundInfiltration ? !this.IsStopInfiltrationValid(hero, city) : !this.CanUnassignSpy(hero))
			{
				Diagnostics.LogError("Order preprocessing failed because the spy cannot be called back.");
				return false;
			}
			return true;
		}
		if (!DepartmentOfEducation.CanAssignHero(hero) || !hero.CheckUnitAbility(UnitAbility.ReadonlySpy, -1))
		{
			Diagnostics.LogError("Order preprocessing failed because the hero cannot spy.");
			return false;
		}
		if (city.BesiegingEmpire != null && city.BesiegingEmpire != base.Empire)
		{
			Diagnostics.LogError("Order preprocessing failed because another empire besieges the city.");
			return false;
		}
		List<StaticString> failures = new List<StaticString>();
		float infiltrationCost;
		this.CanBeInfiltrate(city, out infiltrationCost, failures);
		if (order.IsAGroundInfiltration)
		{
			failures.Remove(DepartmentOfIntelligence.CannotAffordInfiltration);
		}
		if (failures.Count > 0)
		{
			Diagnostics.LogError("Order preprocessing failed because the city cannot be infiltrated ({0}).", failures[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// A spy sent from the screen pays the cost and leaves its garrison; a ground infiltration is
	/// made by the army's hero on the spot. Calling back ends the infiltration.
	/// </summary>
	private IEnumerator ToggleInfiltrationProcessor(OrderToggleInfiltration order)
	{
		Unit hero = this.GetEmpireHero(order.HeroGuid);
		City city;
		if (hero == null || !DepartmentOfIntelligence.TryGetEntity<City>(order.CityGuid, out city))
		{
			yield break;
		}
		if (!order.ToggleState)
		{
			this.StopInfiltration(hero);
			yield break;
		}
		if (!order.IsAGroundInfiltration)
		{
			float infiltrationCost = DepartmentOfIntelligence.ComputeInfiltrationCost((global::Empire)base.Empire, city);
			base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.InfiltrationCost, -infiltrationCost);
			base.Empire.GetAgency<DepartmentOfEducation>().UnassignHero(hero);
		}
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		this.StartInfiltration(hero, city, order.IsAGroundInfiltration, (game != null) ? game.Turn : 0);
	}

	private Unit GetEmpireHero(GameEntityGUID heroGuid)
	{
		DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation == null)
		{
			return null;
		}
		for (int index = 0; index < departmentOfEducation.Heroes.Count; index++)
		{
			if (departmentOfEducation.Heroes[index].GUID == heroGuid)
			{
				return departmentOfEducation.Heroes[index];
			}
		}
		return null;
	}
}
