/*
 * Carries a request to make a unit body the priority body for a contender in an encounter, both
 * identified by entity GUIDs. The constructor requires both GUIDs to be valid and stores only the
 * body's name, or StaticString.Empty when no body is given. Pack and Unpack move the encounter
 * GUID, the contender GUID and the body name, in that order, after the base order's data.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeReinforcementPriority : Order
{
    public OrderChangeReinforcementPriority(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, UnitBodyDefinition priorityBody)
    {
        if (!encounterGuid.IsValid)
            throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
        if (!contenderGuid.IsValid)
            throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
        this.ContenderGUID = contenderGuid;
        this.EncounterGUID = encounterGuid;
        // Only the name is kept, so the order holds no reference to the definition object.
        this.PriorityBodyName = priorityBody == null ? StaticString.Empty : priorityBody.Name;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeReinforcementPriority";

    [Flow(Control.ReadOnly)]
    public GameEntityGUID ContenderGUID { get; private set; }

    [Flow(Control.ReadOnly)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Flow(Control.ReadOnly)]
    public StaticString PriorityBodyName { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderChangeReinforcementPriority.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        if (writer == null)
            throw new ArgumentNullException("writer");
        Cyrotor.Diagnostics.Assert(this.PriorityBodyName != null);
        // Encounter is written before contender; Unpack reads them in the same order, and swapping
        // either side would swap the two GUIDs.
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.ContenderGUID);
        writer.Write(this.PriorityBodyName.ToString());
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", encounter guid: {0:X8} Set unit body {1} as priority body.", this.EncounterGUID, this.PriorityBodyName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        if (reader == null)
            throw new ArgumentNullException("reader");
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.PriorityBodyName = (StaticString)reader.ReadString();
    }
}
