/*
 * Declares a service of military power estimates and army planning helpers for the AI. Most
 * estimates return a float. The battle area and battleground calls instead write into ref float
 * arguments, and the region list calls fill a ref List, so callers must pass assigned variables
 * and read the results back from them. GetAIStrengthBelief and UpdateAIStrengthBelief share a key
 * made of an empire index and a unit body definition name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;


public interface IIntelligenceAIHelper : IService
{
	int NumberOfBattleRound { get; }

	/// <summary>
	/// militaryPower is ref rather than out, so the caller must assign it first and its value on
	/// entry is visible to the implementation.
	/// </summary>
	void ComputeMPBasedOnBattleArea(IGarrison firstGarrison, List<IGarrison> reinforcements, int availableTile, ref float militaryPower);

	void EstimateMPInBattleground(Garrison attacker, Garrison defender, ref float attackerMP, ref float defenderMP);

	/// <summary>
	/// This overload adds an attackFrom position to the battleground estimate; the other overload
	/// leaves it out.
	/// </summary>
	void EstimateMPInBattleground(Garrison attacker, WorldPosition attackFrom, Garrison defender, ref float attackerMP, ref float defenderMP);

	float EvaluateMajorFactionMaxMilitaryPowerOnRegion(Empire empire, int regionIndex);

	float EvaluateMaxMilitaryPowerOfRegion(Empire empire, int regionIndex);

	/// <summary>
	/// additionalHealthPoint defaults to 0f both here and in EvaluateMilitaryPowerOfOpponentUnit,
	/// so callers may omit it.
	/// </summary>
	float EvaluateMilitaryPowerOfAllyUnit(Unit unit, float additionalHealthPoint = 0f);

	float EvaluateMilitaryPowerOfBesieger(Empire empire, int regionIndex);

	float EvaluateMilitaryPowerOfEmpireBestArmy(Empire myEmpire, Empire otherEmpire);

	float EvaluateMilitaryPowerOfGarrison(Empire empire, Garrison garrison, int turnCount = 0);

	float EvaluateMilitaryPowerOfOpponentEmpireBestUnit(Empire myEmpire, Empire otherEmpire);

	float EvaluateMilitaryPowerOfOpponentUnit(Empire empire, Unit unit, float additionalHealthPoint = 0f);

	float EvaluateMinorFactionMaxArmyPower(Empire empire, int regionIndex);

	float EvaluateMinorFactionMaxArmyPowerInArea(Empire empire, Region region);

	float EvaluateMinorFactionMaxMilitaryPower(Empire empire, int regionIndex);

	float EvaluateNeedOfShipTechnology(Empire empire, float ratioOfExplorationToReach);

	Intelligence.BestRecruitementCombination FillArmyPattern(int empireIndex, RequestUnitListMessage requestUnitListMessage, AILayer_Military militaryLayer);

	void FillAvailableUnitDesignList(Empire empire);

	/// <summary>
	/// Both pattern generators take perUnitTest, timeInTurn and an optional AIArmyPatternDefinition
	/// that defaults to null. Only GenerateArmyPattern also takes a minimum army power.
	/// </summary>
	ArmyPattern GenerateArmyPattern(Empire empire, float minArmyPower, bool perUnitTest, int timeInTurn, AIArmyPatternDefinition armyPatternDefinition = null);

	ArmyPattern GenerateMaxPowerArmyPattern(Empire empire, bool perUnitTest, int timeInTurn, AIArmyPatternDefinition armyPatternDefinition = null);

	float GetAIStrengthBelief(int empireIndex, StaticString unitBodyDefinitionName);

	UnitDesign GetBestUnitDesignForNeededCategory(DepartmentOfDefense departmentOfDefense, ArmyPattern.UnitPatternCategory neededUnitPatternCategory);

	bool IsArmyBlockedInCityUnderSiege(Army army);

	bool IsContinentAcccessible(Empire empire, int regionIndex);

	/// <summary>
	/// Because the list is passed by ref, an implementation may replace the caller's List instance
	/// as well as fill it. Callers should therefore read the variable after the call, not a copy
	/// taken before it.
	/// </summary>
	bool TryGetListOfRegionToColonize(Empire empire, float explorationRatioToReach, ref List<Region> listOfRegionToColonize);

	bool TryGetListOfRegionToExplore(Empire empire, float explorationRatioToReach, ref List<Region> listOfRegionToExplore);

	/// <summary>
	/// Applies a boost under the same empire index and body name key that GetAIStrengthBelief
	/// reads.
	/// </summary>
	void UpdateAIStrengthBelief(int empireIndex, StaticString unitBodyDefinitionName, float boost);
}
