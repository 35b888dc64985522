/*
 * Opening plan state. It asks to move to Expand once the strategy layer reports at least one
 * mature city, and otherwise defers to the base transition check.
 */
using Cyrotor;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", new object[]
{
    "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy",
    "Start"
})]
public class AIStrategicPlan_Start : AIStrategicPlan_State
{
    public const string PlanName = "Start";

    public override StaticString Name
    {
        get
        {
            return AIStrategicPlan_Start.PlanName;
        }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        // Set before the check, but the base call below can overwrite it when no mature city
        // exists yet.
        nextStateName = "Expand";
        if (this.CheckTransitionToExpand())
        {
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }

    private bool CheckTransitionToExpand()
    {
        return this.layerStrategy.AtLeastOneCityIsMature();
    }
}
