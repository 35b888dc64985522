/*
 * Pairs an encounter GUID with a RoundReport. Pack writes the base fields, then the 8-byte GUID,
 * then lets the report append its own bytes. Unpack reads the same sequence, so the two bodies
 * must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterDeploymentUpdate : Order
{
    [Flow(Control.ServerClient)]
    public GameEntityGUID EncounterGUID { get; set; }

    public static readonly StaticString AuthenticationPath = "GameServer/EncounterDeploymentUpdate";

    public override StaticString Path => AuthenticationPath;

    [Flow(Control.ServerClient)]
    public RoundReport Report { get; set; }


    public OrderEncounterDeploymentUpdate(GameEntityGUID encounterGUID, RoundReport report)
    {
        EncounterGUID = encounterGUID;
        Report = report;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)EncounterGUID);
        // Report must be set before packing, and its bytes always follow the GUID.
        Report.Pack(writer);
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0:X8}", EncounterGUID);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        Report = new RoundReport();
        Report.Unpack(reader);
    }
}
