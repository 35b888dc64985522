/*
 * Locks or unlocks a list of armies within an encounter. After the base data it writes the
 * encounter GUID, the Locked flag, the army count and then each GUID as eight bytes. Unpack
 * follows the same layout and checks the count before allocating.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderLockEncounterExternalArmies : Order
{
    [Flow(Control.Client)]
    public List<GameEntityGUID> ArmyGuids { get; set; }

    [Flow(Control.Client)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Flow(Control.Client)]
    public bool Locked { get; set; }

    public static StaticString AuthenticationPath = "GameServer/OrderLockEncounterExternalArmies";

    public override StaticString Path => AuthenticationPath;

    public OrderLockEncounterExternalArmies(GameEntityGUID encounterGuid, List<GameEntityGUID> armyGuids, bool locked)
    {
        EncounterGUID = encounterGuid;
        ArmyGuids = armyGuids;
        Locked = locked;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)EncounterGUID);
        writer.Write(Locked);
        // Pack needs a non-null ArmyGuids; an empty list writes a count of 0 and no GUIDs.
        writer.Write(ArmyGuids.Count);
        for (int index = 0; index < ArmyGuids.Count; index++)
        {
            writer.Write((ulong)ArmyGuids[index]);
        }
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0}, armies count: {1}", EncounterGUID, ArmyGuids.Count);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        Locked = reader.ReadBoolean();

        int armyCount = reader.ReadInt32();
        // A negative count throws InvalidDataException. On a seekable stream, so does a count
        // larger than the remaining bytes divided by eight, and this check runs before any list is
        // allocated. For example, with 24 bytes left, 3 is accepted and 4 is rejected.
        if (armyCount < 0 || (reader.BaseStream.CanSeek && armyCount > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong)))
        {
            throw new InvalidDataException("Invalid armies count: " + armyCount);
        }

        ArmyGuids = new List<GameEntityGUID>(armyCount);
        for (int index = 0; index < armyCount; index++)
        {
            ArmyGuids.Add((GameEntityGUID)reader.ReadUInt64());
        }
    }
}
