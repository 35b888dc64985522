/*
 * A leaf plan state that adds no transition rule of its own; its Name is the constant
 * DiplomacyFocus, the same key that ends its personality registry path.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "DiplomacyFocus")]
public class AIStrategicPlan_DiplomacyFocus : AIStrategicPlan_State
{
    public const string PlanName = "DiplomacyFocus";

    public AIStrategicPlan_DiplomacyFocus()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }
}
