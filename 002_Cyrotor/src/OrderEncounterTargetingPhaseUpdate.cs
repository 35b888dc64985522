/*
 * Describes the targeting phase of an encounter with its GUID, the phase end time, the phase
 * length and a RoundReport. After the base data, the layout is the GUID as a ulong, two doubles,
 * and then the report's bytes. Unpack mirrors this layout.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterTargetingPhaseUpdate : Order
{
    [Flow(Control.ServerClient)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Flow(Control.ServerClient)]
    public double EndPhaseDateTime { get; set; }

    /// <summary>
    /// Set only through the constructor or Unpack. It is written right after EndPhaseDateTime, and
    /// since both are plain doubles, swapping the two writes would silently swap the values on the
    /// reading side.
    /// </summary>
    [Flow(Control.Client)]
    public double PhaseDuration { get; private set; }

    public static readonly StaticString AuthenticationPath = "GameServer/EncounterTargetingPhaseUpdate";

    public override StaticString Path => AuthenticationPath;

    [Flow(Control.ServerClient)]
    public RoundReport Report { get; set; }

    public OrderEncounterTargetingPhaseUpdate(GameEntityGUID encounterGUID, double endPhaseDateTime, double phaseDuration, RoundReport report)
    {
        EncounterGUID = encounterGUID;
        EndPhaseDateTime = endPhaseDateTime;
        PhaseDuration = phaseDuration;
        Report = report;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)EncounterGUID);
        writer.Write(EndPhaseDateTime);
        writer.Write(PhaseDuration);
        Report.Pack(writer);
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0:X8}", EncounterGUID);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        EndPhaseDateTime = reader.ReadDouble();
        PhaseDuration = reader.ReadDouble();
        Report = new RoundReport();
        Report.Unpack(reader);
    }
}
