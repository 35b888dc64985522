/// <summary>
/// Post-processing quality, from Disabled at 0 up to High at 3, so levels compare numerically.
/// </summary>
public enum PostProcessingQualityLevel
{
	Disabled,
	Low,
	Medium,
	High
}
