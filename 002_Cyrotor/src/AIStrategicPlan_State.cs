/*
 * Base class for single strategic plan states. Initialize loads the plan definition stored under
 * the state's Name, caches the empire entity and its strategy layer, and loads personality-driven
 * field values onto the instance. Begin applies the definition: it registers each parameter
 * modifier group in the empire's AI context and hands the definition to the Amas empire layer.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using UnityEngine;


public abstract class AIStrategicPlan_State : AIStateMachine_State<AIStrategicPlanDefinition>
{
    protected AIEntity_Empire aiEmpire;
    protected AILayer_Strategy layerStrategy;


    public override void Initialize(AIEntity entity)
    {
        var aiStrategicPlanDatabase = Databases.GetDatabase<AIStrategicPlanDefinition>(false);
        // The database key is the state's Name, so every subclass must match an existing
        // definition.
        this.StateDefinition = aiStrategicPlanDatabase.GetValue(this.Name);

        base.Initialize(entity);

        this.aiEmpire = (entity as AIEntity_Empire);
        this.layerStrategy = this.aiEmpire.GetLayer<AILayer_Strategy>();

        // Load of the score factor
        InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.aiEmpire.Empire, this);
    }

    public override void Begin()
    {
        base.Begin();
        this.ApplyStrategicPlan();
    }

    public override void Release()
    {
        this.aiEmpire = null;
        this.layerStrategy = null;
    }

    protected virtual void ApplyStrategicPlan()
    {
        // Each modifier group is registered under its own group name, so groups with distinct
        // names are applied side by side.
        for (int i = 0; i < this.StateDefinition.ParameterModifierGroups.Length; i++)
        {
            this.aiEmpire.Context.RegisterModifiers(this.StateDefinition.ParameterModifierGroups[i].Name, this.StateDefinition.ParameterModifierGroups[i].ParameterModifiers);
        }
        AILayer_AmasEmpire layer = this.aiEmpire.GetLayer<AILayer_AmasEmpire>();
        layer.ChangeAIStrategicPlan(this.StateDefinition);
    }
}
