/*
 * Holds the simulation property names as shared StaticString fields. Each field is public, static
 * and readonly, so it is created once when the class is first used and cannot be reassigned. Every
 * field's string equals its field name, and the fields are listed in ordinal order, with uppercase
 * letters before lowercase.
 */
using Cyrotor;

/// <summary>
/// Names of the simulation properties the game reads and writes on its simulation objects (empires,
/// cities, armies, units...). Each name is the property's name in the simulation descriptors.
/// </summary>
public static class SimulationProperties
{
	/// <summary>
	/// Changing a field's name does not change the string it carries. Keep the two equal, as every
	/// field here does, when adding or renaming one.
	/// </summary>
	public static readonly StaticString AccessoriesSlotCount = new StaticString("AccessoriesSlotCount");

	public static readonly StaticString ActionPointsSpent = new StaticString("ActionPointsSpent");

	public static readonly StaticString Altitude = new StaticString("Altitude");

	public static readonly StaticString Armor = new StaticString("Armor");

	public static readonly StaticString ArmyUnitSlot = new StaticString("ArmyUnitSlot");

	public static readonly StaticString Attack = new StaticString("Attack");

	/// <summary>
	/// The ordinal ordering puts AttackPerRound, AttackPerRoundDone and AttackPerRoundTaken before
	/// AttackingHitInfo, because uppercase 'P' sorts before lowercase 'i'.
	/// </summary>
	public static readonly StaticString AttackPerRound = new StaticString("AttackPerRound");

	public static readonly StaticString AttackPerRoundDone = new StaticString("AttackPerRoundDone");

	public static readonly StaticString AttackPerRoundTaken = new StaticString("AttackPerRoundTaken");

	public static readonly StaticString AttackingHitInfo = new StaticString("AttackingHitInfo");

	public static readonly StaticString BankAccount = new StaticString("BankAccount");

	/// <summary>
	/// The Base*PerPopulation names exist only for CityPoint, Dust and Food, not for Industry or
	/// Science.
	/// </summary>
	public static readonly StaticString BaseCityPointPerPopulation = new StaticString("BaseCityPointPerPopulation");

	public static readonly StaticString BaseDustPerPopulation = new StaticString("BaseDustPerPopulation");

	public static readonly StaticString BaseFoodPerPopulation = new StaticString("BaseFoodPerPopulation");

	public static readonly StaticString BattleInitiative = new StaticString("BattleInitiative");

	public static readonly StaticString BattleMaximumMovement = new StaticString("BattleMaximumMovement");

	public static readonly StaticString BattleMorale = new StaticString("BattleMorale");

	public static readonly StaticString BattleMoraleCumulated = new StaticString("BattleMoraleCumulated");

	public static readonly StaticString BattleMovement = new StaticString("BattleMovement");

	public static readonly StaticString BattleRange = new StaticString("BattleRange");

	public static readonly StaticString BattleUnitBonus = new StaticString("BattleUnitBonus");

	public static readonly StaticString BribeCost = new StaticString("BribeCost");

	public static readonly StaticString CadaverCountNeededToObtainBooster = new StaticString("CadaverCountNeededToObtainBooster");

	public static readonly StaticString CadaverStock = new StaticString("CadaverStock");

	/// <summary>
	/// The CampDistricts* group uses the same five suffixes as the District* and Worked* groups:
	/// CityPoint, Dust, Food, Industry and Science.
	/// </summary>
	public static readonly StaticString CampDistrictsCityPoint = new StaticString("CampDistrictsCityPoint");

	public static readonly StaticString CampDistrictsDust = new StaticString("CampDistrictsDust");

	public static readonly StaticString CampDistrictsFood = new StaticString("CampDistrictsFood");

	public static readonly StaticString CampDistrictsIndustry = new StaticString("CampDistrictsIndustry");

	public static readonly StaticString CampDistrictsScience = new StaticString("CampDistrictsScience");

	public static readonly StaticString CanCounter = new StaticString("CanCounter");

	public static readonly StaticString CanPlayBattleRound = new StaticString("CanPlayBattleRound");

	public static readonly StaticString CanUpdateFormation = new StaticString("CanUpdateFormation");

	/// <summary>
	/// Several City* names pair with an Upkeep name and a NetCity* name: AntiSpy, Approval, Growth,
	/// Money, Production and Research.
	/// </summary>
	public static readonly StaticString CityAntiSpy = new StaticString("CityAntiSpy");

	public static readonly StaticString CityAntiSpyUpkeep = new StaticString("CityAntiSpyUpkeep");

	public static readonly StaticString CityApproval = new StaticString("CityApproval");

	public static readonly StaticString CityApprovalUpkeep = new StaticString("CityApprovalUpkeep");

	public static readonly StaticString CityCityPoint = new StaticString("CityCityPoint");

	public static readonly StaticString CityDefensePoint = new StaticString("CityDefensePoint");

	public static readonly StaticString CityDefensePointLossPerTurn = new StaticString("CityDefensePointLossPerTurn");

	public static readonly StaticString CityDust = new StaticString("CityDust");

	public static readonly StaticString CityEmpirePoint = new StaticString("CityEmpirePoint");

	public static readonly StaticString CityFood = new StaticString("CityFood");

	public static readonly StaticString CityGrowth = new StaticString("CityGrowth");

	public static readonly StaticString CityGrowthStock = new StaticString("CityGrowthStock");

	public static readonly StaticString CityGrowthUpkeep = new StaticString("CityGrowthUpkeep");

	public static readonly StaticString CityIndustry = new StaticString("CityIndustry");

	public static readonly StaticString CityMoney = new StaticString("CityMoney");

	public static readonly StaticString CityMoneyUpkeep = new StaticString("CityMoneyUpkeep");

	public static readonly StaticString CityPointPopulation = new StaticString("CityPointPopulation");

	public static readonly StaticString CityProduction = new StaticString("CityProduction");

	public static readonly StaticString CityProductionUpkeep = new StaticString("CityProductionUpkeep");

	public static readonly StaticString CityResearch = new StaticString("CityResearch");

	public static readonly StaticString CityResearchUpkeep = new StaticString("CityResearchUpkeep");

	public static readonly StaticString CityScience = new StaticString("CityScience");

	public static readonly StaticString CurrentEra = new StaticString("CurrentEra");

	public static readonly StaticString CurrentInjuredValue = new StaticString("CurrentInjuredValue");

	public static readonly StaticString Damage = new StaticString("Damage");

	public static readonly StaticString Defense = new StaticString("Defense");

	public static readonly StaticString DetectionRange = new StaticString("DetectionRange");

	public static readonly StaticString DeviceCharges = new StaticString("DeviceCharges");

	public static readonly StaticString DeviceChargesPerTurn = new StaticString("DeviceChargesPerTurn");

	public static readonly StaticString DeviceChargesToActivate = new StaticString("DeviceChargesToActivate");

	public static readonly StaticString DeviceDismantleDefense = new StaticString("DeviceDismantleDefense");

	public static readonly StaticString DeviceDismantlePower = new StaticString("DeviceDismantlePower");

	public static readonly StaticString DeviceRange = new StaticString("DeviceRange");

	/// <summary>
	/// The District* group repeats the five suffixes used by the CampDistricts* and Worked* groups.
	/// </summary>
	public static readonly StaticString DistrictCityPoint = new StaticString("DistrictCityPoint");

	public static readonly StaticString DistrictDust = new StaticString("DistrictDust");

	public static readonly StaticString DistrictFood = new StaticString("DistrictFood");

	public static readonly StaticString DistrictIndustry = new StaticString("DistrictIndustry");

	public static readonly StaticString DistrictScience = new StaticString("DistrictScience");

	public static readonly StaticString DurationOfHeroesExclusivity = new StaticString("DurationOfHeroesExclusivity");

	/// <summary>
	/// The *Population names cover Dust, Food, Industry and Science, and CityPointPopulation covers
	/// the fifth suffix.
	/// </summary>
	public static readonly StaticString DustPopulation = new StaticString("DustPopulation");

	public static readonly StaticString EmpireMoney = new StaticString("EmpireMoney");

	public static readonly StaticString EmpireMoneyUpkeep = new StaticString("EmpireMoneyUpkeep");

	public static readonly StaticString EmpirePlanLevelUnlocked = new StaticString("EmpirePlanLevelUnlocked");

	public static readonly StaticString EmpirePoint = new StaticString("EmpirePoint");

	public static readonly StaticString EmpirePointUpkeep = new StaticString("EmpirePointUpkeep");

	public static readonly StaticString EraTechnologyCountPrerequisite = new StaticString("EraTechnologyCountPrerequisite");

	public static readonly StaticString FoodPopulation = new StaticString("FoodPopulation");

	public static readonly StaticString FortificationPower = new StaticString("FortificationPower");

	public static readonly StaticString GameSpeedMultiplier = new StaticString("GameSpeedMultiplier");

	public static readonly StaticString HealingCostMultiplier = new StaticString("HealingCostMultiplier");

	public static readonly StaticString HealingPower = new StaticString("HealingPower");

	public static readonly StaticString Health = new StaticString("Health");

	public static readonly StaticString HeroUpkeep = new StaticString("HeroUpkeep");

	/// <summary>
	/// Ordinal ordering puts InGarrison and InOwnedRegion before IndustryPopulation and
	/// InfiltrateLevel.
	/// </summary>
	public static readonly StaticString InGarrisonRegenModifier = new StaticString("InGarrisonRegenModifier");

	public static readonly StaticString InOwnedRegionUnitRegenModifier = new StaticString("InOwnedRegionUnitRegenModifier");

	public static readonly StaticString IndustryPopulation = new StaticString("IndustryPopulation");

	public static readonly StaticString InfiltrateLevel = new StaticString("InfiltrateLevel");

	public static readonly StaticString InfiltrationCooldown = new StaticString("InfiltrationCooldown");

	public static readonly StaticString InjuredRecoveryPerTurn = new StaticString("InjuredRecoveryPerTurn");

	public static readonly StaticString IsInteractionBlocked = new StaticString("IsInteractionBlocked");

	public static readonly StaticString LavapoolStock = new StaticString("LavapoolStock");

	public static readonly StaticString Level = new StaticString("Level");

	public static readonly StaticString LevelDisplayed = new StaticString("LevelDisplayed");

	public static readonly StaticString LevelOfCamouflage = new StaticString("LevelOfCamouflage");

	public static readonly StaticString LevelOfStealth = new StaticString("LevelOfStealth");

	public static readonly StaticString MarketplaceLuxuryCostMultiplier = new StaticString("MarketplaceLuxuryCostMultiplier");

	public static readonly StaticString MarketplaceStrategicCostMultiplier = new StaticString("MarketplaceStrategicCostMultiplier");

	/// <summary>
	/// Many Maximum* names have a counterpart in this list, such as MaximumHealth with Health,
	/// MaximumMovement with Movement, and MaximumCityDefensePoint with CityDefensePoint.
	/// </summary>
	public static readonly StaticString MaximumCityDefensePoint = new StaticString("MaximumCityDefensePoint");

	public static readonly StaticString MaximumDistrictLevel = new StaticString("MaximumDistrictLevel");

	public static readonly StaticString MaximumHealth = new StaticString("MaximumHealth");

	/// <summary>
	/// Paired with CurrentInjuredValue rather than with a bare InjuredValue.
	/// </summary>
	public static readonly StaticString MaximumInjuredValue = new StaticString("MaximumInjuredValue");

	public static readonly StaticString MaximumMovement = new StaticString("MaximumMovement");

	public static readonly StaticString MaximumMovementOnLand = new StaticString("MaximumMovementOnLand");

	public static readonly StaticString MaximumMovementOnWater = new StaticString("MaximumMovementOnWater");

	/// <summary>
	/// The counterpart listed here is ActionPointsSpent, not a bare count of action points.
	/// </summary>
	public static readonly StaticString MaximumNumberOfActionPoints = new StaticString("MaximumNumberOfActionPoints");

	public static readonly StaticString MaximumNumberOfColossi = new StaticString("MaximumNumberOfColossi");

	public static readonly StaticString MaximumNumberOfTradeRoutes = new StaticString("MaximumNumberOfTradeRoutes");

	/// <summary>
	/// MaximumPillageCooldown and MaximumPillageDefense have the counterparts PillageCooldown and
	/// PillageDefense.
	/// </summary>
	public static readonly StaticString MaximumPillageCooldown = new StaticString("MaximumPillageCooldown");

	public static readonly StaticString MaximumPillageDefense = new StaticString("MaximumPillageDefense");

	public static readonly StaticString MaximumSeasonPredictabilityError = new StaticString("MaximumSeasonPredictabilityError");

	/// <summary>
	/// The counterpart listed here is SkillPointsSpent.
	/// </summary>
	public static readonly StaticString MaximumSkillPoints = new StaticString("MaximumSkillPoints");

	public static readonly StaticString MaximumUnitSlotCount = new StaticString("MaximumUnitSlotCount");

	public static readonly StaticString MilitaryPower = new StaticString("MilitaryPower");

	public static readonly StaticString MilitaryUpkeep = new StaticString("MilitaryUpkeep");

	public static readonly StaticString MindControlCounter = new StaticString("MindControlCounter");

	public static readonly StaticString MinorFactionSlotCount = new StaticString("MinorFactionSlotCount");

	public static readonly StaticString Movement = new StaticString("Movement");

	public static readonly StaticString MovementRatio = new StaticString("MovementRatio");

	/// <summary>
	/// The Net* names continue the City, Empire and Fortress prefixes, plus NetInfiltrationPoint
	/// and NetLavapool.
	/// </summary>
	public static readonly StaticString NetCityAntiSpy = new StaticString("NetCityAntiSpy");

	public static readonly StaticString NetCityApproval = new StaticString("NetCityApproval");

	public static readonly StaticString NetCityEmpirePoint = new StaticString("NetCityEmpirePoint");

	public static readonly StaticString NetCityGrowth = new StaticString("NetCityGrowth");

	public static readonly StaticString NetCityMoney = new StaticString("NetCityMoney");

	public static readonly StaticString NetCityProduction = new StaticString("NetCityProduction");

	public static readonly StaticString NetCityResearch = new StaticString("NetCityResearch");

	public static readonly StaticString NetEmpireApproval = new StaticString("NetEmpireApproval");

	public static readonly StaticString NetEmpireMoney = new StaticString("NetEmpireMoney");

	public static readonly StaticString NetEmpirePoint = new StaticString("NetEmpirePoint");

	public static readonly StaticString NetEmpireResearch = new StaticString("NetEmpireResearch");

	public static readonly StaticString NetFortressEmpirePoint = new StaticString("NetFortressEmpirePoint");

	public static readonly StaticString NetFortressMoney = new StaticString("NetFortressMoney");

	public static readonly StaticString NetInfiltrationPoint = new StaticString("NetInfiltrationPoint");

	public static readonly StaticString NetLavapool = new StaticString("NetLavapool");

	/// <summary>
	/// Paired with MaximumNumberOfColossi above.
	/// </summary>
	public static readonly StaticString NumberOfColossi = new StaticString("NumberOfColossi");

	public static readonly StaticString NumberOfPawns = new StaticString("NumberOfPawns");

	public static readonly StaticString NumberOfRebuildPacifiedVillage = new StaticString("NumberOfRebuildPacifiedVillage");

	public static readonly StaticString NumberOfWinters = new StaticString("NumberOfWinters");

	public static readonly StaticString OrbAccumulator = new StaticString("OrbAccumulator");

	public static readonly StaticString Ownership = new StaticString("Ownership");

	public static readonly StaticString PillageCooldown = new StaticString("PillageCooldown");

	public static readonly StaticString PillageDefense = new StaticString("PillageDefense");

	public static readonly StaticString PillageDefenseRecovery = new StaticString("PillageDefenseRecovery");

	public static readonly StaticString PillagePower = new StaticString("PillagePower");

	public static readonly StaticString Population = new StaticString("Population");

	public static readonly StaticString PopulationAmountContainedBySettler = new StaticString("PopulationAmountContainedBySettler");

	public static readonly StaticString PopulationBonus = new StaticString("PopulationBonus");

	public static readonly StaticString PopulationBuyoutCooldown = new StaticString("PopulationBuyoutCooldown");

	public static readonly StaticString PopulationEfficiencyLimit = new StaticString("PopulationEfficiencyLimit");

	public static readonly StaticString PopulationSacrificeCooldown = new StaticString("PopulationSacrificeCooldown");

	public static readonly StaticString ReinforcementPointCount = new StaticString("ReinforcementPointCount");

	public static readonly StaticString RemainingTime = new StaticString("RemainingTime");

	public static readonly StaticString RoundUpProgress = new StaticString("RoundUpProgress");

	public static readonly StaticString RoundUpTurnToActivate = new StaticString("RoundUpTurnToActivate");

	public static readonly StaticString SciencePopulation = new StaticString("SciencePopulation");

	/// <summary>
	/// Ordinal ordering puts SeaMonsterImmune before SeasonIntensityMultiplier, because 'M' sorts
	/// before 's'.
	/// </summary>
	public static readonly StaticString SeaMonsterImmune = new StaticString("SeaMonsterImmune");

	public static readonly StaticString SeasonIntensityMultiplier = new StaticString("SeasonIntensityMultiplier");

	public static readonly StaticString Seniority = new StaticString("Seniority");

	public static readonly StaticString ShiftingForm = new StaticString("ShiftingForm");

	public static readonly StaticString SiegeDamageNeededToObtainBooster = new StaticString("SiegeDamageNeededToObtainBooster");

	public static readonly StaticString SiegeDamageStock = new StaticString("SiegeDamageStock");

	public static readonly StaticString SkillPointsSpent = new StaticString("SkillPointsSpent");

	public static readonly StaticString SpentBattleMovement = new StaticString("SpentBattleMovement");

	public static readonly StaticString TeleportationRange = new StaticString("TeleportationRange");

	public static readonly StaticString TileBonus = new StaticString("TileBonus");

	public static readonly StaticString TotalCityMoneyUpkeep = new StaticString("TotalCityMoneyUpkeep");

	public static readonly StaticString UnitAccumulatedExperience = new StaticString("UnitAccumulatedExperience");

	public static readonly StaticString UnitExperience = new StaticString("UnitExperience");

	public static readonly StaticString UnitExperienceGainModifier = new StaticString("UnitExperienceGainModifier");

	public static readonly StaticString UnitExperienceGainPerTurn = new StaticString("UnitExperienceGainPerTurn");

	public static readonly StaticString UnitExperienceRewardAtCreation = new StaticString("UnitExperienceRewardAtCreation");

	public static readonly StaticString UnitNextLevelExperience = new StaticString("UnitNextLevelExperience");

	public static readonly StaticString UnitPoison = new StaticString("UnitPoison");

	/// <summary>
	/// Paired with MaximumUnitSlotCount above.
	/// </summary>
	public static readonly StaticString UnitSlotCount = new StaticString("UnitSlotCount");

	public static readonly StaticString VisionHeight = new StaticString("VisionHeight");

	public static readonly StaticString VisionRange = new StaticString("VisionRange");

	/// <summary>
	/// The Worked* group closes the set of five suffixes. Workers follows it because 'd' sorts
	/// before 'r'.
	/// </summary>
	public static readonly StaticString WorkedCityPoint = new StaticString("WorkedCityPoint");

	public static readonly StaticString WorkedDust = new StaticString("WorkedDust");

	public static readonly StaticString WorkedFood = new StaticString("WorkedFood");

	public static readonly StaticString WorkedIndustry = new StaticString("WorkedIndustry");

	public static readonly StaticString WorkedScience = new StaticString("WorkedScience");

	public static readonly StaticString Workers = new StaticString("Workers");
}
