using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;

/// <summary>
/// The AI's military intelligence: the military power of units, garrisons and regions as one
/// empire sees them (an opponent's unit weighs as much as the empire believes its body is strong),
/// the armies it asks for, and which regions it can reach to explore or colonize.
/// </summary>
public class IntelligenceAIHelper : AIHelper, IIntelligenceAIHelper, IService
{
	private static readonly string RegistryPath = "AI/AIHelpers/IntelligenceAIHelper";

	/// <summary>
	/// The belief of each empire (by index) in the strength of the unit bodies: 1 by default.
	/// </summary>
	private readonly Dictionary<int, Dictionary<StaticString, float>> aiStrengthBeliefs = new Dictionary<int, Dictionary<StaticString, float>>();

	private readonly Dictionary<int, List<UnitDesign>> availableUnitDesigns = new Dictionary<int, List<UnitDesign>>();

	private IWorldPositionningService worldPositionningService;

	private IWorldAtlasAIHelper worldAtlasAIHelper;

	private IUnitPatternAIHelper unitPatternAIHelper;

	private int maximumUnitsPerArmy = 6;

	public IntelligenceAIHelper()
	{
		this.NumberOfBattleRound = 3;
	}

	/// <summary>
	/// How many rounds a battle lasts, as the AI reckons the reinforcements' share.
	/// </summary>
	public int NumberOfBattleRound { get; private set; }

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		serviceContainer.AddService<IIntelligenceAIHelper>(this);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.NumberOfBattleRound = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(string.Format("{0}/NumberOfBattleRound", IntelligenceAIHelper.RegistryPath), this.NumberOfBattleRound);
		this.maximumUnitsPerArmy = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(string.Format("{0}/MaximumUnitsPerArmy", IntelligenceAIHelper.RegistryPath), this.maximumUnitsPerArmy);
	}

	public override IEnumerator Load(Game game)
	{
		yield return base.Load(game);
		this.worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		this.unitPatternAIHelper = AIScheduler.Services.GetService<IUnitPatternAIHelper>();
		for (int index = 0; index < game.Empires.Length; index++)
		{
			if (game.Empires[index] is MajorEmpire)
			{
				this.FillAvailableUnitDesignList(game.Empires[index]);
			}
		}
	}

	public override void Release()
	{
		this.aiStrengthBeliefs.Clear();
		this.availableUnitDesigns.Clear();
		this.worldPositionningService = null;
		this.worldAtlasAIHelper = null;
		this.unitPatternAIHelper = null;
		base.Release();
	}

	/// <summary>
	/// The beliefs are read back by empire index and unit body name.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.aiStrengthBeliefs.Clear();
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("AIStrengthBeliefs");
		for (int index = 0; index < count; index++)
		{
			int empireIndex = reader.GetAttribute<int>("EmpireIndex");
			StaticString unitBodyDefinitionName = reader.GetAttribute("UnitBodyDefinitionName");
			float belief = reader.GetAttribute<float>("Value");
			reader.ReadStartElement("AIStrengthBelief");
			reader.ReadEndElement("AIStrengthBelief");
			this.SetAIStrengthBelief(empireIndex, unitBodyDefinitionName, belief);
		}

		reader.ReadEndElement("AIStrengthBeliefs");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		List<KeyValuePair<int, KeyValuePair<StaticString, float>>> beliefs = new List<KeyValuePair<int, KeyValuePair<StaticString, float>>>();
		foreach (KeyValuePair<int, Dictionary<StaticString, float>> empireBeliefs in this.aiStrengthBeliefs)
		{
			foreach (KeyValuePair<StaticString, float> belief in empireBeliefs.Value)
			{
				beliefs.Add(new KeyValuePair<int, KeyValuePair<StaticString, float>>(empireBeliefs.Key, belief));
			}
		}

		writer.WriteStartElement("AIStrengthBeliefs");
		writer.WriteAttributeString<int>("Count", beliefs.Count);
		foreach (KeyValuePair<int, KeyValuePair<StaticString, float>> belief in beliefs)
		{
			writer.WriteStartElement("AIStrengthBelief");
			writer.WriteAttributeString<int>("EmpireIndex", belief.Key);
			writer.WriteAttributeString("UnitBodyDefinitionName", (string)belief.Value.Key);
			writer.WriteAttributeString<float>("Value", belief.Value.Value);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	/// <summary>
	/// The first garrison's power, then the strongest reinforcements, as many as there are tiles
	/// left for them on the battle area.
	/// </summary>
	public void ComputeMPBasedOnBattleArea(IGarrison firstGarrison, List<IGarrison> reinforcements, int availableTile, ref float militaryPower)
	{
		if (firstGarrison != null)
		{
			militaryPower += firstGarrison.GetPropertyValue(SimulationProperties.MilitaryPower);
		}

		if (reinforcements == null || availableTile <= 0)
		{
			return;
		}

		foreach (float power in reinforcements.Where((IGarrison garrison) => garrison != null && garrison != firstGarrison).Select((IGarrison garrison) => garrison.GetPropertyValue(SimulationProperties.MilitaryPower)).OrderByDescending((float power) => power).Take(availableTile))
		{
			militaryPower += power;
		}
	}

	public void EstimateMPInBattleground(Garrison attacker, Garrison defender, ref float attackerMP, ref float defenderMP)
	{
		IWorldPositionable positionable = attacker as IWorldPositionable;
		WorldPosition attackFrom = (positionable != null) ? positionable.WorldPosition : WorldPosition.Invalid;
		this.EstimateMPInBattleground(attacker, attackFrom, defender, ref attackerMP, ref defenderMP);
	}

	/// <summary>
	/// Each side's power with the armies of its empire that stand around its own tile, at most as
	/// many as a battle's rounds let join.
	/// </summary>
	public void EstimateMPInBattleground(Garrison attacker, WorldPosition attackFrom, Garrison defender, ref float attackerMP, ref float defenderMP)
	{
		if (attacker == null || defender == null)
		{
			throw new ArgumentNullException((attacker == null) ? "attacker" : "defender");
		}

		IWorldPositionable defenderPositionable = defender as IWorldPositionable;
		WorldPosition defendAt = (defenderPositionable != null) ? defenderPositionable.WorldPosition : WorldPosition.Invalid;
		this.ComputeMPBasedOnBattleArea(attacker, this.GetReinforcements(attacker, attackFrom), this.NumberOfBattleRound, ref attackerMP);
		this.ComputeMPBasedOnBattleArea(defender, this.GetReinforcements(defender, defendAt), this.NumberOfBattleRound, ref defenderMP);
	}

	/// <summary>
	/// The strongest power that another major empire holds in the region (one of its armies, or
	/// its city there).
	/// </summary>
	public float EvaluateMajorFactionMaxMilitaryPowerOnRegion(Empire empire, int regionIndex)
	{
		Region region = this.GetRegion(regionIndex);
		if (empire == null || region == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Empire other in this.Game.Empires.Where((Empire match) => match is MajorEmpire && match != empire))
		{
			foreach (Army army in this.GetArmiesInRegions(other, new int[] { regionIndex }))
			{
				militaryPower = Math.Max(militaryPower, this.EvaluateMilitaryPowerOfGarrison(empire, army, 0));
			}
		}

		if (region.City != null && region.City.Empire != null && region.City.Empire != empire)
		{
			militaryPower = Math.Max(militaryPower, this.EvaluateMilitaryPowerOfGarrison(empire, region.City, 0));
		}

		return militaryPower;
	}

	/// <summary>
	/// The strongest power that may stand against the empire in the region: another major
	/// empire's, or the minor faction's.
	/// </summary>
	public float EvaluateMaxMilitaryPowerOfRegion(Empire empire, int regionIndex)
	{
		return Math.Max(this.EvaluateMajorFactionMaxMilitaryPowerOnRegion(empire, regionIndex), this.EvaluateMinorFactionMaxMilitaryPower(empire, regionIndex));
	}

	/// <summary>
	/// The unit's power, in the share of its health it has (with the health to come).
	/// </summary>
	public float EvaluateMilitaryPowerOfAllyUnit(Unit unit, float additionalHealthPoint = 0f)
	{
		if (unit == null)
		{
			return 0f;
		}

		float militaryPower = unit.GetPropertyValue(SimulationProperties.MilitaryPower);
		float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
		if (maximumHealth <= 0f)
		{
			return militaryPower;
		}

		float health = Math.Min(maximumHealth, unit.GetPropertyValue(SimulationProperties.Health) + additionalHealthPoint);
		return militaryPower * Math.Max(0f, health) / maximumHealth;
	}

	/// <summary>
	/// The power of the other empire's armies that besiege the empire's city in the region.
	/// </summary>
	public float EvaluateMilitaryPowerOfBesieger(Empire empire, int regionIndex)
	{
		Region region = this.GetRegion(regionIndex);
		if (empire == null || region == null || region.City == null || region.City.Empire != empire || region.City.BesiegingEmpire == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Army army in this.GetArmiesInRegions(region.City.BesiegingEmpire, new int[] { regionIndex }))
		{
			militaryPower += this.EvaluateMilitaryPowerOfGarrison(empire, army, 0);
		}

		if (region.City.BesiegingSeafaringArmies != null)
		{
			foreach (Army army in region.City.BesiegingSeafaringArmies)
			{
				militaryPower += this.EvaluateMilitaryPowerOfGarrison(empire, army, 0);
			}
		}

		return militaryPower;
	}

	public float EvaluateMilitaryPowerOfEmpireBestArmy(Empire myEmpire, Empire otherEmpire)
	{
		DepartmentOfDefense departmentOfDefense = (otherEmpire != null) ? otherEmpire.GetAgency<DepartmentOfDefense>() : null;
		if (departmentOfDefense == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Army army in departmentOfDefense.Armies)
		{
			militaryPower = Math.Max(militaryPower, this.EvaluateMilitaryPowerOfGarrison(myEmpire, army, 0));
		}

		return militaryPower;
	}

	/// <summary>
	/// The garrison's power as the empire sees it: its own units at their health, those of others
	/// as strong as the empire believes; in turnCount turns, the units are at full health.
	/// </summary>
	public float EvaluateMilitaryPowerOfGarrison(Empire empire, Garrison garrison, int turnCount = 0)
	{
		if (garrison == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Unit unit in garrison.Units)
		{
			float additionalHealthPoint = (turnCount > 0) ? unit.GetPropertyValue(SimulationProperties.MaximumHealth) : 0f;
			militaryPower += (empire == null || garrison.Empire == empire) ? this.EvaluateMilitaryPowerOfAllyUnit(unit, additionalHealthPoint) : this.EvaluateMilitaryPowerOfOpponentUnit(empire, unit, additionalHealthPoint);
		}

		return militaryPower;
	}

	/// <summary>
	/// The power of the strongest unit the other empire can build, as the empire believes it.
	/// </summary>
	public float EvaluateMilitaryPowerOfOpponentEmpireBestUnit(Empire myEmpire, Empire otherEmpire)
	{
		if (myEmpire == null || otherEmpire == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (UnitDesign unitDesign in this.GetAvailableUnitDesigns(otherEmpire))
		{
			float power = (unitDesign.Context != null) ? unitDesign.Context.GetPropertyValue(SimulationProperties.MilitaryPower) : 0f;
			if (unitDesign.UnitBodyDefinition != null)
			{
				power *= this.GetAIStrengthBelief(myEmpire.Index, unitDesign.UnitBodyDefinition.Name);
			}

			militaryPower = Math.Max(militaryPower, power);
		}

		return militaryPower;
	}

	public float EvaluateMilitaryPowerOfOpponentUnit(Empire empire, Unit unit, float additionalHealthPoint = 0f)
	{
		float militaryPower = this.EvaluateMilitaryPowerOfAllyUnit(unit, additionalHealthPoint);
		if (empire == null || unit == null || unit.UnitDesign == null || unit.UnitDesign.UnitBodyDefinition == null)
		{
			return militaryPower;
		}

		return militaryPower * this.GetAIStrengthBelief(empire.Index, unit.UnitDesign.UnitBodyDefinition.Name);
	}

	/// <summary>
	/// The strongest army of the minor faction in the region.
	/// </summary>
	public float EvaluateMinorFactionMaxArmyPower(Empire empire, int regionIndex)
	{
		Region region = this.GetRegion(regionIndex);
		if (region == null || region.MinorEmpire == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Army army in this.GetArmiesInRegions(region.MinorEmpire, new int[] { regionIndex }))
		{
			militaryPower = Math.Max(militaryPower, this.EvaluateMilitaryPowerOfGarrison(empire, army, 0));
		}

		return militaryPower;
	}

	/// <summary>
	/// The strongest army of the minor factions in the region and the regions that border it.
	/// </summary>
	public float EvaluateMinorFactionMaxArmyPowerInArea(Empire empire, Region region)
	{
		if (region == null)
		{
			return 0f;
		}

		float militaryPower = this.EvaluateMinorFactionMaxArmyPower(empire, region.Index);
		if (region.Borders != null)
		{
			foreach (Region.Border border in region.Borders)
			{
				militaryPower = Math.Max(militaryPower, this.EvaluateMinorFactionMaxArmyPower(empire, border.NeighbourRegionIndex));
			}
		}

		return militaryPower;
	}

	/// <summary>
	/// The power of all the minor faction's armies in the region, as they may gather.
	/// </summary>
	public float EvaluateMinorFactionMaxMilitaryPower(Empire empire, int regionIndex)
	{
		Region region = this.GetRegion(regionIndex);
		if (region == null || region.MinorEmpire == null)
		{
			return 0f;
		}

		float militaryPower = 0f;
		foreach (Army army in this.GetArmiesInRegions(region.MinorEmpire, new int[] { regionIndex }))
		{
			militaryPower += this.EvaluateMilitaryPowerOfGarrison(empire, army, 0);
		}

		return militaryPower;
	}

	/// <summary>
	/// The share of the regions left to explore, to reach the ratio of the world explored, that
	/// lie on continents the empire can't reach by land: 0 when it needs no ship.
	/// </summary>
	public float EvaluateNeedOfShipTechnology(Empire empire, float ratioOfExplorationToReach)
	{
		if (empire == null || this.worldAtlasAIHelper == null || this.Game.World == null)
		{
			return 0f;
		}

		if (this.worldAtlasAIHelper.GetWorldExplorationRatio(empire) >= ratioOfExplorationToReach)
		{
			return 0f;
		}

		int unexplored = 0;
		int unreachable = 0;
		foreach (Region region in this.Game.World.Regions)
		{
			if (region == null || !region.IsLand || this.worldAtlasAIHelper.IsRegionExplored(empire, region, ratioOfExplorationToReach))
			{
				continue;
			}

			unexplored++;
			if (!this.IsContinentAcccessible(empire, region.Index))
			{
				unreachable++;
			}
		}

		return (unexplored == 0) ? 0f : unreachable / (float)unexplored;
	}

	/// <summary>
	/// Picks, for the request's pattern, the empire's units at hand (those in its cities, then
	/// those of its armies in the region the force comes from), the strongest first, until the
	/// pattern's power is reached or an army is full; null when the empire has no unit at hand.
	/// </summary>
	public Intelligence.BestRecruitementCombination FillArmyPattern(int empireIndex, RequestUnitListMessage requestUnitListMessage, AILayer_Military militaryLayer)
	{
		if (requestUnitListMessage == null)
		{
			throw new ArgumentNullException("requestUnitListMessage");
		}

		if (empireIndex < 0 || empireIndex >= this.Game.Empires.Length)
		{
			return null;
		}

		Empire empire = this.Game.Empires[empireIndex];
		List<Unit> candidates = new List<Unit>();
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			foreach (City city in departmentOfTheInterior.Cities)
			{
				candidates.AddRange(city.StandardUnits);
			}
		}

		if (requestUnitListMessage.ForceSourceRegion >= 0)
		{
			foreach (Army army in this.GetArmiesInRegions(empire, new int[] { requestUnitListMessage.ForceSourceRegion }))
			{
				if (!army.IsLocked)
				{
					candidates.AddRange(army.StandardUnits);
				}
			}
		}

		if (candidates.Count == 0)
		{
			return null;
		}

		ArmyPattern armyPattern = requestUnitListMessage.ArmyPattern;
		float powerToReach = (armyPattern != null && !armyPattern.MaxPower) ? armyPattern.Power : float.MaxValue;
		Intelligence.BestRecruitementCombination combination = new Intelligence.BestRecruitementCombination();
		foreach (Unit unit in candidates.OrderByDescending((Unit unit) => this.EvaluateMilitaryPowerOfAllyUnit(unit, 0f)))
		{
			if (combination.Units.Count >= this.maximumUnitsPerArmy || combination.MilitaryPower >= powerToReach)
			{
				break;
			}

			combination.Units.Add(unit);
			combination.MilitaryPower += this.EvaluateMilitaryPowerOfAllyUnit(unit, 0f);
		}

		return combination;
	}

	/// <summary>
	/// Keeps the unit designs the empire can build, for the evaluations of its power.
	/// </summary>
	public void FillAvailableUnitDesignList(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		IUnitDesignDatabase unitDesignDatabase = empire.GetAgency<DepartmentOfDefense>();
		this.availableUnitDesigns[empire.Index] = (unitDesignDatabase != null) ? unitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().ToList() : new List<UnitDesign>();
	}

	/// <summary>
	/// A pattern of the categories the definition asks for (or all the AI knows), of the power to
	/// reach.
	/// </summary>
	public ArmyPattern GenerateArmyPattern(Empire empire, float minArmyPower, bool perUnitTest, int timeInTurn, AIArmyPatternDefinition armyPatternDefinition = null)
	{
		ArmyPattern armyPattern = this.CreateArmyPattern(armyPatternDefinition);
		armyPattern.Refresh(minArmyPower, false, perUnitTest, timeInTurn);
		return armyPattern;
	}

	public ArmyPattern GenerateMaxPowerArmyPattern(Empire empire, bool perUnitTest, int timeInTurn, AIArmyPatternDefinition armyPatternDefinition = null)
	{
		ArmyPattern armyPattern = this.CreateArmyPattern(armyPatternDefinition);
		armyPattern.Refresh(0f, true, perUnitTest, timeInTurn);
		return armyPattern;
	}

	public float GetAIStrengthBelief(int empireIndex, StaticString unitBodyDefinitionName)
	{
		Dictionary<StaticString, float> beliefs;
		float belief;
		if (!StaticString.IsNullOrEmpty(unitBodyDefinitionName) && this.aiStrengthBeliefs.TryGetValue(empireIndex, out beliefs) && beliefs.TryGetValue(unitBodyDefinitionName, out belief))
		{
			return belief;
		}

		return 1f;
	}

	/// <summary>
	/// The unit design of the empire that suits the category best, by the AI's affinities.
	/// </summary>
	public UnitDesign GetBestUnitDesignForNeededCategory(DepartmentOfDefense departmentOfDefense, ArmyPattern.UnitPatternCategory neededUnitPatternCategory)
	{
		if (departmentOfDefense == null || neededUnitPatternCategory == null || this.unitPatternAIHelper == null)
		{
			return null;
		}

		UnitDesign best = null;
		float bestAffinity = float.MinValue;
		foreach (UnitDesign unitDesign in this.GetAvailableUnitDesigns(departmentOfDefense.Empire as Empire))
		{
			float affinity = this.unitPatternAIHelper.GetUnitDesignAffinityToUnitPatternCategory(departmentOfDefense, unitDesign, neededUnitPatternCategory.Category, neededUnitPatternCategory.Tokens);
			if (affinity > bestAffinity)
			{
				best = unitDesign;
				bestAffinity = affinity;
			}
		}

		return best;
	}

	/// <summary>
	/// An army that stands in its empire's city while another empire besieges it.
	/// </summary>
	public bool IsArmyBlockedInCityUnderSiege(Army army)
	{
		if (army == null || this.worldPositionningService == null)
		{
			return false;
		}

		Region region = this.worldPositionningService.GetRegion(army.WorldPosition);
		City city = (region != null) ? region.City : null;
		return city != null && city.Empire == army.Empire && city.BesiegingEmpire != null && city.Districts.Any((District district) => district.WorldPosition == army.WorldPosition);
	}

	/// <summary>
	/// Whether the empire stands on the region's continent: one of its cities or armies is there.
	/// </summary>
	public bool IsContinentAcccessible(Empire empire, int regionIndex)
	{
		Region region = this.GetRegion(regionIndex);
		if (empire == null || region == null)
		{
			return false;
		}

		if (this.worldAtlasAIHelper != null && this.worldAtlasAIHelper.IsContinentColonizedByEmpire(empire, region.ContinentID))
		{
			return true;
		}

		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null || this.worldPositionningService == null)
		{
			return false;
		}

		foreach (Army army in departmentOfDefense.Armies)
		{
			Region armyRegion = this.worldPositionningService.GetRegion(army.WorldPosition);
			if (armyRegion != null && armyRegion.ContinentID == region.ContinentID)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The regions bordering the empire's that nobody holds yet, explored enough, on a continent
	/// it can reach.
	/// </summary>
	public bool TryGetListOfRegionToColonize(Empire empire, float explorationRatioToReach, ref List<Region> listOfRegionToColonize)
	{
		if (listOfRegionToColonize == null)
		{
			listOfRegionToColonize = new List<Region>();
		}

		listOfRegionToColonize.Clear();
		if (empire == null || this.worldAtlasAIHelper == null)
		{
			return false;
		}

		List<int> regionIndexes = new List<int>();
		this.worldAtlasAIHelper.ComputeConnectedRegionNotColonized(empire, explorationRatioToReach, ref regionIndexes);
		listOfRegionToColonize.AddRange(regionIndexes.Select((int regionIndex) => this.GetRegion(regionIndex)).Where((Region region) => region != null && region.IsLand && !region.IsWasteland && this.IsContinentAcccessible(empire, region.Index)));
		return listOfRegionToColonize.Count > 0;
	}

	/// <summary>
	/// The regions bordering the empire's that it has not explored enough, on a continent it can
	/// reach.
	/// </summary>
	public bool TryGetListOfRegionToExplore(Empire empire, float explorationRatioToReach, ref List<Region> listOfRegionToExplore)
	{
		if (listOfRegionToExplore == null)
		{
			listOfRegionToExplore = new List<Region>();
		}

		listOfRegionToExplore.Clear();
		if (empire == null || this.worldAtlasAIHelper == null)
		{
			return false;
		}

		List<int> regionIndexes = new List<int>();
		this.worldAtlasAIHelper.ComputeConnectedRegionNotExplored(empire, explorationRatioToReach, ref regionIndexes);
		listOfRegionToExplore.AddRange(regionIndexes.Select((int regionIndex) => this.GetRegion(regionIndex)).Where((Region region) => region != null && region.IsLand && this.IsContinentAcccessible(empire, region.Index)));
		return listOfRegionToExplore.Count > 0;
	}

	/// <summary>
	/// Raises (or, with a negative boost, lowers) the empire's belief in the body's strength; it
	/// never goes below 0.
	/// </summary>
	public void UpdateAIStrengthBelief(int empireIndex, StaticString unitBodyDefinitionName, float boost)
	{
		if (StaticString.IsNullOrEmpty(unitBodyDefinitionName))
		{
			throw new ArgumentNullException("unitBodyDefinitionName");
		}

		this.SetAIStrengthBelief(empireIndex, unitBodyDefinitionName, Math.Max(0f, this.GetAIStrengthBelief(empireIndex, unitBodyDefinitionName) + boost));
	}

	private ArmyPattern CreateArmyPattern(AIArmyPatternDefinition armyPatternDefinition)
	{
		ArmyPattern armyPattern = new ArmyPattern();
		if (armyPatternDefinition != null && armyPatternDefinition.UnitDescriptionList != null)
		{
			foreach (AIArmyPatternDefinition.AIUnitDescription unitDescription in armyPatternDefinition.UnitDescriptionList.OrderByDescending((AIArmyPatternDefinition.AIUnitDescription description) => description.Priority))
			{
				armyPattern.UnitPatternCategoryList.Add(new ArmyPattern.UnitPatternCategory { Category = unitDescription.AIUnitPatternCategory, Tokens = unitDescription.AIUnitTokens });
			}
		}
		else if (this.unitPatternAIHelper != null)
		{
			foreach (StaticString category in this.unitPatternAIHelper.GetUnitPatternCategories())
			{
				armyPattern.UnitPatternCategoryList.Add(new ArmyPattern.UnitPatternCategory { Category = category });
			}
		}

		return armyPattern;
	}

	private IEnumerable<Army> GetArmiesInRegions(Empire empire, IEnumerable<int> regionIndexes)
	{
		DepartmentOfDefense departmentOfDefense = (empire != null) ? empire.GetAgency<DepartmentOfDefense>() : null;
		if (departmentOfDefense == null || this.worldPositionningService == null)
		{
			return new Army[0];
		}

		HashSet<int> regions = new HashSet<int>(regionIndexes);
		return departmentOfDefense.Armies.Where((Army army) => army.WorldPosition.IsValid && regions.Contains(this.worldPositionningService.GetRegionIndex(army.WorldPosition))).ToList();
	}

	private IEnumerable<UnitDesign> GetAvailableUnitDesigns(Empire empire)
	{
		List<UnitDesign> unitDesigns;
		if (empire == null)
		{
			return new UnitDesign[0];
		}

		if (!this.availableUnitDesigns.TryGetValue(empire.Index, out unitDesigns))
		{
			this.FillAvailableUnitDesignList(empire);
			unitDesigns = this.availableUnitDesigns[empire.Index];
		}

		return unitDesigns;
	}

	private Region GetRegion(int regionIndex)
	{
		if (this.Game == null || this.Game.World == null || this.Game.World.Regions == null || regionIndex < 0 || regionIndex >= this.Game.World.Regions.Length)
		{
			return null;
		}

		return this.Game.World.Regions[regionIndex];
	}

	/// <summary>
	/// The armies of the garrison's empire on the tiles around the position.
	/// </summary>
	private List<IGarrison> GetReinforcements(Garrison garrison, WorldPosition position)
	{
		List<IGarrison> reinforcements = new List<IGarrison>();
		if (garrison.Empire == null || !position.IsValid || this.worldPositionningService == null || this.Game.World == null)
		{
			return reinforcements;
		}

		foreach (WorldPosition neighbour in WorldPosition.ParseTilesInRange(position, 1, this.Game.World.WorldParameters))
		{
			Army army = this.worldPositionningService.GetArmyAtPosition(neighbour);
			if (army != null && army != garrison && army.Empire == garrison.Empire)
			{
				reinforcements.Add(army);
			}
		}

		return reinforcements;
	}

	private void SetAIStrengthBelief(int empireIndex, StaticString unitBodyDefinitionName, float belief)
	{
		Dictionary<StaticString, float> beliefs;
		if (!this.aiStrengthBeliefs.TryGetValue(empireIndex, out beliefs))
		{
			beliefs = new Dictionary<StaticString, float>();
			this.aiStrengthBeliefs.Add(empireIndex, beliefs);
		}

		beliefs[unitBodyDefinitionName] = belief;
	}
}
