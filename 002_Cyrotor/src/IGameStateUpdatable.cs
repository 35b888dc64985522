/*
 * Update hook keyed by a GameState subtype T, receiving the GameInterface.
 */
using Cyrotor.Unity.Game;
using UnityEngine;


public interface IGameStateUpdatable<T> where T : GameState
{
	// Methods
	void Update(GameInterface gameInterface);
}
