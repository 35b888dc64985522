namespace Cyrotor.Unity.Game
{
	/// <summary>
	/// What became of an order posted to the server.
	/// </summary>
	public enum PostOrderResponse
	{
		None,
		Unknown,
		Processed,
		PreprocessHasFailed,
		PendingApiPurchase,
		EmpireHasNoInfiltratePointOfInterestUnlocked,
	}
}
