/// <summary>
/// Registers the five strategic plan states (Start, Expand, Enhance, PeaceAdvanced and War) with
/// the inherited state machine, in that order.
/// </summary>
public class AIStrategicPlan_Main : AIStateMachine<AIStrategicPlanDefinition>
{
    protected override void FillStateList()
    {
        RegisterState(new AIStrategicPlan_Start());
        RegisterState(new AIStrategicPlan_Expand());
        RegisterState(new AIStrategicPlan_Enhance());
        RegisterState(new AIStrategicPlan_PeaceAdvanced());
        RegisterState(new AIStrategicPlan_War());
    }
}
