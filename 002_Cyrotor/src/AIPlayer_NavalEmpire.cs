/*
 * Runs the AI player for naval empires. Empires added through RegisterNavalEmpire before
 * OnInitialize runs get their personalities applied. Then, in registration order, one
 * AIEntity_NavalEmpire is created for each, initialized to completion and added to the entity
 * list. OnRelease clears the registered list.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AIPlayer_NavalEmpire : AIPlayer
{
	private List<NavalEmpire> navalEmpires = new List<NavalEmpire>();

	/// <summary>
	/// Must be called before OnInitialize, since entities are created only from the empires
	/// registered by then.
	/// </summary>
	public void RegisterNavalEmpire(NavalEmpire navalEmpire)
	{
		this.navalEmpires.Add(navalEmpire);
	}
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		base.ApplyPersonalities(gameService.Game as Game, navalEmpires.ConvertAll<Empire>(delegate(NavalEmpire match)
		{
			return match;
		}));
		for (int index = 0; index < this.navalEmpires.Count; index++)
		{
			AIEntity_NavalEmpire roaming = new AIEntity_NavalEmpire(navalEmpires[index])
			{
				AIPlayer = this
			};
			// Each entity finishes initializing before it is added and before the next one is
			// created.
			yield return roaming.Initialize();
			base.AIEntities.Add(roaming);
		}
		yield break;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.navalEmpires.Clear();
	}
}
