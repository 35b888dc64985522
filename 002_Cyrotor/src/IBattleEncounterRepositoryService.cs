/*
 * Repository service of battle encounters that can be enumerated, cleared and searched by GUID.
 */
using System.Collections;
using System.Collections.Generic;

public interface IBattleEncounterRepositoryService : Cyrotor.Unity.Framework.IService, IRepositoryService<BattleEncounter>, IEnumerable, IEnumerable<BattleEncounter>
{
	void Clear();

	bool TryGetValue(GameEntityGUID guid, out BattleEncounter battleEncounter);
}
