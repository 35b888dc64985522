/*
 * Waits for a tutorial buyout event that names one construction, and succeeds once such an event
 * arrives. The construction name comes from XML, as an attribute or an element. When both are
 * empty, Initialize reads it from a quest variable instead, so Initialize must run before Execute
 * can match anything.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

/// <summary>
/// The state machine listens a <see cref="EventTutorialBuyout"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_Tutorial_Buyout : QuestBehaviourTreeNode_Decorator<EventTutorialBuyout>
{       
    public QuestBehaviourTreeNode_Decorator_Tutorial_Buyout()
    {
        ConstructionName = string.Empty;
    }

    /// <summary>
    /// Alias for ConstructionName, so the value can be written either as an XML attribute or as an
    /// element; both paths set the same property.
    /// </summary>
    [XmlAttribute("ConstructionName")]
    public string ConstructionNameAttribute
    {
        get { return ConstructionName; }
        set
        {
            ConstructionName = value;
        }
    }

    [XmlAttribute("ConstructionNameVarName")]
    public string ConstructionNameVarName { get; set; }

    [XmlElement]
    public string ConstructionName { get; set; }

    protected override State Execute(QuestBehaviour questBehaviour, EventTutorialBuyout e, params object[] parameters)
    {
        if (e.ConstructionName == (StaticString)ConstructionName)
        {
            return State.Success;
        }

        return State.Running;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // A name given in XML takes precedence. The quest variable is read only while the name is
        // still empty, and a missing or empty variable fails initialization before base.Initialize
        // is reached.
        if (string.IsNullOrEmpty(this.ConstructionName))
        {
            string defName;
            if (questBehaviour.TryGetQuestVariableValueByName(this.ConstructionNameVarName, out defName))
            {
                if (string.IsNullOrEmpty(defName))
                {
                    Diagnostics.LogError("Construction name is null or empty (varname: '{0}')", this.ConstructionNameVarName);
                    return false;
                }

                this.ConstructionName = defName;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.ConstructionNameVarName);
                return false;
            }
        }

        return base.Initialize(questBehaviour);
    }
}
