/// <summary>
/// Input agent whose InitialValue is always a constant 0.5.
/// </summary>
public class StrategicInputAgent_NextColonizationThreat : StrategicInputAgent
{
	public override void ComputeInitialValue()
	{
		base.ComputeInitialValue();
		base.InitialValue = 0.5f;
	}
}
