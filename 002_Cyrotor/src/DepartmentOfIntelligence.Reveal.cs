using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The spy's action that reveals the spies of the empire whose city it has infiltrated, checked and
/// ended as the other infiltration actions are (see DepartmentOfIntelligence.InfiltrationOrders.cs).
/// </summary>
[OrderProcessor(typeof(OrderRevealInfiltratedSpiesByInfiltration), "RevealInfiltratedSpiesByInfiltration")]
public partial class DepartmentOfIntelligence
{
	/// <summary>
	/// The server names the spies revealed: those the city's empire has infiltrated in cities, as
	/// many as the action reveals (all of them for -1).
	/// </summary>
	private bool RevealInfiltratedSpiesByInfiltrationPreprocessor(OrderRevealInfiltratedSpiesByInfiltration order)
	{
		City city;
		if (!this.PreprocessInfiltrationAction(order, out city))
		{
			return false;
		}
		DepartmentOfIntelligence revealed = city.Empire.GetAgency<DepartmentOfIntelligence>();
		IEnumerable<GameEntityGUID> spies = (revealed == null) ? Enumerable.Empty<GameEntityGUID>() : revealed.InfiltrationProcesses.Where((InfiltrationProcessus processus) => processus.SpyState == InfiltrationProcessus.InfiltrationState.Infiltrated).Select((InfiltrationProcessus processus) => processus.HeroGuid);
		order.InfiltratedHeroGUIDs = ((order.NumberOfSpiesToReveal < 0) ? spies : spies.Take(order.NumberOfSpiesToReveal)).ToArray();
		return true;
	}

	/// <summary>
	/// The revealed spies lose the action's share of their maximum health at once (down to 0), and
	/// the spy's empire learns who they are.
	/// </summary>
	private IEnumerator RevealInfiltratedSpiesByInfiltrationProcessor(OrderRevealInfiltratedSpiesByInfiltration order)
	{
		City city;
		if (!DepartmentOfIntelligence.TryGetEntity<City>(order.InfiltratedCityGUID, out city) || city.Empire == null)
		{
			yield break;
		}
		GameEntityGUID[] heroGuids = order.InfiltratedHeroGUIDs ?? new GameEntityGUID[0];
		for (int index = 0; index < heroGuids.Length; index++)
		{
			Unit hero;
			if (order.Damage > 0f && DepartmentOfIntelligence.TryGetEntity<Unit>(heroGuids[index], out hero))
			{
				float health = hero.GetPropertyBaseValue(SimulationProperties.Health);
				hero.SetPropertyBaseValue(SimulationProperties.Health, Math.Max(0f, health - hero.GetPropertyValue(SimulationProperties.MaximumHealth) * order.Damage));
				hero.Refresh(false);
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventInfiltratedHeroesRevealed(base.Empire, city.GUID, heroGuids, order.NumberOfSpiesToReveal));
		}
		this.EndInfiltrationAction(order, city);
	}
}
