using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The heroes' posts of an empire's AI: the assignation types (the slots of AssignationData and
/// HeroData), and, reckoned each turn, which cities of the other major empires are worth a spy,
/// the more the bigger. A city worth a spy that the empire can't see yet waits for an army to go
/// and look at it.
/// </summary>
public class AILayer_HeroAssignation : AILayer
{
	/// <summary>
	/// The names of the assignation types, in the order of AIHeroAssignationType: the slots of
	/// the needs of a garrison and of the fitness of a hero.
	/// </summary>
	public static readonly string[] HeroAssignationTypeNames = Enum.GetNames(typeof(AIHeroAssignationType));

	private readonly Dictionary<GameEntityGUID, float> infiltrationScoreByCityGUID = new Dictionary<GameEntityGUID, float>();

	private IVisibilityService visibilityService;

	public AILayer_HeroAssignation()
	{
	}

	/// <summary>
	/// How much a spy is wanted in the city (0 to 1); 0 for a city not worth one.
	/// </summary>
	public float GetAssignationScore(City city)
	{
		float score;
		if (city == null || !this.infiltrationScoreByCityGUID.TryGetValue(city.GUID, out score))
		{
			return 0f;
		}
		return score;
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			this.visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
		}
		base.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "AILayer_HeroAssignation_EvaluateNeeds", new AIEntity.AIAction(this.EvaluateNeeds), this);
	}

	/// <summary>
	/// Whether a spy waits to see the city before going for it: the city is worth a spy and the
	/// empire can't see it now.
	/// </summary>
	public bool IsSpyWaitingForVisibilityOn(City city)
	{
		if (city == null || !this.infiltrationScoreByCityGUID.ContainsKey(city.GUID))
		{
			return false;
		}
		return this.visibilityService == null || !this.visibilityService.IsWorldPositionVisibleFor(city.WorldPosition, base.AIEntity.Empire);
	}

	public override void Release()
	{
		this.infiltrationScoreByCityGUID.Clear();
		this.visibilityService = null;
		base.Release();
	}

	protected override void EvaluateNeeds(StaticString context, StaticString pass)
	{
		base.EvaluateNeeds(context, pass);
		this.RefreshInfiltrationTargets();
	}

	/// <summary>
	/// The cities of the other major empires, each scored by its population over the most
	/// populated of them.
	/// </summary>
	private void RefreshInfiltrationTargets()
	{
		this.infiltrationScoreByCityGUID.Clear();
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService == null) ? null : (gameService.Game as global::Game);
		if (game == null || game.Empires == null)
		{
			return;
		}
		List<City> cities = new List<City>();
		float maximumPopulation = 0f;
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			MajorEmpire majorEmpire = game.Empires[empireIndex] as MajorEmpire;
			if (majorEmpire == null || majorEmpire.Index == base.AIEntity.Empire.Index)
			{
				continue;
			}
			DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior == null)
			{
				continue;
			}
			for (int cityIndex = 0; cityIndex < departmentOfTheInterior.Cities.Count; cityIndex++)
			{
				City city = departmentOfTheInterior.Cities[cityIndex];
				cities.Add(city);
				maximumPopulation = Math.Max(maximumPopulation, city.GetPropertyValue(SimulationProperties.Population));
			}
		}
		for (int index = 0; index < cities.Count; index++)
		{
			float score = (maximumPopulation > 0f) ? (cities[index].GetPropertyValue(SimulationProperties.Population) / maximumPopulation) : 0f;
			if (score > 0f)
			{
				this.infiltrationScoreByCityGUID[cities[index].GUID] = score;
			}
		}
	}
}
