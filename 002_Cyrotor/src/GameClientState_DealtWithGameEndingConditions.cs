/*
 * Client state that waits for the server after game-ending conditions were handled; Begin only
 * logs, and only when Application.Version.Accessibility is at or below Beta.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GameClientState_DealtWithGameEndingConditions : GameClientState
{
	public GameClientState_DealtWithGameEndingConditions(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.Beta)
		{
			Diagnostics.Log("GameClientState_DealtWithGameEndingConditionsn waiting for server...");
		}
	}
}
