/// <summary>
/// Input agent whose InitialValue is the best colonization preference the world-atlas helper
/// reports in its region data for the owning empire's index, with the helper taken from the AI
/// scheduler's services.
/// </summary>
public class StrategicInputAgent_NextColonizationScore : StrategicInputAgent
{
	private Empire empire;
	private IWorldAtlasAIHelper worldAtlasHelper;

	public override void ComputeInitialValue()
	{
		base.ComputeInitialValue();
		float bestColonizePreferenceInRegionData = worldAtlasHelper.GetBestColonizePreferenceInRegionData(this.empire.Index);
		base.InitialValue = bestColonizePreferenceInRegionData;
	}

	public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		base.Initialize(network, agentDefinition);
		this.empire = network.Entity.Empire;
		this.worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
	}
}
