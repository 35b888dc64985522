/*
 * Decorator that succeeds only when the object stored under TargetVarName is a City, Village or
 * Army matching TargetTypeCheck, with both settings read from XML attributes. Execute first
 * requires a usable army under "$Army", then looks up and type-tests the target.
 */
using Cyrotor;

using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_TargetTypeCheck : AIBehaviorTreeNode_Decorator
{
	public enum TargetsType
	{
		City,
		Village,
		Army
	}

    public AIBehaviorTreeNode_Decorator_TargetTypeCheck()
    {
       
    }

	[System.Xml.Serialization.XmlAttributeAttribute]
    public TargetsType TargetTypeCheck { get; set; }

	[System.Xml.Serialization.XmlAttributeAttribute]
    public string TargetVarName { get; set; }

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		// Any code other than None from fetching "$Army" fails the node before the target is
		// examined, so even a pure type check needs a controllable army.
		var friendlyArmyErrorCode = this.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out var controlledArmy);
		if (friendlyArmyErrorCode != AIArmyMission.AIArmyMissionErrorCode.None)
		{
			return State.Failure;
		}
        if (!aiBehaviorTree.Variables.ContainsKey(TargetVarName))
        {
            aiBehaviorTree.LogError("$Target not set", new object[0]);
            return State.Failure;
        }
        // The 'as' cast yields null both for stored nulls and for values that are not
        // IWorldPositionable, and both cases fail with error code 10.
        IWorldPositionable target = aiBehaviorTree.Variables[TargetVarName] as IWorldPositionable;
        if (target == null)
        {
            aiBehaviorTree.ErrorCode = 10;
            return State.Failure;
        }

        // A target of none of the three types, or of a type other than TargetTypeCheck, falls
        // through to Failure; for example, a Village with TargetTypeCheck set to City fails.
        if (target is City)
        {
            if (TargetTypeCheck == TargetsType.City)
			{
                return State.Success;
            }
        }
		else if(target is Village)
        {
			if (TargetTypeCheck == TargetsType.Village)
			{
                return State.Success;
            }
        }
        else if (target is Army)
        {
			if (TargetTypeCheck == TargetsType.Army)
			{
                return State.Success;
            }
        }

		return State.Failure;
	}
}
