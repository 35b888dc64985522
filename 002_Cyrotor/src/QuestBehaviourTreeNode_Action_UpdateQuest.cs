/*
 * Queues an instruction on the quest behaviour that moves the quest to the configured state, and
 * always reports Success.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action_UpdateQuest : QuestBehaviourTreeNode_Action
{
    [XmlAttribute]
    public QuestState State { get; set; }

    /// <summary>
    /// The return type is fully qualified because the State property hides the behaviour-tree State
    /// enum inside this class.
    /// </summary>
    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        QuestInstruction instruction = new QuestInstruction_UpdateQuest(this.State);
        questBehaviour.Push(instruction);

        return Cyrotor.Unity.AI.BehaviourTree.State.Success;
    }
}
