/*
 * Locks or unlocks a named interaction on points of interest by posting an order through the
 * initiating empire's server controller. Targets come from TargetsGUID in XML or, when that is
 * absent, from a quest variable of points of interest. Initialize copies their GUIDs into
 * TargetsGUID, and Execute only reads that array, so Initialize must fill it first.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Objects;
using System.Linq;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_LockInteraction : QuestBehaviourTreeNode_Action
{
    [System.Flags]
    public enum InteractionLockOption
    {
        Lock,
        Unlock
    }


    [XmlAttribute("InteractionLockOption")]
    public InteractionLockOption Option { get; set; }
    [XmlAttribute("TargetVarName")]
    public string TargetVarName { get; set; }
    [XmlAttribute("InteractionName")]
    public string InteractionName { get; set; }
    [XmlElement]
    public ulong[] TargetsGUID { get; set; }

    #region Constructors

    public QuestBehaviourTreeNode_Action_LockInteraction()
    {
        this.TargetVarName = string.Empty;
        this.InteractionName = string.Empty;
        this.TargetsGUID = null;
        // Unlock is the default. Execute passes true to the order only when Option is Lock.
        this.Option = InteractionLockOption.Unlock;
    }

	#endregion



	#region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // With no target array, no order is posted, yet the node still reports Success.
        if (this.TargetsGUID != null)
        {
            OrderLockInteraction order = new OrderLockInteraction(questBehaviour.Initiator.Index, this.TargetsGUID, this.Option == InteractionLockOption.Lock, this.InteractionName);
            questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
        }

        return State.Success;
    }


    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Only an empty string is rejected here; the constructor default makes a missing attribute
        // fail this check.
        if (this.InteractionName == string.Empty)
        {
            Diagnostics.LogError("Action_LockInteraction: InteractionName is empty", this.TargetVarName);
            return false;
        }

        if (this.TargetsGUID == null)
        {
            // Retrieve the simulation target
            System.Collections.Generic.IEnumerable<PointOfInterest> targets;
            if (!questBehaviour.TryGetQuestVariableValueByName(this.TargetVarName, out targets))
            {
                Diagnostics.LogError("Action_LockInteraction: Cannot retrieve quest variable (varname: '{0}')", this.TargetVarName);
                return false;
            }

            // The sequence is enumerated twice, once to count it and size the array and once to
            // fill it; for example, three points of interest give a three-element array.
            int count = System.Linq.Enumerable.Count(targets);
            this.TargetsGUID = new ulong[count];

            int i = 0;
            foreach (PointOfInterest target in targets)
            {
                if (!target.GUID.IsValid)
                {
                    Diagnostics.LogError("Action_LockInteraction: Target's GUID (varname: '{0}') isn't valid", this.TargetVarName);
                    return false;
                }
                this.TargetsGUID[i] = (ulong)target.GUID;
                i += 1;
            }
        }

        return base.Initialize(questBehaviour);
    }

	#endregion
}
