/// <summary>
/// Kind of boundary between districts, from None through fences and battlements.
/// </summary>
public enum DistrictSeparationType
{
	None,
	Fence,
	Battlement,
	BattlementDoor,
	CliffBattlement
}
