/*
 * Carries an encounter's round state: the encounter GUID, the time the round ends, a parsing flag
 * and a RoundReport. Pack writes the base fields, the GUID (8 bytes), EndRoundDateTime (8-byte
 * double), the flag (1 byte) and finally the report's own bytes. Unpack reads them back in exactly
 * that order, so any new field must go in the same place in both methods.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterRoundUpdate : Order
{
    [Flow(Control.ServerClient)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Flow(Control.ServerClient)]
    public double EndRoundDateTime { get; set; }

    /// <summary>
    /// This property has no Flow attribute, yet it is still packed and unpacked like the other
    /// fields.
    /// </summary>
    public bool ImmediateReportParsing { get; private set; }

    public static readonly StaticString AuthenticationPath = "GameServer/OrderRoundUpdate";

    public override StaticString Path => AuthenticationPath;

    [Flow(Control.ServerClient)]
    public RoundReport Report { get; set; }


    public OrderEncounterRoundUpdate(GameEntityGUID encounterGUID, RoundReport report, double endRoundDateTime, bool immediateReportParsing = false)
    {
        EncounterGUID = encounterGUID;
        EndRoundDateTime = endRoundDateTime;
        Report = report;
        ImmediateReportParsing = immediateReportParsing;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)EncounterGUID);
        writer.Write(EndRoundDateTime);
        writer.Write(ImmediateReportParsing);
        Report.Pack(writer);
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0:X8}", EncounterGUID);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        EndRoundDateTime = reader.ReadDouble();
        ImmediateReportParsing = reader.ReadBoolean();
        Report = new RoundReport();
        Report.Unpack(reader);
    }
}
