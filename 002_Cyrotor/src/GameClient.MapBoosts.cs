using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Each client's processing of the map boosts' orders: every client draws the same spawn tiles
/// from the server's seed (and the host's then posts the boosts it gives them), the
/// boosts are spawned (the armies already on one take it), or removed with their effects.
/// </summary>
[OrderProcessor(typeof(OrderSetMapBoostSpawn), "SetMapBoostSpawn")]
[OrderProcessor(typeof(OrderSpawnMapBoosts), "SpawnMapBoosts")]
[OrderProcessor(typeof(OrderRemoveMapBoosts), "RemoveMapBoosts")]
public partial class GameClient
{
	private IEnumerator SetMapBoostSpawnProcessor(OrderSetMapBoostSpawn order)
	{
		IMapBoostService mapBoostService = this.Game.GetService<IMapBoostService>();
		if (mapBoostService != null)
		{
			mapBoostService.PreselectMapBoostSpawns(order.Seed);
			if (this.Session != null && this.Session.IsHosting)
			{
				mapBoostService.DistributeMapBoosts();
			}
		}
		yield break;
	}

	private IEnumerator SpawnMapBoostsProcessor(OrderSpawnMapBoosts order)
	{
		IMapBoostService mapBoostService = this.Game.GetService<IMapBoostService>();
		if (mapBoostService != null)
		{
			mapBoostService.AddMapBoosts(order.MapBoostsGUIDs, order.MapBoostDefinitionNames, order.WorldPositions);
			mapBoostService.CheckArmiesOverMapBoostAfterDistribution();
		}
		yield break;
	}

	private IEnumerator RemoveMapBoostsProcessor(OrderRemoveMapBoosts order)
	{
		IMapBoostService mapBoostService = this.Game.GetService<IMapBoostService>();
		if (mapBoostService != null)
		{
			mapBoostService.RemoveMapBoosts();
		}
		yield break;
	}
}
