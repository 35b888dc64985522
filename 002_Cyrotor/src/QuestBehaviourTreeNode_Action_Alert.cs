/*
 * Queues an alert instruction on the quest behaviour with Message and the ToSelf flag, then
 * reports Success.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_Alert : QuestBehaviourTreeNode_Action
{
    [XmlAttribute]
    public string Message { get; set; }

    [XmlAttribute]
    public bool ToSelf { get; set; }

    /// <summary>
    /// ToSelf is true when XML omits the attribute.
    /// </summary>
    public QuestBehaviourTreeNode_Action_Alert()
    {
        this.ToSelf = true;
    }

	#region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        QuestInstruction_Alert instruction = new QuestInstruction_Alert(this.Message, this.ToSelf);
        questBehaviour.Push(instruction);
        return State.Success;
    }


	#endregion
}
