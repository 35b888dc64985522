/*
 * Succeeds on a tutorial worker-dragged event whose starting and destination worker types match
 * the configured ones. The constructor sets both to empty, and an empty type matches anything, so
 * with neither attribute set the first such event succeeds.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// The state machine listens a <see cref="EventTutorialWorkerDragged"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_Tutorial_WorkerDragged : QuestBehaviourTreeNode_Decorator<EventTutorialWorkerDragged>{

    public QuestBehaviourTreeNode_Decorator_Tutorial_WorkerDragged(){
        StartingWorkerType = string.Empty;
        DestinationWorkerType = string.Empty;
    }

    [XmlAttribute("StartingWorkerType")]
    public string StartingWorkerType {get; set;}
      
    [XmlAttribute("DestinationWorkerType")]
    public string DestinationWorkerType {get; set;}

    protected override State Execute(QuestBehaviour questBehaviour, EventTutorialWorkerDragged e, params object[] parameters){
        // Each mismatch returns Running rather than failing, so the node waits for a later drag.
        // For example, with only DestinationWorkerType set, any starting type is accepted.
        if (string.IsNullOrEmpty(StartingWorkerType) == false && (StaticString)StartingWorkerType != e.StartingWorkerType){
            return State.Running;
        }

		if (string.IsNullOrEmpty(DestinationWorkerType) == false && (StaticString)DestinationWorkerType != e.DestinationWorkerType){
            return State.Running;
        }

        return State.Success;
    }
}    
