/*
 * Ties a commander's missions to one global objective on the AI player's blackboard, or to a
 * region when no objective ID is set. Mission priority is the product of a global and a local
 * heuristic value. A NaN or infinite priority is logged when assigned but still stored. A mission
 * counts as finished once the objective ID is 0, the player is missing, or the blackboard message
 * is gone, canceled or failed; otherwise the base class decides. Saving and loading round-trip
 * both priorities, the objective ID, the region index and the sub-objective GUID, then hand over
 * to the base class.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using System.Runtime.CompilerServices;

public abstract class AICommanderWithObjective : AICommander
{
    private HeuristicValue globalPriority;
    private HeuristicValue localPriority;

    public AICommanderWithObjective(AICommanderMissionDefinition.AICommanderCategory category, ulong globalObjectiveID, int regionIndex) : base(category)
    {
        this.GlobalObjectiveID = globalObjectiveID;
        this.RegionIndex = regionIndex;
        // Starts at 1 and is the base value that GetPillageModifier boosts by the mission's
        // PillageBoost.
        this.GlobalPillageModifier = 1f;
        // Both priorities start at 0, so GetPriority returns 0 until both have been given nonzero
        // values.
        this.globalPriority = new HeuristicValue(0f);
        this.localPriority = new HeuristicValue(0f);
    }

    public ulong GlobalObjectiveID { get; protected set; }

    public HeuristicValue GlobalPriority
    {
        get
        {
            return this.globalPriority;
        }
        set
        {
            this.globalPriority = value;
            // The value is kept even when invalid; the warning only flags it, so a NaN here
            // carries through GetPriority's product.
            if (float.IsNaN((float)this.globalPriority) || float.IsInfinity((float)this.globalPriority))
            {
                AILayer.LogWarning("[SCORING] Setting CommanderWithObjective's GlobalPriority to invalid value of {0}", new object[] { this.globalPriority });
            }
        }
    }

    public HeuristicValue LocalPriority
    {
        get
        {
            return this.localPriority;
        }
        set
        {
            this.localPriority = value;
            if (float.IsNaN((float)this.localPriority) || float.IsInfinity((float)this.localPriority))
            {
                AILayer.LogWarning("[SCORING] Setting CommanderWithObjective's LocalPriority to invalid value of {0}", new object[] { this.localPriority });
            }
        }
    }

    public float GlobalPillageModifier { get; set; }

    public int RegionIndex { get; set; }

    public GameEntityGUID SubObjectiveGuid { get; set; }

    public override float GetPriority(AICommanderMission mission)
    {
        // For example, a global priority of 0.8 and a local priority of 0.5 give 0.4, and a zero
        // in either makes the mission's priority zero.
        return (float)this.GlobalPriority * (float)this.LocalPriority;
    }

    public override float GetPillageModifier(AICommanderMission mission)
    {
        float pillageBoost = 0f;
        // With a null mission the boost stays 0, so only GlobalPillageModifier feeds
        // AILayer.Boost.
        if (mission != null)
        {
            pillageBoost = mission.PillageBoost;
        }
        return AILayer.Boost(this.GlobalPillageModifier, pillageBoost);
    }

    public override bool IsMissionFinished(bool forceStop)
    {
        // Without an objective ID or a player there is nothing to track, so the mission ends
        // before the blackboard is consulted.
        if (this.GlobalObjectiveID == 0UL || this.AIPlayer == null)
        {
            return true;
        }
        GlobalObjectiveMessage globalObjectiveMessage;
        if (!this.AIPlayer.Blackboard.TryGetMessage<GlobalObjectiveMessage>(this.GlobalObjectiveID, out globalObjectiveMessage))
        {
            return true;
        }
        if (globalObjectiveMessage.State == BlackboardMessage.StateValue.Message_Canceled || globalObjectiveMessage.State == BlackboardMessage.StateValue.Message_Failed)
        {
            return true;
        }
        return base.IsMissionFinished(forceStop);
    }

    public virtual bool IsProcessingGlobalObjective(GlobalObjectiveMessage globalObjectiveMessage)
    {
        if (globalObjectiveMessage == null)
        {
            return false;
        }
        // A nonzero ID matches by ID alone; with an ID of 0, any objective in the same region
        // matches.
        if (this.GlobalObjectiveID != 0UL)
        {
            return this.GlobalObjectiveID == globalObjectiveMessage.ID;
        }
        return this.RegionIndex == globalObjectiveMessage.RegionIndex;
    }

    public override void ReadXml(XmlReader reader)
    {
        // Writing through Value on the existing instances bypasses the property setters, so loaded
        // NaN values are not logged.
        this.LocalPriority.Value = reader.GetAttribute<float>("LocalPriority");
        this.GlobalPriority.Value = reader.GetAttribute<float>("GlobalPriority");
        this.GlobalObjectiveID = reader.GetAttribute<ulong>("GlobalObjectiveID");
        GlobalObjectiveMessage globalObjectiveMessage;
        // Needs AIPlayer to be set before loading. An ID whose message is no longer on the
        // blackboard is reset to 0, which makes IsMissionFinished return true and
        // IsProcessingGlobalObjective fall back to region matching.
        if (!this.AIPlayer.Blackboard.TryGetMessage<GlobalObjectiveMessage>(this.GlobalObjectiveID, out globalObjectiveMessage))
        {
            this.GlobalObjectiveID = 0UL;
        }
        this.RegionIndex      = reader.GetAttribute<int>("RegionIndex");
        this.SubObjectiveGuid = (GameEntityGUID)reader.GetAttribute<ulong>("SubObjectiveGuid");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        // Attribute names must match those read in ReadXml for a save to load back.
        writer.WriteAttributeString("LocalPriority", this.LocalPriority.Value);
        writer.WriteAttributeString("GlobalPriority", this.GlobalPriority.Value);
        writer.WriteAttributeString("GlobalObjectiveID", this.GlobalObjectiveID);
        writer.WriteAttributeString("RegionIndex", this.RegionIndex);
        writer.WriteAttributeString("SubObjectiveGuid", (ulong)this.SubObjectiveGuid);
        base.WriteXml(writer);
    }
}
