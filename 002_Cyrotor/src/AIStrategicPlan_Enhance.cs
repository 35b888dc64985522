/*
 * A peace-time plan that switches to Expand as soon as the strategy layer reports only mature
 * cities. This test runs before the Peace base rule that moves to War.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "Enhance")]
public class AIStrategicPlan_Enhance : AIStrategicPlan_Peace
{
    public const string PlanName = "Enhance";
    
    // Methods
    public AIStrategicPlan_Enhance()
    {
    }
    
    // Properties
    public override StaticString Name
    {
        get { return PlanName; }
    }
    
    // Methods
    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (layerStrategy.HasOnlyMatureCities())
        {
            nextStateName = AIStrategicPlan_Expand.PlanName;
            return true;
        }
        // Otherwise the Peace checks apply, which move to War while at war.
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
}
