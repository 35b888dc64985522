/*
 * Passes every begin-turn event except the one for the quest's starting turn, which fails unless
 * AllowOnQuestStart is set.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor;

public class QuestBehaviourTreeNode_Decorator_BeginTurn : QuestBehaviourTreeNode_Decorator<EventBeginTurn>
{
    [XmlAttribute]
    public bool AllowOnQuestStart { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventBeginTurn e, params object[] parameters)
    {
        // The test is equality only, so every later turn succeeds whatever the flag.
        if (e.Turn == questBehaviour.Quest.TurnWhenStarted && !this.AllowOnQuestStart)
        {
            return State.Failure;
        }

        return State.Success;
    }
}
