/*
 * Applies a world effect by posting an order through the initiating empire's server controller.
 * The effect name comes either directly from WorldEffectName or from a random droplist pick, which
 * can be written back to a quest variable. Initialize fetches the droplist database and resolves
 * the target empire index, and Execute relies on both. A non-negative duration is scaled by the
 * empire's game speed multiplier before the order is built.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_ApplyWorldEffect : QuestBehaviourTreeNode_Action
{
    /// <summary>
    /// Fetched in Initialize only when DroplistName is set; Execute reads it only in its droplist
    /// branch, which requires the same condition.
    /// </summary>
    private IDatabase<Droplist> droplistDatabase;

    [XmlAttribute]
	public string DroplistName { get; set; }
	[XmlAttribute]
	public int Duration { get; set; }
    [XmlAttribute]
    public string TargetEmpireVarName { get; set; }
    [XmlAttribute]
	public string WorldEffectName { get; set; }
	[XmlAttribute]
	public string Output_WorldEffectVarName { get; set; }
	/// <summary>
	/// -1 means unset. Initialize may fill it from TargetEmpireVarName, and the value is passed
	/// unchanged as the order's empireIndex.
	/// </summary>
	[XmlElement]
	public int TargetEmpireIndex { get; set; }

	#region Constructors
    
    public QuestBehaviourTreeNode_Action_ApplyWorldEffect()
    {
        this.TargetEmpireIndex = -1;
        this.Duration = -1;
    }

	#endregion


	#region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        // For a global quest, only an initiator with index 0 posts the order; any other initiator
        // skips straight to Success without applying anything.
        if (!questBehaviour.Quest.QuestDefinition.IsGlobal || questBehaviour.Initiator.Index == 0)
        {
            StaticString worldEffectName;
            // if the world effect is specified use it
            if (!string.IsNullOrEmpty(this.WorldEffectName))
            {
                worldEffectName = this.WorldEffectName;
            }
            // if a droplist is specified instead of a world effect then pick a random world effect
            else if (!string.IsNullOrEmpty(this.DroplistName))
            {
                // retrieve the drop list
                var droplist = this.droplistDatabase.GetValue(this.DroplistName);
                // A missing droplist returns Invalid rather than Failure, and so does a pick that
                // is not a DroppableString.
                if (droplist == null)
                {
                    Diagnostics.LogError("Failed to retrieve droplist {0}", this.DroplistName);
                    return State.Invalid;
                }

                // pick an item from the drop list
                IDroppable droppable = droplist.Pick(questBehaviour.Initiator, out droplist);
                var droppableString = droppable as DroppableString;
                if (droppableString == null)
                {
                    Diagnostics.LogError("World effect droppable needs to be of type DroppableString");
                    return State.Invalid;
                }

                // set the world effect name
                worldEffectName = droppableString.Value;
                // Only the droplist branch writes the output variable. It creates the variable in
                // the behaviour's list when absent, so later nodes can read which effect was
                // picked.
                if (!string.IsNullOrEmpty(this.Output_WorldEffectVarName))
                {
                    QuestVariable worldEffectVariable = questBehaviour.GetQuestVariableByName(this.Output_WorldEffectVarName);
                    if (worldEffectVariable == null)
                    {
                        worldEffectVariable = new QuestVariable(Output_WorldEffectVarName);
                        questBehaviour.QuestVariables.Add(worldEffectVariable);
                    }

                    worldEffectVariable.Object = worldEffectName;
                }
            }
            else
            {
                // When neither name is set, the node returns Failure, unlike the droplist errors
                // above.
                Diagnostics.LogError("Action_ApplyWorldEffect: DroplistName or WorldEffectName must be specified");
                return State.Failure;
            }

            // ajust duration
            int questDuration = this.Duration;
            // Negative durations, including the default -1, pass through unscaled. Zero or more is
            // multiplied and rounded; for example, Duration 10 with a multiplier of 1.5 gives 15.
            if (questDuration >= 0)
            {
                questDuration = Mathf.RoundToInt(this.Duration * questBehaviour.Initiator.GetPropertyValue(SimulationProperties.GameSpeedMultiplier));
            }

            OrderQuestWorldEffect order = new OrderQuestWorldEffect(worldEffectName, add:true, silent:false, empireIndex:this.TargetEmpireIndex, duration:questDuration);
            questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
        }

        return State.Success;
    }


    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (!string.IsNullOrEmpty(this.DroplistName))
        {
            this.droplistDatabase = Databases.GetDatabase<Droplist>(false);
            if (this.droplistDatabase == null)
            {
                Diagnostics.LogError("Failed to retrieve droplist database");
                return false;
            }
        }

        // The variable is read only while the index is still -1, so an index set in XML wins. Once
        // resolved, the stored index is reused by later Initialize calls.
        if (this.TargetEmpireIndex == -1 && !string.IsNullOrEmpty(this.TargetEmpireVarName))
        {
            Empire empire;
            if (questBehaviour.TryGetQuestVariableValueByName(this.TargetEmpireVarName, out empire))
            {
                if (empire == null)
                {
                    Diagnostics.LogError("Quest variable object is null (varname: '{0}')", TargetEmpireVarName);
                    return false;
                }
                this.TargetEmpireIndex = empire.Index;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", TargetEmpireVarName);
                return false;
            }
        }

        return base.Initialize(questBehaviour);
    }
	#endregion
}
