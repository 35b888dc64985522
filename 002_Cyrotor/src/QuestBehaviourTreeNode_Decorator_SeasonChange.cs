/*
 * Succeeds on a season change, optionally only for one season type, and ignores events for seasons
 * that started before the current turn.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_SeasonChange : QuestBehaviourTreeNode_Decorator<EventSeasonChange>
{
    [XmlAttribute]
    public string SeasonTypeName { get; set; }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventSeasonChange e, params object[] parameters)
    {
        if (e.Season == null)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        IGameService service = Services.GetService<IGameService>();
        // Stale events are dropped: a season starting on turn 10 while the game is on turn 12
        // stays Running, while one starting on turn 12 goes on. Without a game service or game,
        // this check is skipped.
        if (service != null && service.Game != null && e.Season.StartTurn < (service.Game as Game).Turn)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        // An empty SeasonTypeName accepts any season. Otherwise the season definition's type must
        // equal it.
        if (!string.IsNullOrEmpty(this.SeasonTypeName))
        {
            if (e.Season != null && e.Season.SeasonDefinition != null && this.SeasonTypeName == e.Season.SeasonDefinition.SeasonType)
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Success;
            }
        }
        else
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }
}
