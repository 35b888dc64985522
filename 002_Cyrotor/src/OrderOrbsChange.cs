/*
 * Carries orb quantity changes at a list of map positions, plus a flag marking destruction.
 * WorldPositions and OrbsQuantity are parallel arrays. Pack writes one count and then, for each
 * entry, the row, column and quantity, with the flag at the end. Unpack rebuilds both arrays from
 * that layout.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class OrderOrbsChange : Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderOrbsChange";

    public WorldPosition[] WorldPositions { get; private set; }

    public int[] OrbsQuantity { get; private set; }

    public bool IsDestruction { get; private set; }

    public override StaticString Path => AuthenticationPath;

    public OrderOrbsChange(WorldPosition[] worldPositions, int[] orbsQuantity, bool isDestruction)
    {
        WorldPositions = worldPositions;
        OrbsQuantity = orbsQuantity;
        IsDestruction = isDestruction;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(WorldPositions.Length);
        // The loop is driven by WorldPositions.Length, so OrbsQuantity needs at least as many
        // entries or indexing it throws.
        for (int i = 0; i < WorldPositions.Length; i++)
        {
            writer.Write(WorldPositions[i].Row);
            writer.Write(WorldPositions[i].Column);
            writer.Write(OrbsQuantity[i]);
        }

        writer.Write(IsDestruction);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int length = reader.ReadInt32();
        // Each entry is two shorts and an int, or eight bytes, so 80 remaining bytes allow at most
        // 10 entries. Negative counts also throw.
        if (length < 0 || (reader.BaseStream.CanSeek && length > (reader.BaseStream.Length - reader.BaseStream.Position) / (sizeof(short) + sizeof(short) + sizeof(int))))
        {
            throw new InvalidDataException("Invalid orbs change count: " + length);
        }

        WorldPositions = new WorldPosition[length];
        OrbsQuantity = new int[length];
        for (int index = 0; index < length; index++)
        {
            short row = reader.ReadInt16();
            short column = reader.ReadInt16();

            WorldPositions[index] = new WorldPosition(row, column);
            OrbsQuantity[index] = reader.ReadInt32();
        }

        IsDestruction = reader.ReadBoolean();
    }
}
