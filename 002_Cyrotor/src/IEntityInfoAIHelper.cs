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
    /// <summary>
    /// Check if any city of the empire has the approval status
    /// </summary>
    bool IsEmpireInApprovalStatus(Empire empire, Cyrotor.StaticString status);

    /// <summary>
    /// Check if the city has a status
    /// </summary>
    bool IsCityInApprovalStatus(Empire empire, City city, Cyrotor.StaticString status);

    /// <summary>
    /// Return the ratio of built city improvements of the region's city, or the ratio of converted villages when the empire does not own it.
    /// The development ratio queries cover cities, camps and regions.
    /// </summary>
    float GetDevelopmentRatioOfRegion(Empire empire, Region region);

    /// <summary>
    /// True if the empire owns the city of the region or has converted villages
    /// </summary>
    bool IsRegionInfluencingEmpireDevelopmentRatio(Empire empire, Region region);


    /// <summary>
    /// Return the ratio of city improvements built in the city.
    /// </summary>
    float GetDevelopmentRatioOfCity(City city);

    /// <summary>
    /// Return the ratio of city improvements built in the camp.
    /// </summary>
    float GetDevelopmentRatioOfCamp(Camp camp);

    /// <summary>
    /// Fill a list of district with the district of the city (except exploitation) next to a position.
    /// The bool return tells whether any districts were found.
    /// </summary>
    bool GetListOfDistrictToInteractWith(WorldPosition position, City city, out List<GameEntityGUID> list);

    /// <summary>
    /// Get a city tile of the target next to the army position that the army can attack
    /// </summary>
    /// <param name="army">Army that attacks</param>
    /// <param name="target">City to attack</param>
    District GetDistrictToAttackFrom(Army army, City target);

    /// <summary>
    /// Get the ratio of villages of the region that were converted by the empire
    /// </summary>
    float GetEconomicBonusRatioOfConvertedVillage(Empire empire, Region region);
    
    /// <summary>
    /// Return true if a nearby city is under siege, else false
    /// </summary>
    bool IsNeigbourgCityBesieged(City city);

    /// <summary>
    /// Checks an item's resource policy against the reference and remaining resource lists.
    /// Requires every cost resource of the item to appear in the reference list and to have a
    /// remaining value above zero.
    /// </summary>
    bool CheckResourcePolicyPrerequisites(ItemDefinition itemDefinition, List<AIScoring> referenceResourceList, List<AIScoring> remainingResourceList);

    /// <summary>
    /// Try to extract the priority from an army that is managed by the Recruitment layer.
    /// Takes priority by ref; the bool return tells whether it was set.
    /// </summary>
    /// <param name="army">Army that has a Commander Mission</param>
    /// <param name="priority">Priority of the Mission</param>
    /// <returns>False, if the Commander or the Mission are null</returns>
    bool TryGetCommanderMissionPriority(Army army, ref float priority);

    /// <summary>
    /// Check if the hero of the army can be interrupted.
    /// </summary>
    /// <param name="army">Army with hero unit</param>
    bool CanHeroBeInterrupted(Army army);
    /// <summary>
    /// False when the city has no AI data.
    /// </summary>
    bool IsCityMature(City city);

    /// <summary>
    /// Largest standard unit count among the minor faction's armies and villages in the region; 0
    /// when it has none.
    /// </summary>
    int GetMaxSizeOfMinorFactionArmy(Region region);

    /// <summary>
    /// Looks the region up by index in the world's region array.
    /// Overload that takes a region index instead of a Region.
    /// </summary>
    bool IsMinorFactionAllowedToAttackArmy(int regionIndex);

    bool IsMinorFactionAllowedToAttackArmy(Region region);

    bool IsMinorFactionAllowedToAttackCity(Region region);

    bool IsMinorFactionAllowedToAttackVillage(Region region);

    /// <summary>
    /// Read from the empire's personality registry; 0 when unset.
    /// </summary>
    int GetNumberOfTurnInBesiege(Empire empire);
}
