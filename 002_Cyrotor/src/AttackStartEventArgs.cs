/*
 * Event data naming the attacking army and the game entity it targets, both set once by the
 * constructor.
 */
using System;
using Cyrotor.Unity.Game;

public class AttackStartEventArgs : EventArgs
{
	public AttackStartEventArgs(Army attacker, IGameEntity defenderGameEntity)
	{
		this.Attacker = attacker;
		this.DefenderGameEntity = defenderGameEntity;
	}

	public Army Attacker { get; private set; }

	public IGameEntity DefenderGameEntity { get; private set; }
}
