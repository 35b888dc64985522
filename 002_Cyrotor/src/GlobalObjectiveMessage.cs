/*
 * Empire-layer message describing one AI objective: its type, state, region and optional
 * sub-objective, scored by a global and a local priority. Interest is the product of the two
 * priorities. The priority setters log a warning for NaN or infinite values but still store them.
 * Priorities, type, state and region are saved as attributes, and the sub-objective GUID is saved
 * from version 2.
 */
using Cyrotor.Unity.AI;
using System;
using Cyrotor;

public class GlobalObjectiveMessage : BlackboardMessage
{
    private HeuristicValue globalPriority;
    private HeuristicValue localPriority;

    public GlobalObjectiveMessage()
        : base(BlackboardLayerID.Empire)
    {
        this.ObjectiveState = StaticString.Empty;
        this.SubObjectifGUID = GameEntityGUID.Zero;
        this.localPriority = new HeuristicValue(0);
        // Both priorities start at 0, so Interest is 0 until they are set.
        this.globalPriority = new HeuristicValue(0);
    }

    public bool Editor_Foldout { get; set; }

    public Cyrotor.Unity.AI.AIHeuristicAnalyser.Context DebugScoring_LocalScore { get; set; }

    public HeuristicValue GlobalPriority
    {
        get
        {
            return this.globalPriority;
        }
        set
        {
            this.globalPriority = value;
            // The value is kept even when it is invalid; the warning only flags it.
            if (Single.IsNaN(globalPriority.Value) || Single.IsInfinity(globalPriority.Value))
            {
                Cyrotor.Diagnostics.LogWarning("[SCORING] Setting GlobalObjectiveMessage's GlobalPriority to invalid value of {0}", globalPriority);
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
            if (Single.IsNaN((float)localPriority) || Single.IsInfinity((float)localPriority))
            {
                Cyrotor.Diagnostics.LogWarning("[SCORING] Setting GlobalObjectiveMessage's LocalPriority to invalid value of {0}", localPriority);
            }
        }
    }

    public float Interest
    {
        get
        {
            // For example, a global priority of 0.5 and a local priority of 0.8 give 0.4; a NaN in
            // either priority makes the result NaN.
            return (float)this.globalPriority * (float)this.localPriority;
        }
    }

    public StaticString ObjectiveState { get; set; }

    public StaticString ObjectiveType { get; set; }

    public int RegionIndex { get; set; }

    public GameEntityGUID SubObjectifGUID { get; set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        // Writes into the existing HeuristicValue instances through Value instead of the setters,
        // so loading raises no NaN warning.
        this.GlobalPriority.Value = reader.GetAttribute<float>("GlobalPriority");
        this.ObjectiveType = reader.GetAttribute("ObjectiveType");
        this.LocalPriority.Value = reader.GetAttribute<float>("LocalPriority");
        this.ObjectiveState = reader.GetAttribute("ObjectiveState");
        // Version 1 data keeps the zero GUID set by the constructor.
        if (version >= 2)
        {
            this.SubObjectifGUID = reader.GetAttribute<ulong>("SubObjectifGUID");
        }
        base.ReadXml(reader);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        int empireVersion = writer.WriteVersionAttribute(2);
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteAttributeString<float>("GlobalPriority", this.GlobalPriority.Value);
        writer.WriteAttributeString<StaticString>("ObjectiveType", this.ObjectiveType);
        writer.WriteAttributeString<float>("LocalPriority", this.LocalPriority.Value);
        writer.WriteAttributeString<StaticString>("ObjectiveState", this.ObjectiveState);
        if (empireVersion >= 2)
        {
            writer.WriteAttributeString<ulong>("SubObjectifGUID", this.SubObjectifGUID);
        }
        base.WriteXml(writer);
    }
}
