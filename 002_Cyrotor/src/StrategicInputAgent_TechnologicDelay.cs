/*
 * Rates the empire's technology standing against the strongest major rival from each major
 * empire's UnlockedTechnologyCount: values fall below 0.25 when ahead and rise from about 0.83
 * when level or behind. The result is not clamped, so a large lead goes negative and a large lag
 * exceeds 1.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class StrategicInputAgent_TechnologicDelay : StrategicInputAgent
{
	private Empire empire;
	private Game game;

	public override void ComputeInitialValue()
	{
		base.ComputeInitialValue();
		float ownTechnologyCount = 0f;
		float bestRivalTechnologyCount = 0f;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			if (!(game.Empires[i] is MajorEmpire))
			{
				continue;
			}
			float technologyCount = game.Empires[i].GetPropertyValue("UnlockedTechnologyCount");
			// The own empire is found by comparing the array position with empire.Index.
			if (i == empire.Index)
			{
				ownTechnologyCount = technologyCount;
			}
			else if (bestRivalTechnologyCount < technologyCount)
			{
				bestRivalTechnologyCount = technologyCount;
			}
		}
		// Before five own technologies the comparison is skipped entirely.
		if (ownTechnologyCount < 5f)
		{
			base.InitialValue = 0.3f;
			return;
		}
		if (ownTechnologyCount > bestRivalTechnologyCount)
		{
			float leadRatio = 2f;
			if (bestRivalTechnologyCount > 0f)
			{
				leadRatio = ownTechnologyCount / bestRivalTechnologyCount;
			}
			// Ahead: 12 against 8 gives ratio 1.5, then 0.5 × (1 − 0.75) = 0.125; with no rival
			// technologies the ratio defaults to 2, giving 0.
			base.InitialValue = leadRatio / 2f;
			base.InitialValue = 0.5f * (1f - base.InitialValue);
		}
		else
		{
			float lagRatio = 1.5f;
			if (ownTechnologyCount > 0f)
			{
				lagRatio = bestRivalTechnologyCount / ownTechnologyCount;
			}
			// Level or behind: equal counts give ratio 1 and 0.5 × (1 + 0.667) ≈ 0.83; 8 against
			// 12 gives ratio 1.5 and exactly 1.
			base.InitialValue = lagRatio / 1.5f;
			base.InitialValue = 0.5f * (1f + base.InitialValue);
		}
	}

	public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		base.Initialize(network, agentDefinition);
		empire = base.network.Entity.Empire;
		if (empire == null)
		{
			Diagnostics.LogError("Can't retrieve the empire.");
		}
		else
		{
			IGameService gameService = Services.GetService<IGameService>();
			game = gameService.Game as Game;
		}
	}
}
