/*
 * A leaf plan state that adds no transition rule of its own; its Name is the constant PrepareWar,
 * one of the four sub-states PeaceAdvanced registers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "PrepareWar")]
public class AIStrategicPlan_PrepareWar : AIStrategicPlan_State
{
    public const string PlanName = "PrepareWar";

    public AIStrategicPlan_PrepareWar()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }
}
