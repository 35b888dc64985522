/*
 * Describes a server-side order that carries a single integer seed. It is built without an empire
 * index, and the seed round-trips as a 4-byte int after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetMapBoostSpawn : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSetMapBoostSpawn");

    [Flow(Cyrotor.Unity.Game.Orders.Order.Control.Feedback)]
    public int Seed { get; private set; }

    public override StaticString Path => AuthenticationPath;

    /// <summary>
    /// No empire index is passed, so the base class's parameterless constructor runs.
    /// </summary>
    public OrderSetMapBoostSpawn(int seed)
    {
        this.Seed = seed;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Written as an int, matching the ReadInt32 in Unpack.
        writer.Write(Seed);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        Seed = reader.ReadInt32();
    }
}
