/*
 * A peace-time plan that keeps growing until one of three tests sends it elsewhere, tried in
 * order. If not all cities are mature it goes back to Enhance. If it cannot expand peacefully, or
 * wants a war, it goes to PeaceAdvanced. Only after these does the Peace base move to War.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "Expand")]
public class AIStrategicPlan_Expand : AIStrategicPlan_Peace
{
    public const string PlanName = "Expand";

    public AIStrategicPlan_Expand()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (!layerStrategy.HasOnlyMatureCities())
        {
            nextStateName = AIStrategicPlan_Enhance.PlanName;
            return true;
        }
        if (!layerStrategy.CanExpandWithoutWar())
        {
            nextStateName = AIStrategicPlan_PeaceAdvanced.PlanName;
            return true;
        }
        if (layerStrategy.WantWarWithSomeone())
        {
            nextStateName = AIStrategicPlan_PeaceAdvanced.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
}
