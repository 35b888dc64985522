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
		float num = 0f;
		float num2 = 0f;
		for (int i = 0; i < game.Empires.Length; i++)
		{
			// Only major empires are compared; the rival count is the highest among the others.
			if (!(game.Empires[i] is MajorEmpire))
			{
				continue;
			}
			float propertyValue = ((SimulationObjectWrapper)game.Empires[i]).GetPropertyValue("UnlockedTechnologyCount");
			if (i == empire.Index)
			{
				num = propertyValue;
			}
			else if (num2 < propertyValue)
			{
				num2 = propertyValue;
			}
		}
		// Below 5 unlocked technologies the value is a flat 0.3, whoever the rivals are.
		if (num < 5f)
		{
			base.InitialValue = 0.3f;
			return;
		}
		// Ahead maps below 0.5, e.g. 12 vs 8: ratio 1.5, 0.5 * (1 - 0.75) = 0.125. A ratio of 2,
		// or no rival technologies, gives 0.
		if (num > num2)
		{
			float num3 = 2f;
			if (num2 > 0f)
			{
				num3 = num / num2;
			}
			base.InitialValue = num3 / 2f;
			base.InitialValue = 0.5f * (1f - base.InitialValue);
		}
		else
		{
			// Level or behind maps above 0.5: equal counts give 0.5 * (1 + 1 / 1.5) ≈ 0.83, and 10
			// vs 15 gives 1.0.
			float num4 = 1.5f;
			if (num > 0f)
			{
				num4 = num2 / num;
			}
			base.InitialValue = num4 / 1.5f;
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
			IGameService service = Services.GetService<IGameService>();
			game = service.Game as Game;
		}
	}
}
