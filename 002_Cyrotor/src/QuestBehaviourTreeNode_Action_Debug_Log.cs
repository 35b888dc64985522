/*
 * Pushes a debug log instruction carrying Message onto the quest behaviour each time it runs and
 * reports Success; nothing is logged directly here.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_Debug_Log : QuestBehaviourTreeNode_Action
{
    [XmlAttribute]
    public string Message { get; set; }

    #region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        QuestInstruction_Debug_Log instruction = new QuestInstruction_Debug_Log(this.Message);
        questBehaviour.Push(instruction);
        return State.Success;
    }
    
	#endregion
}
