using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's part of the orders that bring each client's marketplace to the host's at the
/// turn's beginning: the refresh carries the host's market as it stands.
/// </summary>
[OrderProcessor(typeof(OrderRefreshMarketplace), "RefreshMarketplace")]
public partial class GameServer
{
	private bool RefreshMarketplacePreprocessor(OrderRefreshMarketplace order)
	{
		ITradeManagementService tradeManagementService = (this.Game != null) ? this.Game.GetService<ITradeManagementService>() : null;
		if (tradeManagementService == null)
		{
			Diagnostics.LogError("[Net] Order preprocessing failed because the game has no marketplace.");
			return false;
		}
		order.Bytes = tradeManagementService.DumpAsBytes();
		return true;
	}
}
