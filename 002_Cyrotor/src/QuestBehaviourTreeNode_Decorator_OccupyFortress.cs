/*
 * A quest decorator that waits for a fortress to change occupant and, when an event passes its
 * filters, publishes the fortress and optionally the occupying army as quest variables. Initialize
 * resolves the target fortress GUID and region index from quest variables. It also restores the
 * output fortress variable from a stored GUID when the quest lacks it. Execute then filters each
 * event by region, initiator and fortress, writes the outputs and returns Success. Execute
 * overwrites the serialized TargetFortressGUID with the occupied fortress, which lets a later
 * Initialize rebuild the output variable from it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_OccupyFortress : QuestBehaviourTreeNode_Decorator<EventFortressOccupantSwapped>
{
    /// <summary>
    /// Sentinels mean "no target": -1 for the region index, the zero GUID for the fortress, and
    /// empty strings for the variable names. Execute and Initialize test against these values.
    /// </summary>
    public QuestBehaviourTreeNode_Decorator_OccupyFortress()
    {
        this.TargetRegionIndex = -1;
        this.TargetFortressGUID = (ulong)GameEntityGUID.Zero;
        this.TargetFortressVarName = string.Empty;
        this.TargetRegionVarName = string.Empty;
    }

    [XmlAttribute]
    public string Output_ArmyVarName { get; set; }

    [XmlAttribute]
    public string Output_OccupiedFortressVarName { get; set; }

    [XmlElement]
    public ulong TargetFortressGUID { get; set; }

    [XmlAttribute]
    public string TargetFortressVarName { get; set; }

    [XmlElement]
    public short TargetRegionIndex { get; set; }

    [XmlAttribute]
    public string TargetRegionVarName { get; set; }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventFortressOccupantSwapped e, params object[] parameters)
    {
        Diagnostics.Assert(e.Fortress != null);
        // Targets were meant to come from variables, but Initialize resolved neither a fortress
        // nor a region, so the node fails instead of matching every fortress. With no variable
        // names at all it falls through and accepts any fortress.
        if (this.TargetFortressGUID == (ulong)GameEntityGUID.Zero && this.TargetRegionIndex == -1)
        {
            if (!string.IsNullOrEmpty(this.TargetFortressVarName) || !string.IsNullOrEmpty(this.TargetRegionVarName))
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
            }
        }
        // Region filter: with index 5 set, an occupation in region 3 keeps the node Running. A
        // value of -1 turns the check off.
        if (this.TargetRegionIndex != -1 && this.TargetRegionIndex != e.Fortress.Region.Index)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        // Events rejected by the inherited initiator filter leave the node Running at the end of
        // the method.
        if (base.CheckAgainstQuestInitiatorFilter(questBehaviour, e, this.QuestInitiatorFilter))
        {
            // The fortress checks apply only when a target fortress variable name is set.
            // Otherwise any fortress that passed the region filter is accepted.
            if (this.TargetFortressVarName != string.Empty)
            {
                // The GUID set by Initialize, or by an earlier success, must match the occupied
                // fortress.
                if (this.TargetFortressGUID != (ulong)GameEntityGUID.Zero && (ulong)e.Fortress.PointOfInterest.GUID != this.TargetFortressGUID)
                {
                    return Cyrotor.Unity.AI.BehaviourTree.State.Running;
                }
                PointOfInterest pointOfInterest;
                // The variable is read again on each event, so a value reassigned after Initialize
                // still filters. A variable that cannot be read does not block the match.
                if (questBehaviour.TryGetQuestVariableValueByName<PointOfInterest>(this.TargetFortressVarName, out pointOfInterest) && pointOfInterest.GUID != e.Fortress.PointOfInterest.GUID)
                {
                    return Cyrotor.Unity.AI.BehaviourTree.State.Running;
                }
            }

            // Find the output variable by name, creating and adding it on first use, then point it
            // at the occupied fortress.
            QuestVariable questVariable = (from match in questBehaviour.QuestVariables
                                           where match.Name == this.Output_OccupiedFortressVarName
                                           select match).FirstOrDefault<QuestVariable>();
            if (questVariable == null)
            {
                questVariable = new QuestVariable(this.Output_OccupiedFortressVarName);
                questBehaviour.QuestVariables.Add(questVariable);
            }
            questVariable.Object = e.Fortress.PointOfInterest;
            
            // Remembering the taken fortress lets Initialize restore the output variable. When a
            // fortress variable name is set, it also makes later events match only this fortress.
            this.TargetFortressGUID = (ulong)e.Fortress.PointOfInterest.GUID;

            if (!string.IsNullOrEmpty(this.Output_ArmyVarName))
            {
                // The occupying army is expected as the event's first parameter. Without it the
                // node stays Running, although the fortress variable and GUID above are already
                // updated.
                if (e.Parameters == null || e.Parameters.Length == 0 || !(e.Parameters[0] is Army))
                {
                    return Cyrotor.Unity.AI.BehaviourTree.State.Running;
                }
                // Same find-or-create step for the army output variable.
                questVariable = (from match in questBehaviour.QuestVariables
                                 where match.Name == this.Output_ArmyVarName
                                 select match).FirstOrDefault<QuestVariable>();
                if (questVariable == null)
                {
                    questVariable = new QuestVariable(this.Output_ArmyVarName);
                    questBehaviour.QuestVariables.Add(questVariable);
                }
                questVariable.Object = (e.Parameters[0] as Army);
            }
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }

    protected override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Restore the output fortress variable from a stored GUID when the quest does not have it
        // yet, e.g. after the node's properties were loaded from XML.
        if (this.TargetFortressGUID != (ulong)GameEntityGUID.Zero && !questBehaviour.QuestVariables.Exists((QuestVariable match) => match.Name == this.Output_OccupiedFortressVarName))
        {
            IGameService gameService = Services.GetService<IGameService>();
            if (gameService == null)
            {
                Diagnostics.LogError("Unable to retrieve the game service.");
                return false;
            }
            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
                Diagnostics.LogError("Unable to retrieve the game entity repository service.");
                return false;
            }
            IGameEntity gameEntity;
            // A GUID that no longer resolves, or that resolves to something other than a point of
            // interest, is skipped without error.
            if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)this.TargetFortressGUID, out gameEntity))
            {
                PointOfInterest fortress = gameEntity as PointOfInterest;
                if (fortress != null)
                {
                    QuestVariable questVariable = new QuestVariable(this.Output_OccupiedFortressVarName);
                    questVariable.Object = fortress;
                    questBehaviour.QuestVariables.Add(questVariable);
                }
            }
        }
        // The fortress GUID is filled from its variable only when none was configured, so a
        // configured GUID wins.
        PointOfInterest pointOfInterest = null;
        if (!string.IsNullOrEmpty(this.TargetFortressVarName) && questBehaviour.TryGetQuestVariableValueByName<PointOfInterest>(this.TargetFortressVarName, out pointOfInterest))
        {
            if (this.TargetFortressGUID == (ulong)GameEntityGUID.Zero && pointOfInterest != null)
            {
                this.TargetFortressGUID = (ulong)pointOfInterest.GUID;
            }
        }
        Region region;
        // The region comes from its variable when no index is set. In every other case (index
        // already set, no region variable name, or a failed lookup), a resolved fortress variable
        // sets the index to that fortress's region, replacing a configured index too.
        if (this.TargetRegionIndex == -1 && !string.IsNullOrEmpty(this.TargetRegionVarName) && questBehaviour.TryGetQuestVariableValueByName<Region>(this.TargetRegionVarName, out region))
        {
            if (region != null)
            {
                this.TargetRegionIndex = (short)region.Index;
            }
        }
        else if (pointOfInterest != null && pointOfInterest.Region != null)
        {
            this.TargetRegionIndex = (short)pointOfInterest.Region.Index;
        }
        // This is only a warning, since another decorator may write these variables later. While
        // both targets stay unresolved, Execute returns Failure.
        if (this.TargetFortressGUID == (ulong)GameEntityGUID.Zero && this.TargetRegionIndex == -1)
        {
            if (!string.IsNullOrEmpty(this.TargetFortressVarName) || !string.IsNullOrEmpty(this.TargetRegionVarName))
            {
                Diagnostics.LogWarning("Decorator_CaptureCity: no city or regiond found (ignore this if variables are outputed from other decorators)");
            }
        }
        return base.Initialize(questBehaviour);
    }
}
