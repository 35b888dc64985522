/*
 * A game entity that a single Lock call both locks and unlocks, depending on its bool argument,
 * passing the locking GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ILockableTarget : IGameEntity
{
	bool IsLocked { get; }
	void Lock(GameEntityGUID lockedByGuid, bool locked);
}
