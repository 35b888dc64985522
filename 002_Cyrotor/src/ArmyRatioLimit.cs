/// <summary>
/// Holds three unit-ratio thresholds named for high, low and full, and the constructor sets all
/// three together.
/// </summary>
public struct ArmyRatioLimit
{
    public float UnitRatioForHigh;
    public float UnitRatioForLow;
    public float UnitRatioForFull;
    
    public ArmyRatioLimit(float unitRatioForHigh ,float unitRatioForLow ,float unitRatioForFull)
    {
        UnitRatioForHigh = unitRatioForHigh;
        UnitRatioForLow = unitRatioForLow;
        UnitRatioForFull = unitRatioForFull;
    }
}
