/*
 * Carries an order that starts an existing encounter, identified by its GUID, either instantly or
 * in the chosen mode; its properties are flow-marked Server. The encounter mode is the single
 * stored choice, and Simulated and Spectator are read-only views of it, so at most one of them is
 * true and both are false for the default Manual mode. Pack writes the GUID, then the mode as an
 * int, then the Instant flag, all after the base order fields, and Unpack reads them back in the
 * same sequence.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using UnityEngine;


public class OrderBeginEncounter : Cyrotor.Unity.Game.Orders.Order
{
    public OrderBeginEncounter(GameEntityGUID encounterGuid, bool instant, EncounterOptionChoice encounterMode = EncounterOptionChoice.Manual)
    {
        this.EncounterGUID = encounterGuid;
        this.Instant = instant;
        this.EncounterMode = encounterMode;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderBeginEncounter";

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public bool Instant { get; set; }

    [Order.Flow(Order.Control.Server)]
    public bool Simulated
    {
        get
        {
            return this.EncounterMode == EncounterOptionChoice.Simulated;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public bool Spectator
    {
        get
        {
            return this.EncounterMode == EncounterOptionChoice.Spectator;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public EncounterOptionChoice EncounterMode { get; set; }

    public override StaticString Path
    {
        get
        {
            return OrderBeginEncounter.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Fields go out as GUID, mode, flag, which is not the constructor's argument order; Unpack
        // must read them back in exactly this sequence.
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((int)this.EncounterMode);
        writer.Write(this.Instant);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.EncounterMode = (EncounterOptionChoice)reader.ReadInt32();
        this.Instant = reader.ReadBoolean();
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(" EncounterID={0:X8} Intant={1} Simulated={2}", this.EncounterGUID, this.Instant, this.Simulated);
    }
}
