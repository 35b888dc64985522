/*
 * Decorator that succeeds once its army's health ratio is above HealthRatioMinimum; otherwise it
 * fails, with an error code showing whether healing is possible where the army stands.
 */
using Cyrotor;

using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_WaitForHealthRegen : AIBehaviorTreeNode_Decorator
{
    public AIBehaviorTreeNode_Decorator_WaitForHealthRegen()
    {
       // Default that an XML attribute value can replace.
       HealthRatioMinimum = 0.9f;
    }

	[System.Xml.Serialization.XmlAttributeAttribute]
	public float HealthRatioMinimum { get; set; }

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		var friendlyArmyErrorCode = this.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out var controlledArmy);
		if (friendlyArmyErrorCode != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failure;
		}
        float health = controlledArmy.GetPropertyValue(SimulationProperties.Health);
        float maxHealth = controlledArmy.GetPropertyValue(SimulationProperties.MaximumHealth);
        // For example, 85 of 100 gives 0.85, which is not above 0.9, so the node moves on to the
        // healing check; a ratio of exactly 0.9 is also not enough.
        float healthPercentage = health / maxHealth;
        if (healthPercentage > HealthRatioMinimum)
        {
            return State.Success;
        }

        var agency = controlledArmy.Empire.GetAgency<DepartmentOfDefense>();
        if (!agency.CanBeHealedAtWorldPosition(controlledArmy.WorldPosition))
        {
            aiBehaviorTree.ErrorCode = 2;
            return State.Failure;
        }

        // Healing is possible here but health is still too low, so the node fails with a different
        // code than the no-healing case.
        aiBehaviorTree.ErrorCode = 26;
        return State.Failure;
    }
}
