using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// More actions a spy takes in the city it has infiltrated, checked and ended as the others are
/// (see DepartmentOfIntelligence.InfiltrationOrders.cs).
/// </summary>
[OrderProcessor(typeof(OrderUnlockTechnologyByInfiltration), "UnlockTechnologyByInfiltration")]
[OrderProcessor(typeof(OrderDamageGovernorByInfiltration), "DamageGovernorByInfiltration")]
[OrderProcessor(typeof(OrderCaptureHeroByInfiltration), "CaptureHeroByInfiltration")]
[OrderProcessor(typeof(OrderBuyoutAndActivateBoosterByInfiltration), "BuyoutAndActivateBoosterByInfiltration")]
[OrderProcessor(typeof(OrderStartLeechByInfiltration), "StartLeechByInfiltration")]
public partial class DepartmentOfIntelligence
{
	/// <summary>
	/// Each technology must be known, researched by the city's empire and not yet by the spy's.
	/// </summary>
	private bool UnlockTechnologyByInfiltrationPreprocessor(OrderUnlockTechnologyByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
		DepartmentOfScience target = city.Empire.GetAgency<DepartmentOfScience>();
		DepartmentOfScience thief = base.Empire.GetAgency<DepartmentOfScience>();
		foreach (StaticString technologyName in order.TechnologyDefinitionNames)
		{
			if (database == null || !database.ContainsKey(technologyName) || target.GetTechnologyState(technologyName) != DepartmentOfScience.ConstructibleElement.State.Researched || thief.GetTechnologyState(technologyName) == DepartmentOfScience.ConstructibleElement.State.Researched)
			{
				Diagnostics.LogError("Order preprocessing failed because the technology '{0}' cannot be stolen.", technologyName);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The spy's empire gets the technologies.
	/// </summary>
	private IEnumerator UnlockTechnologyByInfiltrationProcessor(OrderUnlockTechnologyByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		DepartmentOfScience departmentOfScience = base.Empire.GetAgency<DepartmentOfScience>();
		foreach (StaticString technologyName in order.TechnologyDefinitionNames)
		{
			departmentOfScience.UnlockTechnology(technologyName, true);
		}
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The city must have a governor; the boosters the action activates must be known.
	/// </summary>
	private bool DamageGovernorByInfiltrationPreprocessor(OrderDamageGovernorByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		if (city.Hero == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the city has no governor.");
			return false;
		}
		return this.PreprocessInfiltrationBoosters(order);
	}

	/// <summary>
	/// The governor loses InstantDamagePercent of its maximum health at once (down to 0), and the
	/// action's boosters start.
	/// </summary>
	private IEnumerator DamageGovernorByInfiltrationProcessor(OrderDamageGovernorByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		if (city.Hero != null)
		{
			float health = city.Hero.GetPropertyBaseValue(SimulationProperties.Health);
			float damage = city.Hero.GetPropertyValue(SimulationProperties.MaximumHealth) * order.InstantDamagePercent;
			city.Hero.SetPropertyBaseValue(SimulationProperties.Health, Math.Max(0f, health - damage));
			city.Hero.Refresh(false);
		}
		this.ActivateInfiltrationBoosters(order, city);
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The city must have a governor.
	/// </summary>
	private bool CaptureHeroByInfiltrationPreprocessor(OrderCaptureHeroByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		if (city.Hero == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the city has no governor.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The spy's empire holds the governor captive.
	/// </summary>
	private IEnumerator CaptureHeroByInfiltrationProcessor(OrderCaptureHeroByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		if (city.Hero != null)
		{
			base.Empire.GetAgency<DepartmentOfEducation>().CaptureHero(city.Hero, city.Empire.Index);
		}
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The boosters the action activates must be known; the server gives them their GUIDs.
	/// </summary>
	private bool BuyoutAndActivateBoosterByInfiltrationPreprocessor(OrderBuyoutAndActivateBoosterByInfiltration order)
	{
		City city;
		return this.PreprocessInfiltrationAction(order, out city) && this.PreprocessInfiltrationBoosters(order);
	}

	/// <summary>
	/// The action's boosters start.
	/// </summary>
	private IEnumerator BuyoutAndActivateBoosterByInfiltrationProcessor(OrderBuyoutAndActivateBoosterByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		this.ActivateInfiltrationBoosters(order, city);
		this.EndInfiltrationAction(order, city);
	}

	/// <summary>
	/// The leeches must be known; the server gives each its GUID.
	/// </summary>
	private bool StartLeechByInfiltrationPreprocessor(OrderStartLeechByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		IDatabase<LeechDefinition> database = Databases.GetDatabase<LeechDefinition>(false);
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		if (database == null || gameEntityRepositoryService == null)
		{
			return false;
		}
		order.LeechGuid = new GameEntityGUID[order.LeechDescriptions.Length];
		for (int index = 0; index < order.LeechDescriptions.Length; index++)
		{
			if (!database.ContainsKey(order.LeechDescriptions[index].LeechDefinitionName))
			{
				Diagnostics.LogError("Order preprocessing failed because the leech '{0}' is unknown.", order.LeechDescriptions[index].LeechDefinitionName);
				return false;
			}
			order.LeechGuid[index] = gameEntityRepositoryService.GenerateGUID();
		}
		return true;
	}

	/// <summary>
	/// Each leech starts on the city for the spy's empire; one the empire already has there on the
	/// same property and path takes the new definition and duration instead.
	/// </summary>
	private IEnumerator StartLeechByInfiltrationProcessor(OrderStartLeechByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		IDatabase<LeechDefinition> database = Databases.GetDatabase<LeechDefinition>(false);
		ILeechService leechService = Services.GetService<IGameService>().Game.Services.GetService<ILeechService>();
		LeechDefinition leechDefinition;
		for (int index = 0; index < order.LeechDescriptions.Length; index++)
		{
			if (database == null || !database.TryGetValue(order.LeechDescriptions[index].LeechDefinitionName, out leechDefinition))
			{
				continue;
			}
			Leech existing = null;
			foreach (Leech leech in leechService.GetLeechesOn(city))
			{
				if (leech.LeecherEmpire == base.Empire && leech.LeechDefinition.LeechedPropertyName == leechDefinition.LeechedPropertyName && leech.LeechDefinition.ValidationPath.ToString() == leechDefinition.ValidationPath.ToString())
				{
					existing = leech;
					break;
				}
			}
			if (existing != null)
			{
				leechService.ReplaceLeechDefinition(existing.GUID, leechDefinition, order.LeechDescriptions[index].Duration);
			}
			else
			{
				leechService.CreateLeech<City>(order.LeechGuid[index], leechDefinition, (global::Empire)base.Empire, city, order.LeechDescriptions[index].Duration);
			}
		}
		this.EndInfiltrationAction(order, city);
	}
}
