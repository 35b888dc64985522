/*
 * A leaf plan state that adds no transition rule of its own; its Name is ScienceFocus, one of the
 * four sub-states PeaceAdvanced registers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPath("{0}/AIStrategicPlan/{1}/", "AI/MajorEmpire/AIEntity_Empire/AILayer_Strategy", "ScienceFocus")]
public class AIStrategicPlan_ScienceFocus : AIStrategicPlan_State
{
    public const string PlanName = "ScienceFocus";

    public AIStrategicPlan_ScienceFocus()
    {
    }

    public override StaticString Name
    {
        get { return PlanName; }
    }
}
