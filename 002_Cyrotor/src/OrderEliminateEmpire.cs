/*
 * Wraps an empire index in an order. Pack writes the base order data and then the index as a
 * 4-byte int, and Unpack reads them back in that same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEliminateEmpire : Order
{
    [Flow(Control.Client)]
    public int EmpireIndex { get; set; }
    public static StaticString AuthenticationPath = "GameServer/OrderEliminateEmpire";

    public override StaticString Path => AuthenticationPath;

    public OrderEliminateEmpire(int empireIndex)
    {
        EmpireIndex = empireIndex;
    }
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(EmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        EmpireIndex = reader.ReadInt32();
    }
}
