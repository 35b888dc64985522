/*
 * Queues an update that moves one named quest step to the configured state and passes the
 * HideRewards flag along with it. The node fails when the quest has no step by that name.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action_UpdateStep : QuestBehaviourTreeNode_Action
{
    [XmlIgnore]
    public StaticString StepName { get; set; }

    [XmlAttribute]
    public QuestState State { get; set; }

    [XmlAttribute]
    public bool HideRewards { get; set; }

    [XmlAttribute("StepName")]
    public string XmlSerializableStepName
    {
        get
        {
            return (string)this.StepName;
        }
        set
        {
            this.StepName = value;
        }
    }

    public QuestBehaviourTreeNode_Action_UpdateStep()
    {
        this.HideRewards = false;
    }

    /// <summary>
    /// The return type is fully qualified because the State property hides the behaviour-tree State
    /// enum here.
    /// </summary>
    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        int stepIndexByName = questBehaviour.Quest.GetStepIndexByName(this.StepName);
        // -1 means no step matched the name; in that case nothing is pushed and the node fails.
        if (stepIndexByName != -1)
        {
            QuestInstruction instruction = new QuestInstruction_UpdateStep(stepIndexByName, this.State, this.HideRewards);
            questBehaviour.Push(instruction);
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }

        return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
    }
}
