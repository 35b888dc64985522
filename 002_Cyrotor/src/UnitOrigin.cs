/// <summary>
/// The origins of the units that special events put on the market (beyond the origins of
/// TradableOrigin: the world, an empire): they come after World (-3) in the same values.
/// </summary>
public static class UnitOrigin
{
	/// <summary>
	/// A unit the Marius special event put on the market.
	/// </summary>
	public const TradableOrigin SpecialEventMarius = (TradableOrigin)(-4);

	/// <summary>
	/// A unit the titan pirates event put on the market.
	/// </summary>
	public const TradableOrigin SpecialTitanPirate = (TradableOrigin)(-5);
}
