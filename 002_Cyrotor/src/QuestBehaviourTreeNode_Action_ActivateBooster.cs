/*
 * Posts a buyout-and-activate booster order for the quest's initiating empire, aimed at a city
 * taken from a quest variable. Initialize resolves the city's GUID once and stores it on the node,
 * and Execute reads it later, so Initialize must run first for the target to be set.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Objects;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_ActivateBooster : QuestBehaviourTreeNode_Action
{
    [XmlAttribute]
    public string BoosterDefinitionName { get; set; }
    [XmlAttribute]
    public string CityVarName { get; set; }
    [XmlIgnore]
    private GameEntityGUID CityGUID { get; set; }

    /// <summary>
    /// Zero is the target when CityVarName is empty or the variable lookup fails; on a failed
    /// lookup the error is only logged.
    /// </summary>
    public QuestBehaviourTreeNode_Action_ActivateBooster()
    {
        this.CityGUID = GameEntityGUID.Zero;
    }

    #region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(questBehaviour.Initiator.Index, BoosterDefinitionName, 0, true);
        order.TargetGUID = (ulong)this.CityGUID;
        // The order goes through the empire's server controller, and the node reports Success as
        // soon as it is posted.
        questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
        return State.Success;
    }


    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (!string.IsNullOrEmpty(this.CityVarName))
        {
            City city;
            if (questBehaviour.TryGetQuestVariableValueByName(this.CityVarName, out city))
            {
                this.CityGUID = city.GUID;
            }
            else
            {
                Diagnostics.LogError("Failed to retrieve city quest variable {0} of empire {1}", this.CityVarName, questBehaviour.Initiator.Index);
            }
        }


        return base.Initialize(questBehaviour);
    }

    #endregion
}
