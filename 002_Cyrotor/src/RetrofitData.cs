/// <summary>
/// Holds whether retrofitting is allowed, its military power difference and costs.
/// </summary>
public class RetrofitData
{
	public bool MayRetrofit { get; set; }

	public float MilitaryPowerDifference { get; set; }

	public ConstructionCost[] RetrofitCosts { get; set; }
}
