/*
 * A war sub-state that hands over to WarSteamroll whenever the strategy layer wants the war to
 * continue. WarSteamroll does the reverse on the same test, so the War plan alternates between the
 * two on that answer.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "WarNegociate")]
public class AIStrategicPlan_WarNegociate : AIStrategicPlan_State
{
    public const string PlanName = "WarNegociate";

    public AIStrategicPlan_WarNegociate()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (layerStrategy.DoIWantThisWarToContinue())
        {
            nextStateName = AIStrategicPlan_WarSteamroll.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
}
