using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each client's processing of the world orders of the turn's start.
/// </summary>
[OrderProcessor(typeof(OrderToggleEndlessDay), "ToggleEndlessDay")]
[OrderProcessor(typeof(OrderToggleRuinDustDeposits), "ToggleRuinDustDeposits")]
[OrderProcessor(typeof(OrderSetOrbSpawn), "SetOrbSpawn")]
[OrderProcessor(typeof(OrderOrbsChange), "OrbsChange")]
public partial class GameClient
{
	/// <summary>
	/// The endless day's global tag follows the server's (the server set its own already).
	/// </summary>
	private IEnumerator ToggleEndlessDayProcessor(OrderToggleEndlessDay order)
	{
		bool tagged = SimulationGlobal.GlobalTagsContains(DownloadableContent8.EndlessDay.ReadOnlyTag);
		if (order.EndlessDay && !tagged)
		{
			SimulationGlobal.AddGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
		}
		else if (!order.EndlessDay && tagged)
		{
			SimulationGlobal.RemoveGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
		}
		yield break;
	}

	/// <summary>
	/// The ruins' listeners turn their dust deposits on or off.
	/// </summary>
	private IEnumerator ToggleRuinDustDepositsProcessor(OrderToggleRuinDustDeposits order)
	{
		SeasonManager.NotifyDustDepositsToggle(order.RuinDustDeposits);
		yield break;
	}

	/// <summary>
	/// Every client draws the same spawns from the server's seed.
	/// </summary>
	private IEnumerator SetOrbSpawnProcessor(OrderSetOrbSpawn order)
	{
		IOrbService orbService = (this.Game != null) ? this.Game.GetService<IOrbService>() : null;
		if (orbService != null)
		{
			orbService.PreselectOrbSpawns(order.Seed);
		}
		yield break;
	}

	private IEnumerator OrbsChangeProcessor(OrderOrbsChange order)
	{
		IOrbService orbService = (this.Game != null) ? this.Game.GetService<IOrbService>() : null;
		if (orbService != null)
		{
			orbService.ApplyOrbsChange(order.WorldPositions, order.OrbsQuantity);
		}
		yield break;
	}
}
