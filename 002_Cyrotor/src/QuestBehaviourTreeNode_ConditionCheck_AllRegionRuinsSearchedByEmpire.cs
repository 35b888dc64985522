/*
 * Condition that succeeds once the initiating empire has interacted with every quest location,
 * land or naval, in one region. The region index comes from the XML or, when left at -1, from the
 * region held in the quest variable named by RegionVarName during Initialize. CheckCondition reads
 * the world through the game service and tests each location's interaction bits against the
 * empire's bit mask. During an interaction event, the location being interacted with counts as
 * searched, because its flags are not yet updated.
 */
#region Namespaces

using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Condition check if all quest locations of a region have been searched by the initiator empire
/// </summary>
public class QuestBehaviourTreeNode_ConditionCheck_AllRegionRuinsSearchedByEmpire : QuestBehaviourTreeNode_ConditionCheck
{
    #region Constructors

    public QuestBehaviourTreeNode_ConditionCheck_AllRegionRuinsSearchedByEmpire()
    {
        // -1 means unset: Initialize then reads the region from the quest variable, and
        // CheckCondition fails for as long as it stays -1.
        this.RegionIndex = -1;
    }

    #endregion

    #region Properties

    [XmlElement]
    public int RegionIndex { get; set; }

    [XmlAttribute("RegionVarName")]
    public string RegionVarName { get; set; }

    #endregion

    #region Methods
    public override State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
    {
        PointOfInterest triggeringQuestLocation = null;

        // The index stays -1 only if Initialize did not resolve a region, and the check then
        // fails.
        if (this.RegionIndex != -1)
        {
            // Other events, and interactions with targets that are not points of interest, go
            // straight to the full scan of the region.
            if (gameEvent is EventInteractWith)
            {
                triggeringQuestLocation = (gameEvent as EventInteractWith).Target as PointOfInterest;

                //Check that the action was done on a PointOfInterest inside our region -> don't check point triggering
                //the event, we are in the event handling process now, the triggering point status isn't updated yet in
                //the database.
                if (triggeringQuestLocation != null && triggeringQuestLocation.Region.Index != this.RegionIndex)
                {
                    return State.Failure;
                }
            }

            var gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
            Diagnostics.Assert(gameService != null);

            Game game = gameService.Game as Game;
            if (game == null)
            {
                return State.Failure;
            }

            //Get all PointOfInterest in the region
            Region region = game.World.Regions[this.RegionIndex];
            // A region without points of interest has nothing left to search and counts as
            // Success.
            if (region.PointOfInterests != null && region.PointOfInterests.Length > 0)
            {
                Empire empire = questBehaviour.Initiator;
                // For example, empire bits 0b0100 combined by AND with interaction bits 0b0011
                // give zero, so that location is still unsearched and the check fails.
                int empireMask = empire.Bits;

                for (int i = 0; i < region.PointOfInterests.Length; i++)
                {
                    // Points of interest of any other type in the region are ignored.
                    if (region.PointOfInterests[i].Type != "QuestLocation" &&
                        region.PointOfInterests[i].Type != "NavalQuestLocation")
                        continue;

                    // The location that raised the event is matched by GUID and skipped, since its
                    // flag is not set yet.
                    if (triggeringQuestLocation != null && triggeringQuestLocation.GUID == region.PointOfInterests[i].GUID)
                        continue;

                    //look for quest location interaction flag
                    if ((region.PointOfInterests[i].Interaction.Bits & empireMask) == 0)
                    {
                        return State.Failure;
                    }
                }
            }

            return State.Success;
        }

        return State.Failure;
    }

    public override bool Initialize(QuestBehaviour questBehaviour)
    {
        if (this.RegionIndex == -1)
        {
            Region region;
            if (questBehaviour.TryGetQuestVariableValueByName(this.RegionVarName, out region))
            {
                // A variable that exists but holds no region is an error, the same as a missing
                // variable.
                if (region == null)
                {
                    Diagnostics.LogError("Region is null or empty, quest variable (varname: '{0}')", this.RegionVarName);
                    return false;
                }

                this.RegionIndex = region.Index;
            }
            else
            {
                Diagnostics.LogError("Cannot retrieve quest variable (varname: '{0}')", this.RegionVarName);
                return false;
            }
        }   

        return base.Initialize(questBehaviour);
    }
    #endregion
}
