/*
 * Succeeds when a technology finishes: either any technology, or one named directly or through a
 * quest variable that Initialize resolves.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_TechnologyEnded : QuestBehaviourTreeNode_Decorator<EventTechnologyEnded>
{
    public QuestBehaviourTreeNode_Decorator_TechnologyEnded()
    {
        this.TechnologyName = string.Empty;
    }

    /// <summary>
    /// Alias over TechnologyName, so XML can give the name as either an attribute or an element.
    /// Both read and write the same value.
    /// </summary>
    [XmlAttribute("TechnologyName")]
    public string TechnologyNameAttribute
    {
        get
        {
            return this.TechnologyName;
        }
        set
        {
            this.TechnologyName = value;
        }
    }

    [XmlAttribute("TechnologyNameVarName")]
    public string TechnologyNameVarName { get; set; }

    [XmlElement]
    public string TechnologyName { get; set; }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventTechnologyEnded e, params object[] parameters)
    {
        // An empty name matches every finished technology. Otherwise the constructible's name must
        // equal it.
        if (string.IsNullOrEmpty(this.TechnologyName) || e.ConstructibleElement.Name == (StaticString)this.TechnologyName)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // A directly given name wins over the variable. A named variable that cannot be read fails
        // initialization.
        if (string.IsNullOrEmpty(this.TechnologyName) && !string.IsNullOrEmpty(this.TechnologyNameVarName))
        {
            string technologyName;
            if (questBehaviour.TryGetQuestVariableValueByName<string>(this.TechnologyNameVarName, out technologyName))
            {
                this.TechnologyName = technologyName;
            }
            else
            {
                    Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", new object[]
                        {
                            this.TechnologyNameVarName
                        });
                return false;
            }
        }
        return base.Initialize(questBehaviour);
    }
}
