/*
 * Succeeds on an orb change event only when the event's empire has the focused empire's index.
 * Initialize can take that index from a quest variable that holds a major empire. Otherwise the
 * serialized index is kept.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_CollectOrbs : QuestBehaviourTreeNode_Decorator<EventOrbChange>
{
    public QuestBehaviourTreeNode_Decorator_CollectOrbs()
    {
        FocusedEmpireVarName = string.Empty;
    }

    [XmlAttribute("FocusedEmpireVarName")]
    public string FocusedEmpireVarName { get; set; }

    [XmlElement]
    public int FocusedEmpireIndex { get; set; }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        MajorEmpire majorEmpire;
        // An empty variable name, or a variable that does not resolve, leaves FocusedEmpireIndex
        // as loaded, which is 0 when the element was never set.
        if (FocusedEmpireVarName != string.Empty && questBehaviour.TryGetQuestVariableValueByName<MajorEmpire>((StaticString)FocusedEmpireVarName, out majorEmpire))
        {
            FocusedEmpireIndex = majorEmpire.Index;
        }
        return base.Initialize(questBehaviour);
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventOrbChange e, params object[] parameters)
    {
        if (this.FocusedEmpireIndex == e.Empire.Index)
        {
            return State.Success;
        }
        return State.Failure;
    }
}
