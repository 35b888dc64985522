/*
 * Service that returns the lesser Empire, kills an army by GUID, and spawns armies at given
 * positions with designs, tags, a level and a quest behaviour.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IWildlingsService : IService
{
	Empire GetLesserEmpire();

	void KillArmy(GameEntityGUID armyGUID);

	void SpawnArmies(WorldPosition[] worldPositions, StaticString[] unitDesignsByName, List<StaticString> armiesTags, List<StaticString> unitsTags, int unitsLevel, QuestArmyObjective.QuestBehaviourType armiesBehaviour);
}
