/*
 * Succeeds on a tutorial panel-showed event matching the configured filters. PanelTypeName and
 * PanelName are each optional, and an empty one accepts any value. Initialize requires at least
 * one of them, and requires a given type name to be resolvable through Type.GetType.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The state machine listens a <see cref="EventTutorialPanelShowed"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_Tutorial_PanelShowed : QuestBehaviourTreeNode_Decorator<EventTutorialPanelShowed>
{
    public QuestBehaviourTreeNode_Decorator_Tutorial_PanelShowed()
    {
    }

    [XmlAttribute("PanelTypeName")]
    public string PanelTypeName { get; set; }

    [XmlAttribute("PanelName")]
    public string PanelName { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventTutorialPanelShowed e, params object[] parameters)
    {
        // A mismatch on either filter returns Running. For example, with PanelTypeName set and
        // PanelName empty, only the type has to match.
        if (string.IsNullOrEmpty(this.PanelTypeName) == false && e.PanelTypeName != (StaticString)this.PanelTypeName)
        {
            return State.Running;
        }

        if (string.IsNullOrEmpty(this.PanelName) == false && e.PanelName != (StaticString)this.PanelName)
        {
            return State.Running;
        }

        return State.Success;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // With both filters empty, every show event would match, so initialization fails here.
        if (string.IsNullOrEmpty(PanelTypeName) && string.IsNullOrEmpty(PanelName))
        {
            Diagnostics.LogError("Panel type or name must be specified");
            return false;
        }

        // Only the type name is checked at load time. PanelName is compared only when events
        // arrive.
        if (string.IsNullOrEmpty(PanelTypeName) == false && Type.GetType(PanelTypeName) == null)
        {
            Diagnostics.LogError("Panel type is unknown: {0}", PanelTypeName);
            return false;
        }

        return base.Initialize(questBehaviour);
    }
}
