/*
 * Marks an object as a game entity identified by a GameEntityGUID.
 */
using Cyrotor.Unity.Gui;

public interface IGameEntity
{
	GameEntityGUID GUID { get; }
}
