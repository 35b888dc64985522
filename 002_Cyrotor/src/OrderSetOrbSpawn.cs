/*
 * Passes a single integer seed for orb spawning, serialized as one Int32 after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetOrbSpawn : Order
{
    #region Private fields

    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSetOrbSpawn");

    #endregion

    #region Constructor

    public OrderSetOrbSpawn(int seed)
    {
        Seed = seed;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The setter is private, so only the constructor and Unpack change the seed.
    /// </summary>
    [Flow(Order.Control.Empire)]
    public int Seed { get; private set; }


    public override StaticString Path
    {
        get
        {
            return OrderSetOrbSpawn.AuthenticationPath;
        }
    }

    #endregion

    #region Methods

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack reads this same Int32 back, so the seed arrives exactly as sent.
        writer.Write(Seed);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        Seed = reader.ReadInt32();
    }

    #endregion
}
