/// <summary>
/// A signed-byte origin. Negative values are special origins, and casting an index from 0 to 7
/// gives Empire0 to Empire7.
/// </summary>
public enum TradableOrigin : sbyte
{
	Undefined = -1,
	UndefinedEmpire = -2,
	World = -3,
	Empire0 = 0,
	Empire1 = 1,
	Empire2 = 2,
	Empire3 = 3,
	Empire4 = 4,
	Empire5 = 5,
	Empire6 = 6,
	Empire7 = 7
}
