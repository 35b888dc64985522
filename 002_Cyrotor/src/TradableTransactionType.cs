/// <summary>
/// Transaction kinds held in one byte: Buyout, Sellout, Ban and Unban, numbered 0 to 3.
/// </summary>
public enum TradableTransactionType : byte
{
	Buyout,
	Sellout,
	Ban,
	Unban
}
