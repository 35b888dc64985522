/*
 * A compound war plan holding either WarNegociate or WarSteamroll, and starting in WarSteamroll
 * when no sub-state is set. It returns to Enhance once the strategy layer no longer reports a war;
 * otherwise the compound base decides.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "War")]
public class AIStrategicPlan_War : AIStrategicPlan_StateCompound
{
    public const string PlanName = "War";

    public AIStrategicPlan_War()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (!layerStrategy.IsAtWar())
        {
            nextStateName = AIStrategicPlan_Enhance.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }

    public override void Begin()
    {
        if (CurrentState == null)
        {
            // Fills only an empty slot, so an existing sub-state is kept across Begin calls.
            CurrentState = FindStateByName(AIStrategicPlan_WarSteamroll.PlanName);
        }
        base.Begin();
    }

    protected override void FillStateList()
    {
        RegisterState(new AIStrategicPlan_WarNegociate());
        RegisterState(new AIStrategicPlan_WarSteamroll());
    }
}
