/*
 * Base for peace-time plans: subclasses that defer to it move to War while the strategy layer
 * reports a war; otherwise AIStrategicPlan_State decides.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class AIStrategicPlan_Peace : AIStrategicPlan_State
{
    protected AIStrategicPlan_Peace()
    {
    }

    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (layerStrategy.IsAtWar())
        {
            nextStateName = AIStrategicPlan_War.PlanName;
            return true;
        }
        return base.NeedToChangeTheCurrentState(out nextStateName);
    }
}
