/// <summary>
/// Pairs an influence definition with its resolved source agent; e.g. Percent 0.5, source
/// InitialValue 0.8, ReferenceValue 0.6 gives 0.5 × 0.2 / 0.4 = 0.25, and no agent gives 0.
/// </summary>
public class StrategicInfluence
{
	public IStrategicAgent Agent { get; set; }

	public StrategicInfluenceDefinition InfluenceDefintion { get; set; }

	public float GetInfluence()
	{
		if (Agent == null)
		{
			return 0f;
		}
		return InfluenceDefintion.Percent * (Agent.InitialValue - InfluenceDefintion.ReferenceValue) / (1f - InfluenceDefintion.ReferenceValue);
	}
}
