/// <summary>
/// Base class for compound strategic plan states. Initialize caches the empire entity and its
/// strategy layer before the base initialization runs, then loads personality-driven field values.
/// Release clears both references after the base release.
/// </summary>
public abstract class AIStrategicPlan_StateCompound : AIStateMachine_StateCompound<AIStrategicPlanDefinition>
{
	protected AIEntity_Empire empireEntity;
	protected AILayer_Strategy layerStrategy;

	public override void Initialize(AIEntity entity)
	{
		this.empireEntity = (entity as AIEntity_Empire);
        this.layerStrategy = this.empireEntity.GetLayer<AILayer_Strategy>();
		base.Initialize(entity);

		// Load of the score factor
        InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.empireEntity.Empire, this);
	}

	public override void Release()
	{
		base.Release();
		this.empireEntity = null;
		this.layerStrategy = null;
	}
}
