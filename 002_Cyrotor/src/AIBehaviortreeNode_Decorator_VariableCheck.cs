/*
 * Decorator that only tests whether a key is present in the tree's Variables, succeeding on
 * presence for Exists or on absence for NotExists.
 */
using Cyrotor;

using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviortreeNode_Decorator_VariableCheck : AIBehaviorTreeNode_Decorator
{
	public enum Operation
	{
		Exists ,
		NotExists
	}

    public AIBehaviortreeNode_Decorator_VariableCheck()
    {
        
    }

	[System.Xml.Serialization.XmlAttributeAttribute]
    public Operation CheckOperation { get; set; }

	[System.Xml.Serialization.XmlAttributeAttribute]
	public string VarName { get; set; }

    protected override State Execute(AIBehaviorTree behaviorTree, params object[] parameters)
    {
		// A null or empty name fails under both operations, even NotExists.
		if (string.IsNullOrEmpty(VarName))
        {
			return State.Failure;
        }
		bool varExists = behaviorTree.Variables.ContainsKey(VarName);
        switch (CheckOperation)
        {
            case Operation.NotExists:
				// Inverting the flag lets the single test below serve both operations.
				varExists = !varExists;
				break;
        }

        if (varExists)
        {
            return State.Success;
        }
        return State.Failure;
    }
}
