/// <summary>
/// Reference-type holder for a stock factor float that converts implicitly to float; the shared
/// Zero instance starts at 0.
/// </summary>
public class TradableCategoryStockFactor
{
	public float Value;

	public static TradableCategoryStockFactor Zero = new TradableCategoryStockFactor();

	public static implicit operator float(TradableCategoryStockFactor stockFactor)
	{
		return stockFactor.Value;
	}
}
