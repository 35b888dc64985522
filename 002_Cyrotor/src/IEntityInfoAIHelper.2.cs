using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

/// <summary>
/// AI service answering questions about armies, cities, regions and empires.
/// </summary>
public interface IEntityInfoAIHelper : IService
{
	// Methods
	bool CanHeroBeInterrupted(Army army);

    /// <summary>
    /// Checks an item's resource policy against the reference and remaining resource lists.
    /// </summary>
    bool CheckResourcePolicyPrerequisites(ItemDefinition itemDefinition, List<AIScoring> referenceResourceList, List<AIScoring> remainingResourceList);

	/// <summary>
	/// The development ratio queries cover cities, camps and regions.
	/// </summary>
	float GetDevelopmentRatioOfCity(City city);

	float GetDevelopmentRatioOfCamp(Camp camp);

	float GetDevelopmentRatioOfRegion(Empire empire, Region region);

	District GetDistrictToAttackFrom(Army army, City target);

	/// <summary>
	/// The bool return tells whether any districts were found.
	/// </summary>
	bool GetListOfDistrictToInteractWith(WorldPosition position, City city, out List<GameEntityGUID> list);

	int GetMaxSizeOfMinorFactionArmy(Region region);

	int GetNumberOfTurnInBesiege(Empire empire);

	bool IsCityInApprovalStatus(Empire empire, City city, StaticString status);

	bool IsCityMature(City city);

	bool IsEmpireInApprovalStatus(Empire empire, StaticString status);

	bool IsMinorFactionAllowedToAttackArmy(Region region);

	/// <summary>
	/// Overload that takes a region index instead of a Region.
	/// </summary>
	bool IsMinorFactionAllowedToAttackArmy(int regionIndex);

	bool IsMinorFactionAllowedToAttackCity(Region region);

	bool IsMinorFactionAllowedToAttackVillage(Region region);

	bool IsNeigbourgCityBesieged(City city);

	bool IsRegionInfluencingEmpireDevelopmentRatio(Empire empire, Region region);

	/// <summary>
	/// Takes priority by ref; the bool return tells whether it was set.
	/// </summary>
	bool TryGetCommanderMissionPriority(Army army, ref float priority);
}
