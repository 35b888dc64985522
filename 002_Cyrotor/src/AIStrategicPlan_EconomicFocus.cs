/*
 * A leaf plan state that adds no transition rule of its own; its Name is the constant
 * EconomicFocus, matching the last part of its registry path.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "EconomicFocus")]
public class AIStrategicPlan_EconomicFocus : AIStrategicPlan_State
{
    public const string PlanName = "EconomicFocus";

    public AIStrategicPlan_EconomicFocus()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }
}
