/*
 * Manages leeches keyed by GameEntityGUID. A leech is created with a definition, a leeching
 * empire, a leeched context and a duration. It can then be fetched, extended, redefined or
 * destroyed, and leeches can be listed by context or by leecher.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public interface ILeechService : IService
{
	Leech GetLeech(GameEntityGUID leechGuid);

	/// <summary>
	/// T must be both a SimulationObjectWrapper and an IGameEntity, so the same context object can
	/// later be passed to GetLeechesOn, which takes an IGameEntity.
	/// </summary>
	void CreateLeech<T>(GameEntityGUID leechGuid, LeechDefinition leechDefinition, Empire leecher, T leechedContext, int duration) where T : SimulationObjectWrapper, IGameEntity;

	void DestroyLeech(GameEntityGUID leechGuid);

	void ExtendLeechDuration(GameEntityGUID leechGuid, int duration);

	IEnumerable<Leech> GetLeechesOn(IGameEntity leechedContext);

	IEnumerable<Leech> GetLeechesFrom(Empire leecher);

	void ReplaceLeechDefinition(GameEntityGUID leechGuid, LeechDefinition leechDefinition, int duration);
}
