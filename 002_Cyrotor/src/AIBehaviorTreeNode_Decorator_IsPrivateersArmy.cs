/*
 * Decorator that reads an Army from the tree variable named by TargetVarName and returns Running
 * or Failure depending on its IsPrivateers flag, with Inverted flipping the test.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
/// <summary>
/// Check whether the army is a privateers army
/// </summary>
public class AIBehaviorTreeNode_Decorator_IsPrivateersArmy : AIBehaviorTreeNode_Decorator
{
    #region Constructors
    public AIBehaviorTreeNode_Decorator_IsPrivateersArmy()
    {
        Inverted = false;
    }
    #endregion

    #region Xml serialization
    [XmlAttribute]
    public bool Inverted { get; set; }
    [XmlAttribute]
    public string TargetVarName { get; set; }
    #endregion

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        // A null or non-Army value sets SelfMissing and fails.
        Army selfArmy = aiBehaviorTree.Variables[TargetVarName] as Army;
        if (selfArmy == null)
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.SelfMissing;
            return State.Failure;
        }
        var isPrivateers = selfArmy.IsPrivateers;
        // Running stands for success: when Inverted, a non-privateers army passes and a privateers
        // army fails, and ErrorCode is not set on either failure path.
        if (Inverted)
        {
            if (!isPrivateers)
            {
                return State.Running;
            }
            return State.Failure;
        }
        if (isPrivateers)
        {
            return State.Running;
        }
        return State.Failure;
    }

}
