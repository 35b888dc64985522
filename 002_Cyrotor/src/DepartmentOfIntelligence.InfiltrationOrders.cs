using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The processors of the actions a spy takes in the city it has infiltrated. The server checks the
/// action (known, its prerequisites met by the empire's infiltrated spy, its costs affordable) and
/// draws the city's anti-spy check; each client applies the action's effect, makes the empire pay
/// its costs, rewards the spy, tells both empires, and applies to the spy what the check gave.
/// </summary>
[OrderProcessor(typeof(OrderTransferResourcesByInfiltration), "TransferResourcesByInfiltration")]
[OrderProcessor(typeof(OrderDamageFortificationByInfiltration), "DamageFortificationByInfiltration")]
[OrderProcessor(typeof(OrderInjureHeroByInfiltration), "InjureHeroByInfiltration")]
public partial class DepartmentOfIntelligence
{
	/// <summary>
	/// The robbed empire must keep a stock of the resource; the amount is never more than it holds.
	/// </summary>
	private bool TransferResourcesByInfiltrationPreprocessor(OrderTransferResourcesByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		DepartmentOfTheTreasury treasury = city.Empire.GetAgency<DepartmentOfTheTreasury>();
		float stock;
		if (treasury == null || !treasury.TryGetResourceStockValue(city.Empire.SimulationObject, order.ResourceName, out stock, true))
		{
			Diagnostics.LogError("Order preprocessing failed because the empire of the city has no stock of '{0}'.", order.ResourceName);
			return false;
		}
		order.Amount = Math.Min(order.Amount, Math.Max(0f, stock));
		return true;
	}

	/// <summary>
	/// The amount goes from the stock of the city's empire to the spy's empire's.
	/// </summary>
	private IEnumerator TransferResourcesByInfiltrationProcessor(OrderTransferResourcesByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		if (order.Amount > 0f && city.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(city.Empire.SimulationObject, order.ResourceName, -order.Amount))
		{
			base.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(base.Empire.SimulationObject, order.ResourceName, order.Amount);
		}
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The boosters the action activates must be known; the server gives them their GUIDs.
	/// </summary>
	private bool DamageFortificationByInfiltrationPreprocessor(OrderDamageFortificationByInfiltration order)
	{
		City city;
		return this.PreprocessInfiltrationAction(order, out city) && this.PreprocessInfiltrationBoosters(order);
	}

	/// <summary>
	/// The city loses InstantDamagePercent of its maximum defense points at once (down to 0), and
	/// the action's boosters start.
	/// </summary>
	private IEnumerator DamageFortificationByInfiltrationProcessor(OrderDamageFortificationByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		float defense = city.GetPropertyBaseValue(SimulationProperties.CityDefensePoint);
		float damage = city.GetPropertyValue(SimulationProperties.MaximumCityDefensePoint) * order.InstantDamagePercent;
		city.SetPropertyBaseValue(SimulationProperties.CityDefensePoint, Math.Max(0f, defense - damage));
		city.Refresh(false);
		this.ActivateInfiltrationBoosters(order, city);
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The hero must be the governor of the infiltrated city.
	/// </summary>
	private bool InjureHeroByInfiltrationPreprocessor(OrderInjureHeroByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		if (city.Hero == null || city.Hero.GUID != order.HeroGUID)
		{
			Diagnostics.LogError("Order preprocessing failed because the hero is not the governor of the city.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The governor is injured by its empire and leaves the city.
	/// </summary>
	private IEnumerator InjureHeroByInfiltrationProcessor(OrderInjureHeroByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		if (city.Hero != null && city.Hero.GUID == order.HeroGUID)
		{
			city.Empire.GetAgency<DepartmentOfEducation>().InjureHero(city.Hero, true);
		}
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The server's check of every infiltration action: the action is known, the city is a foreign
	/// one where the empire's spy is infiltrated, the action's prerequisites hold for the spy and
	/// its costs (written into the order) are affordable. Then the city's anti-spy check is drawn.
	/// </summary>
	private bool PreprocessInfiltrationAction(IOrderByInfiltration order, out City city)
	{
		city = null;
		IDatabase<InfiltrationAction> database = Databases.GetDatabase<InfiltrationAction>(false);
		InfiltrationAction infiltrationAction;
		Unit spy;
		InfiltrationProcessus.InfiltrationState infiltrationState;
		if (database == null || !database.TryGetValue(order.InfiltrationActionName, out infiltrationAction) || !DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null || city.Empire == base.Empire)
		{
			Diagnostics.LogError("Order preprocessing failed because the infiltration action '{0}' or its city is unknown.", order.InfiltrationActionName);
			return false;
		}
		if (!this.TryGetSpyOnGarrison(city.GUID, out spy, out infiltrationState) || infiltrationState != InfiltrationProcessus.InfiltrationState.Infiltrated)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire has no spy infiltrated in the city.");
			return false;
		}
		List<StaticString> failures = new List<StaticString>();
		if (!infiltrationAction.CanExecute(InfiltrationAction.CreateContext((global::Empire)base.Empire, city.GUID), ref failures))
		{
			Diagnostics.LogError("Order preprocessing failed because the infiltration action cannot be taken ({0}).", (failures.Count > 0) ? failures[0] : StaticString.Empty);
			return false;
		}
		bool? affordable = true;
		InfiltrationAction.ComputeConstructionCost((global::Empire)base.Empire, order, ref affordable);
		if (affordable == false)
		{
			Diagnostics.LogError("Order preprocessing failed because the empire cannot afford the infiltration action.");
			return false;
		}
		order.AntiSpyResult = DepartmentOfIntelligence.DrawAntiSpyResult(city, this.random.NextDouble());
		return true;
	}

	/// <summary>
	/// The boosters must be in the database; one GUID is reserved for each, in a row (the order
	/// carries the first).
	/// </summary>
	private bool PreprocessInfiltrationBoosters(OrderBuyoutAndActivateBoosterByInfiltration order)
	{
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		for (int index = 0; index < order.BoosterDeclarations.Length; index++)
		{
			if (database == null || !database.TryGetValue(order.BoosterDeclarations[index].BoosterDefinitionName, out boosterDefinition))
			{
				Diagnostics.LogError("Order preprocessing failed because the booster '{0}' is unknown.", order.BoosterDeclarations[index].BoosterDefinitionName);
				return false;
			}
		}
		if (order.BoosterDeclarations.Length == 0)
		{
			return true;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		if (gameEntityRepositoryService == null)
		{
			return false;
		}
		order.BoosterGameEntityGUID = (ulong)gameEntityRepositoryService.GenerateGUID();
		for (int index = 1; index < order.BoosterDeclarations.Length; index++)
		{
			gameEntityRepositoryService.GenerateGUID();
		}
		return true;
	}

	/// <summary>
	/// The action's boosters start on the city for its owner, or on the spy's own empire when the
	/// order says so, for the action's duration (else the booster's own).
	/// </summary>
	private void ActivateInfiltrationBoosters(OrderBuyoutAndActivateBoosterByInfiltration order, City city)
	{
		IDatabase<BoosterDefinition> database = Databases.GetDatabase<BoosterDefinition>(false);
		Cyrotor.Unity.Game.Empire owner = order.ActivateOnInstigator ? base.Empire : city.Empire;
		SimulationObjectWrapper context = order.ActivateOnInstigator ? base.Empire : city;
		DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment = owner.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		BoosterDefinition boosterDefinition;
		for (int index = 0; index < order.BoosterDeclarations.Length; index++)
		{
			if (database == null || !database.TryGetValue(order.BoosterDeclarations[index].BoosterDefinitionName, out boosterDefinition))
			{
				continue;
			}
			int duration = (order.BoosterDeclarations[index].Duration > 0) ? order.BoosterDeclarations[index].Duration : DepartmentOfPlanificationAndDevelopment.GetBoosterDurationWithBonus(owner, context.SimulationObject, boosterDefinition);
			departmentOfPlanificationAndDevelopment.AddBooster(new Booster((GameEntityGUID)(order.BoosterGameEntityGUID + (ulong)index), boosterDefinition, context, base.Empire.Index, duration), (game != null) ? game.Turn : 0);
		}
	}

	/// <summary>
	/// What every infiltration action does after its effect: the empire pays the costs, the spy
	/// gains the action's experience and seniority, both empires are told, and the spy suffers the
	/// anti-spy check's result: wounded, injured or captured, it leaves the city (injured, it heals
	/// at home; captured, the city's empire holds it).
	/// </summary>
	private void EndInfiltrationAction(IOrderByInfiltration order, City city)
	{
		global::Empire empire = (global::Empire)base.Empire;
		InfiltrationAction.TryTransferResources(empire, order);
		InfiltrationAction.ApplyExperienceReward(empire, order);
		InfiltrationAction.TryNotifyInfiltrationActionResult(empire, empire, order);
		InfiltrationAction.TryNotifyInfiltrationActionResult(city.Empire, empire, order);
		Unit spy;
		InfiltrationProcessus.InfiltrationState infiltrationState;
		if (order.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Nothing || order.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Success || !this.TryGetSpyOnGarrison(city.GUID, out spy, out infiltrationState))
		{
			return;
		}
		this.StopInfiltration(spy);
		if (order.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Injured)
		{
			base.Empire.GetAgency<DepartmentOfEducation>().InjureHero(spy, true);
		}
		else if (order.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Captured)
		{
			city.Empire.GetAgency<DepartmentOfEducation>().CaptureHero(spy, base.Empire.Index);
		}
	}
}
