#region Namespaces

using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Base for quest condition checks. A subclass that does not override CheckCondition never passes.
/// </summary>
public class QuestBehaviourTreeNode_ConditionCheck
{
    #region Constructors

    public QuestBehaviourTreeNode_ConditionCheck()
    {

    }

    #endregion

    #region Properties

    //inverted is used to switch the state of the condition check when used in a decorator
    [XmlAttribute("Inverted")]
    public bool Inverted { get; set; }

    // case the condition check to be used in an AND/OR decorator, this decorators must be able to distinguish from condition that can fail a quest or not
    [XmlAttribute("IsFailureCondition")]
    public bool IsFailureCondition { get; set; }

    #endregion

    #region Methods
    virtual public State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
    {
        return State.Failure;
    }

    virtual public object Clone()
    {
        // The copy is shallow: reference-typed members are shared with the clone.
        return this.MemberwiseClone();
    }

    virtual public bool Initialize(QuestBehaviour questBehaviour)
    {
        // The base version always succeeds; subclasses resolve their quest variables before
        // calling it.
        return true;
    }
    #endregion
}
