/*
 * Empire-layer message asking for an action on one village, keyed by region index and village
 * GUID. Both values are saved as attributes ahead of the base message data and shown in Summary.
 */
using Cyrotor;
using Cyrotor.Unity.AI;
using System;

public class EvaluableMessage_VillageAction : EvaluableMessage
{
    public EvaluableMessage_VillageAction(int regionIndex, ulong villageGUID, StaticString accountTag)
        : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        this.RegionIndex = regionIndex;
        this.VillageGUID = villageGUID;
    }

    public EvaluableMessage_VillageAction()
        : base(BlackboardLayerID.Empire)
    {
        // -1 and a zero GUID mark a message that has no target yet, until ReadXml sets real
        // values.
        this.RegionIndex = -1;
        this.VillageGUID = GameEntityGUID.Zero;
    }

    public int RegionIndex { get; protected set; }

    public ulong VillageGUID { get; protected set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // These are read in the same order WriteXml writes them, before the base data.
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        this.VillageGUID = reader.GetAttribute<ulong>("VillageGUID");
        base.ReadXml(reader);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Account {1,-10} | RegionIndex {2,-10} | VillageGUID {3,-10} ", new object[]
    {
        "Village Action",
        base.AccountTag,
        this.RegionIndex,
        this.VillageGUID
    });
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteAttributeString<ulong>("VillageGUID", this.VillageGUID);
        base.WriteXml(writer);
    }
}
