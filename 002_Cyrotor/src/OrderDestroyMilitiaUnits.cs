/*
 * Server-flow order, under a DepartmentOfTheInterior path, that names a city and a list of militia
 * unit GUIDs for the empire passed to the base constructor. Its wire layout matches
 * OrderCreateMilitiaUnits: the city GUID, then a one-byte count, then each unit GUID, with a null
 * list written as count zero. Path returns a different authentication path from that order.
 */
using Cyrotor;
using System.IO;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;


public class OrderDestroyMilitiaUnits : Order
{
    public OrderDestroyMilitiaUnits(int empireIndex) : base(empireIndex)
    {
    }

    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderDestroyMilitiaUnits";

    /// <summary>
    /// This returns this class's own AuthenticationPath.
    /// </summary>
    public override StaticString Path
    {
        get
        {
            return OrderDestroyMilitiaUnits.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID CityGameEntityGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID[] GameEntityGUIDs { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.CityGameEntityGUID);
        if (this.GameEntityGUIDs != null)
        {
            writer.Write((byte)this.GameEntityGUIDs.Length);
            for (int i = 0; i < this.GameEntityGUIDs.Length; i++)
            {
                writer.Write((ulong)this.GameEntityGUIDs[i]);
            }
        }
        else
        {
            writer.Write((byte)0);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.CityGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        // A zero count leaves GameEntityGUIDs unassigned, so on a new instance a receiver sees
        // null rather than an empty array when no units were listed.
        byte guidCount = reader.ReadByte();
        if (guidCount > 0)
        {
            this.GameEntityGUIDs = new GameEntityGUID[guidCount];
            for (int i = 0; i < this.GameEntityGUIDs.Length; i++)
            {
                this.GameEntityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
            }
        }
    }
}
