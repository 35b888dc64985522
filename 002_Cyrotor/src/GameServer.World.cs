using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders that its own managers post at the turn's start to keep every
/// client's world alike: the endless day, the dust deposits of the ruins in a heat wave, the orbs'
/// spawns and their changes.
/// </summary>
[OrderProcessor(typeof(OrderToggleEndlessDay), "ToggleEndlessDay")]
[OrderProcessor(typeof(OrderToggleRuinDustDeposits), "ToggleRuinDustDeposits")]
[OrderProcessor(typeof(OrderSetOrbSpawn), "SetOrbSpawn")]
[OrderProcessor(typeof(OrderOrbsChange), "OrbsChange")]
public partial class GameServer
{
	private bool ToggleEndlessDayPreprocessor(OrderToggleEndlessDay order)
	{
		return true;
	}

	private bool ToggleRuinDustDepositsPreprocessor(OrderToggleRuinDustDeposits order)
	{
		return true;
	}

	private bool SetOrbSpawnPreprocessor(OrderSetOrbSpawn order)
	{
		return this.Game != null && this.Game.GetService<IOrbService>() != null;
	}

	/// <summary>
	/// Each position has its quantity.
	/// </summary>
	private bool OrbsChangePreprocessor(OrderOrbsChange order)
	{
		return this.Game != null && this.Game.GetService<IOrbService>() != null && order.WorldPositions != null && order.OrbsQuantity != null && order.OrbsQuantity.Length >= order.WorldPositions.Length;
	}
}
