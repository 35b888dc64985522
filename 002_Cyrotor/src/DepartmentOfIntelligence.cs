using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The department of espionage: the empire's heroes sent as spies into foreign cities, how far
/// each has infiltrated, the infiltration actions they take there, and the anti-spy checks the
/// cities run against them.
/// A spy is a hero with an infiltration process on a city: it goes in (OnGoing) for as many turns
/// as its infiltration cooldown, then is Infiltrated. Its spied garrison (a simulation object
/// under the hero, one per spied city) stocks the infiltration points the spy earns each turn;
/// the stock gives the infiltration level, and the actions taken there give seniority.
/// </summary>
public partial class DepartmentOfIntelligence : Agency, IXmlSerializable
{
	/// <summary>
	/// The registry values of the rules (each with its default): the infiltration points a level
	/// costs (base * level ^ exponent), the infiltration cost of a city (base + per population),
	/// and the weight of each anti-spy result (at zero anti-spy, and per anti-spy point).
	/// </summary>
	public static class Registers
	{
		public const string InfiltrateLevelBaseCost = "Gameplay/Agencies/DepartmentOfIntelligence/InfiltrateLevelBaseCost";

		public const string InfiltrateLevelExponent = "Gameplay/Agencies/DepartmentOfIntelligence/InfiltrateLevelExponent";

		public const string InfiltrationBaseCost = "Gameplay/Agencies/DepartmentOfIntelligence/InfiltrationBaseCost";

		public const string InfiltrationCostPerPopulation = "Gameplay/Agencies/DepartmentOfIntelligence/InfiltrationCostPerPopulation";

		public const string AntiSpyResultWeights = "Gameplay/Agencies/DepartmentOfIntelligence/AntiSpyResults/{0}/Weight";

		public const string AntiSpyResultWeightsPerPoint = "Gameplay/Agencies/DepartmentOfIntelligence/AntiSpyResults/{0}/WeightPerAntiSpyPoint";
	}

	public static readonly StaticString SpiedGarrisonClassName = new StaticString("ClassSpiedGarrison");

	public static readonly StaticString CannotInfiltrateOwnCity = new StaticString("EspionageCannotInfiltrateOwnCity");

	public static readonly StaticString CannotInfiltrateTwice = new StaticString("EspionageCityAlreadyInfiltrated");

	public static readonly StaticString CannotAffordInfiltration = new StaticString("EspionageCannotAffordInfiltration");

	/// <summary>
	/// The results an anti-spy check may give, in the order the anti-spy panels show them.
	/// </summary>
	private static readonly DepartmentOfIntelligence.AntiSpyResult[] antiSpyResults = new DepartmentOfIntelligence.AntiSpyResult[]
	{
		DepartmentOfIntelligence.AntiSpyResult.Nothing,
		DepartmentOfIntelligence.AntiSpyResult.Wounded,
		DepartmentOfIntelligence.AntiSpyResult.Injured,
		DepartmentOfIntelligence.AntiSpyResult.Captured
	};

	private static readonly float[] defaultAntiSpyResultWeights = new float[] { 100f, 0f, 0f, 0f };

	private static readonly float[] defaultAntiSpyResultWeightsPerPoint = new float[] { -1f, 0.5f, 0.3f, 0.2f };

	private readonly List<InfiltrationProcessus> infiltrationProcesses = new List<InfiltrationProcessus>();

	private readonly List<SpiedGarrison> spiedGarrisons = new List<SpiedGarrison>();

	private readonly System.Random random = new System.Random();

	public DepartmentOfIntelligence(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// What an anti-spy check did to the spy: None when no check was made, Nothing when the spy
	/// went unnoticed, Wounded or Injured when it was hurt, Captured when it was taken, Success
	/// when the infiltration action succeeded.
	/// </summary>
	public enum AntiSpyResult
	{
		None,
		Nothing,
		Wounded,
		Injured,
		Captured,
		Success
	}

	public event CollectionChangeEventHandler InfiltrationProcessCollectionChange;

	public event EventHandler<InfiltrationEventArgs> InfiltrationStateChange;

	public event EventHandler<InfiltrationEventArgs> InfiltrationLevelChange;

	public event EventHandler<InfiltrationEventArgs> InfiltrationSeniorityChange;

	public ReadOnlyCollection<InfiltrationProcessus> InfiltrationProcesses
	{
		get
		{
			return this.infiltrationProcesses.AsReadOnly();
		}
	}

	/// <summary>
	/// The garrisons the empire's spies are in (or going in), one per spied city.
	/// </summary>
	public List<SpiedGarrison> SpiedGarrisons
	{
		get
		{
			return this.spiedGarrisons;
		}
	}

	/// <summary>
	/// The results an anti-spy check may give (what FillAntiSpyPercentArray weighs, in that order).
	/// </summary>
	public static DepartmentOfIntelligence.AntiSpyResult[] GetAntiSpyResults()
	{
		return (DepartmentOfIntelligence.AntiSpyResult[])DepartmentOfIntelligence.antiSpyResults.Clone();
	}

	public static float GetCityAntiSpyValue(City city)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		return city.GetPropertyValue(SimulationProperties.NetCityAntiSpy);
	}

	/// <summary>
	/// The weight of each anti-spy result for that anti-spy value (a result's weight at zero
	/// anti-spy plus its weight per point, never below zero), and their sum.
	/// </summary>
	public static void FillAntiSpyPercentArray(float antiSpyValue, out float[] antiSpyPercentArray, out float antiSpyArraySum)
	{
		antiSpyPercentArray = new float[DepartmentOfIntelligence.antiSpyResults.Length];
		antiSpyArraySum = 0f;
		for (int index = 0; index < antiSpyPercentArray.Length; index++)
		{
			string resultName = DepartmentOfIntelligence.antiSpyResults[index].ToString();
			float weight = DepartmentOfIntelligence.GetRegistryValue(string.Format(DepartmentOfIntelligence.Registers.AntiSpyResultWeights, resultName), DepartmentOfIntelligence.defaultAntiSpyResultWeights[index]);
			float weightPerPoint = DepartmentOfIntelligence.GetRegistryValue(string.Format(DepartmentOfIntelligence.Registers.AntiSpyResultWeightsPerPoint, resultName), DepartmentOfIntelligence.defaultAntiSpyResultWeightsPerPoint[index]);
			antiSpyPercentArray[index] = Math.Max(0f, weight + weightPerPoint * antiSpyValue);
			antiSpyArraySum += antiSpyPercentArray[index];
		}
	}

	/// <summary>
	/// The chance (0 to 1) that an anti-spy check of the city gives that result.
	/// </summary>
	public static float GetAntiSpyResultProbability(City city, DepartmentOfIntelligence.AntiSpyResult antiSpyResult)
	{
		int index = Array.IndexOf(DepartmentOfIntelligence.antiSpyResults, antiSpyResult);
		if (index < 0)
		{
			return 0f;
		}
		float[] weights;
		float sum;
		DepartmentOfIntelligence.FillAntiSpyPercentArray(DepartmentOfIntelligence.GetCityAntiSpyValue(city), out weights, out sum);
		if (sum <= 0f)
		{
			return (antiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Nothing) ? 1f : 0f;
		}
		return weights[index] / sum;
	}

	/// <summary>
	/// Draws the result of an anti-spy check of the city, a value in [0, 1) choosing among the
	/// results by their weights.
	/// </summary>
	public static DepartmentOfIntelligence.AntiSpyResult DrawAntiSpyResult(City city, double draw)
	{
		float[] weights;
		float sum;
		DepartmentOfIntelligence.FillAntiSpyPercentArray(DepartmentOfIntelligence.GetCityAntiSpyValue(city), out weights, out sum);
		if (sum <= 0f)
		{
			return DepartmentOfIntelligence.AntiSpyResult.Nothing;
		}
		float threshold = (float)draw * sum;
		for (int index = 0; index < weights.Length; index++)
		{
			if (threshold < weights[index])
			{
				return DepartmentOfIntelligence.antiSpyResults[index];
			}
			threshold -= weights[index];
		}
		return DepartmentOfIntelligence.antiSpyResults[DepartmentOfIntelligence.antiSpyResults.Length - 1];
	}

	/// <summary>
	/// The stock of infiltration points that the level takes: base * level ^ exponent (zero for
	/// level zero and below).
	/// </summary>
	public static float ComputeInfiltrateLevelInInfiltratePointStock(SimulationObject context, float infiltrateLevel)
	{
		if (infiltrateLevel <= 0f)
		{
			return 0f;
		}
		float baseCost = DepartmentOfIntelligence.GetRegistryValue(DepartmentOfIntelligence.Registers.InfiltrateLevelBaseCost, 20f);
		float exponent = DepartmentOfIntelligence.GetRegistryValue(DepartmentOfIntelligence.Registers.InfiltrateLevelExponent, 1.5f);
		return baseCost * (float)Math.Pow(infiltrateLevel, exponent);
	}

	/// <summary>
	/// The level a stock of infiltration points reaches: the highest level whose stock it holds.
	/// </summary>
	public static int ComputeInfiltrateLevel(SimulationObject context, float infiltrationPointStock)
	{
		int level = 0;
		while (level < 1000 && DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(context, level + 1) <= infiltrationPointStock)
		{
			level++;
		}
		return level;
	}

	/// <summary>
	/// What sending a spy into the city costs the empire: a base plus a part per population of the
	/// city, scaled by the city's infiltration cost property.
	/// </summary>
	public static float ComputeInfiltrationCost(global::Empire empire, City city)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		float baseCost = DepartmentOfIntelligence.GetRegistryValue(DepartmentOfIntelligence.Registers.InfiltrationBaseCost, 50f);
		float costPerPopulation = DepartmentOfIntelligence.GetRegistryValue(DepartmentOfIntelligence.Registers.InfiltrationCostPerPopulation, 10f);
		float cost = baseCost + costPerPopulation * city.GetPropertyValue(SimulationProperties.Population);
		float modifier = city.GetPropertyValue(DepartmentOfTheTreasury.Resources.InfiltrationCost);
		if (modifier > 0f)
		{
			cost *= modifier;
		}
		return cost;
	}

	/// <summary>
	/// The turns the hero still needs to be infiltrated (its infiltration cooldown, rounded up).
	/// </summary>
	public static int InfiltrationRemainingTurns(Unit hero)
	{
		if (hero == null)
		{
			return 0;
		}
		return Math.Max(0, (int)Math.Ceiling((double)hero.GetPropertyValue(SimulationProperties.InfiltrationCooldown)));
	}

	/// <summary>
	/// Whether the empire already has a spy going into (or in) the garrison.
	/// </summary>
	public static bool IsGarrisonAlreadyUnderInfiltrationProcessus(GameEntityGUID garrisonGuid, Cyrotor.Unity.Game.Empire empire)
	{
		if (empire == null)
		{
			return false;
		}
		DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
		return agency != null && agency.infiltrationProcesses.Exists((InfiltrationProcessus match) => match.GarrisonGuid == garrisonGuid && match.SpyState != InfiltrationProcessus.InfiltrationState.None);
	}

	/// <summary>
	/// The seniority an action gives the spy's garrison: the action's own, plus one per level the
	/// action is above the spy's infiltration level there.
	/// </summary>
	public static float ComputeInfiltrationActionSeniority(global::Empire empire, Unit hero, InfiltrationAction action)
	{
		if (action == null)
		{
			throw new ArgumentNullException("action");
		}
		float seniority = action.Senority;
		if (empire != null && hero != null)
		{
			DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
			int level;
			int increment;
			if (agency != null && agency.GetHeroinfiltrationLevel(hero, out level, out increment) && action.Level > level)
			{
				seniority += action.Level - level;
			}
		}
		return seniority;
	}

	public InfiltrationProcessus.InfiltrationState GetHeroInfiltrationProcessusState(GameEntityGUID heroGuid)
	{
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == heroGuid);
		return (process != null) ? process.SpyState : InfiltrationProcessus.InfiltrationState.None;
	}

	public bool TryGetGarrisonForSpy(Unit spy, out IGarrison garrison, out InfiltrationProcessus.InfiltrationState infiltrationState)
	{
		if (spy == null)
		{
			garrison = null;
			infiltrationState = InfiltrationProcessus.InfiltrationState.None;
			return false;
		}
		return this.TryGetGarrisonForSpy(spy.GUID, out garrison, out infiltrationState);
	}

	/// <summary>
	/// The garrison the hero spies, and how far it is.
	/// </summary>
	public bool TryGetGarrisonForSpy(GameEntityGUID spyGuid, out IGarrison garrison, out InfiltrationProcessus.InfiltrationState infiltrationState)
	{
		garrison = null;
		infiltrationState = InfiltrationProcessus.InfiltrationState.None;
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == spyGuid);
		if (process == null)
		{
			return false;
		}
		infiltrationState = process.SpyState;
		return DepartmentOfIntelligence.TryGetEntity<IGarrison>(process.GarrisonGuid, out garrison);
	}

	public bool TryGetSpyOnGarrison(IGarrison garrison, out Unit spy, out InfiltrationProcessus.InfiltrationState infiltrationState)
	{
		if (garrison == null)
		{
			spy = null;
			infiltrationState = InfiltrationProcessus.InfiltrationState.None;
			return false;
		}
		return this.TryGetSpyOnGarrison(garrison.GUID, out spy, out infiltrationState);
	}

	/// <summary>
	/// The empire's spy in the garrison, and how far it is.
	/// </summary>
	public bool TryGetSpyOnGarrison(GameEntityGUID garrisonGuid, out Unit spy, out InfiltrationProcessus.InfiltrationState infiltrationState)
	{
		spy = null;
		infiltrationState = InfiltrationProcessus.InfiltrationState.None;
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.GarrisonGuid == garrisonGuid);
		if (process == null)
		{
			return false;
		}
		infiltrationState = process.SpyState;
		return DepartmentOfIntelligence.TryGetEntity<Unit>(process.HeroGuid, out spy);
	}

	/// <summary>
	/// The spy's infiltration level in its garrison, and the levels its current stock is worth
	/// beyond it (what the stock pays for above the level reached).
	/// </summary>
	public bool GetHeroinfiltrationLevel(Unit hero, out int infiltrationLevel, out int infiltrationIncrement)
	{
		infiltrationLevel = 0;
		infiltrationIncrement = 0;
		if (hero == null)
		{
			return false;
		}
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == hero.GUID);
		if (process == null)
		{
			return false;
		}
		return this.ComputeCurrentInfiltrationLevel(process.GarrisonGuid, out infiltrationLevel, out infiltrationIncrement);
	}

	/// <summary>
	/// The level reached in the spied garrison, and the levels the stock is worth above it.
	/// </summary>
	public bool ComputeCurrentInfiltrationLevel(GameEntityGUID garrisonGuid, out int infiltrationLevel, out int infiltrationIncrement)
	{
		infiltrationLevel = 0;
		infiltrationIncrement = 0;
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == garrisonGuid);
		if (spiedGarrison == null)
		{
			return false;
		}
		infiltrationLevel = (int)spiedGarrison.GetPropertyValue(SimulationProperties.InfiltrateLevel);
		float stock;
		if (this.TryGetInfiltrationStockValue(garrisonGuid, out stock))
		{
			infiltrationIncrement = Math.Max(0, DepartmentOfIntelligence.ComputeInfiltrateLevel(spiedGarrison.SimulationObject, stock) - infiltrationLevel);
		}
		return true;
	}

	/// <summary>
	/// The turns the spy needs before its stock reaches the next level, at the points it earns a
	/// turn; int.MaxValue when it earns none.
	/// </summary>
	public int GetHeroNumberOfTurnBeforeInfiltrationLevel(Unit hero)
	{
		if (hero == null)
		{
			return int.MaxValue;
		}
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == hero.GUID);
		SpiedGarrison spiedGarrison = (process != null) ? this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == process.GarrisonGuid) : null;
		if (spiedGarrison == null)
		{
			return int.MaxValue;
		}
		float perTurn = spiedGarrison.GetPropertyValue(SimulationProperties.NetInfiltrationPoint);
		if (perTurn <= 0f)
		{
			return int.MaxValue;
		}
		float stock;
		this.TryGetInfiltrationStockValue(spiedGarrison.GUID, out stock);
		int level = DepartmentOfIntelligence.ComputeInfiltrateLevel(spiedGarrison.SimulationObject, stock);
		float needed = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(spiedGarrison.SimulationObject, level + 1) - stock;
		return Math.Max(1, (int)Math.Ceiling((double)(needed / perTurn)));
	}

	public bool TryGetInfiltrationStockValue(GameEntityGUID garrisonGuid, out float value)
	{
		value = 0f;
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == garrisonGuid);
		DepartmentOfTheTreasury treasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (spiedGarrison == null || treasury == null)
		{
			return false;
		}
		return treasury.TryGetResourceStockValue(spiedGarrison.SimulationObject, DepartmentOfTheTreasury.Resources.InfiltrationPoint, out value, true);
	}

	/// <summary>
	/// Adds the amount (negative: spends it) to the stock of the spied garrison, then sets its
	/// level from the stock.
	/// </summary>
	public bool TryTransferInfiltrationStock(GameEntityGUID garrisonGuid, float amount)
	{
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == garrisonGuid);
		DepartmentOfTheTreasury treasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (spiedGarrison == null || treasury == null)
		{
			return false;
		}
		if (!treasury.TryTransferResources(spiedGarrison.SimulationObject, DepartmentOfTheTreasury.Resources.InfiltrationPoint, amount))
		{
			return false;
		}
		this.UpdateInfiltrationLevel(spiedGarrison);
		return true;
	}

	/// <summary>
	/// Whether a spy may be sent into the city, with the reasons when not: not one of the empire's
	/// own cities, no spy of the empire there already, and the cost (given back) affordable.
	/// </summary>
	public bool CanBeInfiltrate(City city, out float infiltrationCost, List<StaticString> failures)
	{
		infiltrationCost = 0f;
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		bool result = true;
		if (city.Empire == base.Empire)
		{
			DepartmentOfIntelligence.AddFailure(failures, DepartmentOfIntelligence.CannotInfiltrateOwnCity);
			result = false;
		}
		if (DepartmentOfIntelligence.IsGarrisonAlreadyUnderInfiltrationProcessus(city.GUID, base.Empire))
		{
			DepartmentOfIntelligence.AddFailure(failures, DepartmentOfIntelligence.CannotInfiltrateTwice);
			result = false;
		}
		infiltrationCost = DepartmentOfIntelligence.ComputeInfiltrationCost((global::Empire)base.Empire, city);
		DepartmentOfTheTreasury treasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (treasury != null && !treasury.CanAfford(infiltrationCost, DepartmentOfTheTreasury.Resources.InfiltrationCost))
		{
			DepartmentOfIntelligence.AddFailure(failures, DepartmentOfIntelligence.CannotAffordInfiltration);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// A spy may be called back unless the city it spies is under siege.
	/// </summary>
	public bool CanUnassignSpy(Unit spy)
	{
		IGarrison garrison;
		InfiltrationProcessus.InfiltrationState infiltrationState;
		if (!this.TryGetGarrisonForSpy(spy, out garrison, out infiltrationState))
		{
			return true;
		}
		City city = garrison as City;
		return city == null || city.BesiegingEmpire == null;
	}

	/// <summary>
	/// A ground infiltration may be stopped by the hero doing it, in the city it goes into, while
	/// it is still going on.
	/// </summary>
	public bool IsStopInfiltrationValid(Unit hero, City city)
	{
		if (hero == null || city == null)
		{
			return false;
		}
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == hero.GUID);
		return process != null && process.GarrisonGuid == city.GUID && process.SpyState == InfiltrationProcessus.InfiltrationState.OnGoing;
	}

	/// <summary>
	/// Sends the hero into the city: its infiltration starts (OnGoing, for the hero's cooldown),
	/// and its spied garrison for the city is put under it. A hero already spying leaves its city
	/// first.
	/// </summary>
	public InfiltrationProcessus StartInfiltration(Unit hero, City city, bool isAGroundInfiltration, int turn)
	{
		if (hero == null)
		{
			throw new ArgumentNullException("hero");
		}
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		this.StopInfiltration(hero);
		InfiltrationProcessus process = new InfiltrationProcessus(city.GUID, hero.GUID, InfiltrationProcessus.InfiltrationState.OnGoing)
		{
			TurnAtStart = turn,
			IsAGroundInfiltration = isAGroundInfiltration
		};
		this.infiltrationProcesses.Add(process);
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == city.GUID);
		if (spiedGarrison == null)
		{
			spiedGarrison = new SpiedGarrison(city.GUID) { Empire = (global::Empire)base.Empire };
			SimulationDescriptor classDescriptor;
			IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
			if (descriptors != null && descriptors.TryGetValue(DepartmentOfIntelligence.SpiedGarrisonClassName, out classDescriptor))
			{
				spiedGarrison.AddDescriptor(classDescriptor, true);
			}
			this.spiedGarrisons.Add(spiedGarrison);
		}
		hero.AddChild(spiedGarrison);
		hero.Refresh(false);
		city.EmpireInfiltrationBits |= base.Empire.Bits;
		if (DepartmentOfIntelligence.InfiltrationRemainingTurns(hero) <= 0)
		{
			this.SetState(process, InfiltrationProcessus.InfiltrationState.Infiltrated);
		}
		this.OnInfiltrationProcessCollectionChange(CollectionChangeAction.Add, process);
		return process;
	}

	/// <summary>
	/// Calls the hero back from the city it spies: its process ends and its spied garrison is
	/// taken from under it.
	/// </summary>
	public bool StopInfiltration(Unit hero)
	{
		if (hero == null)
		{
			return false;
		}
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.HeroGuid == hero.GUID);
		if (process == null)
		{
			return false;
		}
		this.infiltrationProcesses.Remove(process);
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == process.GarrisonGuid);
		if (spiedGarrison != null)
		{
			hero.RemoveChild(spiedGarrison);
			this.spiedGarrisons.Remove(spiedGarrison);
			hero.Refresh(false);
		}
		City city;
		if (DepartmentOfIntelligence.TryGetEntity<City>(process.GarrisonGuid, out city))
		{
			city.EmpireInfiltrationBits &= ~base.Empire.Bits;
		}
		this.OnInfiltrationProcessCollectionChange(CollectionChangeAction.Remove, process);
		return true;
	}

	/// <summary>
	/// The city's round-up: every spy of the other empires in the city gets an anti-spy check, and
	/// a spy wounded, injured or captured is taken out of the city. Gives the results.
	/// </summary>
	public DepartmentOfIntelligence.AntiSpyResult[] ExecuteRoundUp(City city)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		List<DepartmentOfIntelligence.AntiSpyResult> results = new List<DepartmentOfIntelligence.AntiSpyResult>();
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = (gameService != null) ? (gameService.Game as global::Game) : null;
		if (game == null || game.Empires == null)
		{
			return results.ToArray();
		}
		foreach (global::Empire empire in game.Empires)
		{
			if (empire == null || empire == base.Empire)
			{
				continue;
			}
			DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
			Unit spy;
			InfiltrationProcessus.InfiltrationState state;
			if (agency == null || !agency.TryGetSpyOnGarrison(city, out spy, out state) || state != InfiltrationProcessus.InfiltrationState.Infiltrated)
			{
				continue;
			}
			DepartmentOfIntelligence.AntiSpyResult result = DepartmentOfIntelligence.DrawAntiSpyResult(city, this.random.NextDouble());
			results.Add(result);
			if (result != DepartmentOfIntelligence.AntiSpyResult.Nothing)
			{
				agency.StopInfiltration(spy);
			}
		}
		return results.ToArray();
	}

	/// <summary>
	/// Ends the turn of the spies: a spy going in counts its cooldown down and is infiltrated when
	/// it is over; an infiltrated spy earns its points, which may raise its level.
	/// </summary>
	public void UpdateInfiltrationProcesses()
	{
		foreach (InfiltrationProcessus process in this.infiltrationProcesses.ToArray())
		{
			Unit hero;
			if (!DepartmentOfIntelligence.TryGetEntity<Unit>(process.HeroGuid, out hero))
			{
				continue;
			}
			if (process.SpyState == InfiltrationProcessus.InfiltrationState.OnGoing)
			{
				float cooldown = Math.Max(0f, hero.GetPropertyValue(SimulationProperties.InfiltrationCooldown) - 1f);
				hero.SetPropertyBaseValue(SimulationProperties.InfiltrationCooldown, cooldown);
				hero.Refresh(false);
				if (DepartmentOfIntelligence.InfiltrationRemainingTurns(hero) <= 0)
				{
					this.SetState(process, InfiltrationProcessus.InfiltrationState.Infiltrated);
				}
			}
			else if (process.SpyState == InfiltrationProcessus.InfiltrationState.Infiltrated)
			{
				SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == process.GarrisonGuid);
				if (spiedGarrison != null)
				{
					float earned = spiedGarrison.GetPropertyValue(SimulationProperties.NetInfiltrationPoint);
					if (earned != 0f)
					{
						this.TryTransferInfiltrationStock(spiedGarrison.GUID, earned);
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds seniority to the spied garrison and tells it.
	/// </summary>
	public void AddSeniority(GameEntityGUID garrisonGuid, float seniority)
	{
		SpiedGarrison spiedGarrison = this.spiedGarrisons.Find((SpiedGarrison match) => match.GUID == garrisonGuid);
		if (spiedGarrison == null || seniority == 0f)
		{
			return;
		}
		spiedGarrison.SetPropertyBaseValue(SimulationProperties.Seniority, spiedGarrison.GetPropertyValue(SimulationProperties.Seniority) + seniority);
		spiedGarrison.Refresh(false);
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.GarrisonGuid == garrisonGuid);
		if (this.InfiltrationSeniorityChange != null)
		{
			this.InfiltrationSeniorityChange(this, new InfiltrationEventArgs((process != null) ? process.HeroGuid : GameEntityGUID.Zero, garrisonGuid));
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.infiltrationProcesses.Clear();
		if (reader.IsStartElement("InfiltrationProcesses"))
		{
			int count = reader.GetAttribute<int>("Count");
			reader.ReadStartElement("InfiltrationProcesses");
			for (int index = 0; index < count; index++)
			{
				InfiltrationProcessus process = new InfiltrationProcessus();
				reader.ReadElementSerializable<InfiltrationProcessus>("InfiltrationProcessus", ref process);
				if (process != null)
				{
					this.infiltrationProcesses.Add(process);
				}
			}
			reader.ReadEndElement("InfiltrationProcesses");
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("InfiltrationProcesses");
		writer.WriteAttributeString<int>("Count", this.infiltrationProcesses.Count);
		for (int index = 0; index < this.infiltrationProcesses.Count; index++)
		{
			InfiltrationProcessus process = this.infiltrationProcesses[index];
			writer.WriteElementSerializable<InfiltrationProcessus>("InfiltrationProcessus", ref process);
		}
		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateInfiltrationProcesses", new Cyrotor.Unity.Game.Empire.PassDelegate(this.GameClientState_Turn_End_UpdateInfiltrationProcesses));
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.infiltrationProcesses.Clear();
		this.spiedGarrisons.Clear();
	}

	private static void AddFailure(List<StaticString> failures, StaticString failure)
	{
		if (failures != null && !failures.Contains(failure))
		{
			failures.Add(failure);
		}
	}

	private static float GetRegistryValue(string path, float defaultValue)
	{
		if (Cyrotor.Unity.Runtime.Runtime.Registry == null)
		{
			return defaultValue;
		}
		return Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(path, defaultValue);
	}

	private static bool TryGetEntity<T>(GameEntityGUID guid, out T entity) where T : class
	{
		entity = null;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return false;
		}
		IGameEntityRepositoryService repository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (repository == null || !repository.TryGetValue(guid, out gameEntity))
		{
			return false;
		}
		entity = gameEntity as T;
		return entity != null;
	}

	private IEnumerator GameClientState_Turn_End_UpdateInfiltrationProcesses(string context, string name)
	{
		this.UpdateInfiltrationProcesses();
		yield break;
	}

	private void SetState(InfiltrationProcessus process, InfiltrationProcessus.InfiltrationState state)
	{
		if (process.SpyState == state)
		{
			return;
		}
		process.SpyState = state;
		if (this.InfiltrationStateChange != null)
		{
			this.InfiltrationStateChange(this, new InfiltrationEventArgs(process.HeroGuid, process.GarrisonGuid));
		}
	}

	/// <summary>
	/// Sets the spied garrison's level from its stock, and tells when it changed.
	/// </summary>
	private void UpdateInfiltrationLevel(SpiedGarrison spiedGarrison)
	{
		float stock;
		if (!this.TryGetInfiltrationStockValue(spiedGarrison.GUID, out stock))
		{
			return;
		}
		int level = DepartmentOfIntelligence.ComputeInfiltrateLevel(spiedGarrison.SimulationObject, stock);
		if ((int)spiedGarrison.GetPropertyValue(SimulationProperties.InfiltrateLevel) == level)
		{
			return;
		}
		spiedGarrison.SetPropertyBaseValue(SimulationProperties.InfiltrateLevel, level);
		spiedGarrison.Refresh(false);
		InfiltrationProcessus process = this.infiltrationProcesses.Find((InfiltrationProcessus match) => match.GarrisonGuid == spiedGarrison.GUID);
		if (this.InfiltrationLevelChange != null)
		{
			this.InfiltrationLevelChange(this, new InfiltrationEventArgs((process != null) ? process.HeroGuid : GameEntityGUID.Zero, spiedGarrison.GUID));
		}
	}

	private void OnInfiltrationProcessCollectionChange(CollectionChangeAction action, InfiltrationProcessus process)
	{
		if (this.InfiltrationProcessCollectionChange != null)
		{
			this.InfiltrationProcessCollectionChange(this, new CollectionChangeEventArgs(action, process));
		}
	}
}
