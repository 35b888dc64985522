using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's checks of the orders that the map boost manager posts through the server's
/// controller in a heat wave: the spawn tiles' seed, the boosts spawned on them (the server gives
/// each its GUID) and their removal when the heat wave ends.
/// </summary>
[OrderProcessor(typeof(OrderSetMapBoostSpawn), "SetMapBoostSpawn")]
[OrderProcessor(typeof(OrderSpawnMapBoosts), "SpawnMapBoosts")]
[OrderProcessor(typeof(OrderRemoveMapBoosts), "RemoveMapBoosts")]
public partial class GameServer
{
	private bool SetMapBoostSpawnPreprocessor(OrderSetMapBoostSpawn order)
	{
		return this.Game != null && this.Game.GetService<IMapBoostService>() != null;
	}

	/// <summary>
	/// Each boost has its definition's name; the server gives each one a GUID.
	/// </summary>
	private bool SpawnMapBoostsPreprocessor(OrderSpawnMapBoosts order)
	{
		if (this.Game == null || this.Game.GetService<IMapBoostService>() == null || order.MapBoostDefinitionNames.Length < order.WorldPositions.Length)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the map boosts have no definition.");
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = this.Game.GetService<IGameEntityRepositoryService>();
		GameEntityGUID[] guids = new GameEntityGUID[order.WorldPositions.Length];
		for (int index = 0; index < guids.Length; index++)
		{
			guids[index] = gameEntityRepositoryService.GenerateGUID();
		}
		order.MapBoostsGUIDs = guids;
		return true;
	}

	private bool RemoveMapBoostsPreprocessor(OrderRemoveMapBoosts order)
	{
		return this.Game != null && this.Game.GetService<IMapBoostService>() != null;
	}
}
