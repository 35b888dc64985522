/*
 * Announces an encounter with its setup end time, setup length and an instant flag. After the base
 * data, Pack writes the GUID as eight bytes, two doubles and a boolean, and Unpack reads them back
 * in the same sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderNotifyEncounter : Order
{
    [Flow(Control.Client)]
    public GameEntityGUID EncounterGUID { get; private set; }

    [Flow(Control.Client)]
    public double SetupEndTime { get; private set; }

    [Flow(Control.Client)]
    public double SetupDuration { get; private set; }

    [Flow(Control.Client)]
    public bool Instant { get; private set; }

    public static StaticString AuthenticationPath = "GameServer/OrderNotifyEncounter";

    public override StaticString Path => AuthenticationPath;

    public OrderNotifyEncounter(GameEntityGUID encounterGuid, double setupEndTime, double setupDuration, bool instant = false)
    {
        EncounterGUID = encounterGuid;
        SetupEndTime = setupEndTime;
        SetupDuration = setupDuration;
        Instant = instant;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)EncounterGUID);
        // SetupEndTime comes before SetupDuration. Both are doubles, so swapping the writes would
        // silently swap the values after Unpack.
        writer.Write(SetupEndTime);
        writer.Write(SetupDuration);
        writer.Write(Instant);
    }

    /// <summary>
    /// SetupEndTime is shown with three decimals, so 12.5 prints as 12.500.
    /// </summary>
    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0}, setup end time: {1:0.000}.", EncounterGUID, SetupEndTime);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        SetupEndTime = reader.ReadDouble();
        SetupDuration = reader.ReadDouble();
        Instant = reader.ReadBoolean();
    }
}
