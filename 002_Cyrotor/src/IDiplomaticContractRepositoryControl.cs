/*
 * Control side of the DiplomaticContract repository: it is enumerable, and it can clear every
 * entry or unregister one by entity or by GUID.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;


public interface IDiplomaticContractRepositoryControl : IService, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<DiplomaticContract>, IRepositoryService<DiplomaticContract>
{
	void Clear();
	void Unregister(IGameEntity gameEntity);
	void Unregister(GameEntityGUID guid);
}
