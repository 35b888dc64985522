/*
 * The default sub-state of the War plan. It moves to WarNegociate once the strategy layer no
 * longer wants the war to continue, and otherwise lets AIStrategicPlan_State decide whether to
 * leave.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "WarSteamroll")]
public class AIStrategicPlan_WarSteamroll : AIStrategicPlan_State
{
    public const string PlanName = "WarSteamroll";

    public AIStrategicPlan_WarSteamroll()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (!layerStrategy.DoIWantThisWarToContinue())
        {
            nextStateName = AIStrategicPlan_WarNegociate.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
}
