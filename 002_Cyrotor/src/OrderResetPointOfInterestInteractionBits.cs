/*
 * Describes a server-side order that carries a single integer of point-of-interest interaction
 * bits to clear. It is built without an empire index and round-trips that integer after the base
 * fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderResetPointOfInterestInteractionBits : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderResetPointOfInterestInteractionBits");

    [Flow(Order.Control.Read)]
    public int BitsToRemove { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// No empire index is passed, so the base class's parameterless constructor runs.
	/// </summary>
	public OrderResetPointOfInterestInteractionBits(int bitsToRemove)
    {
        this.BitsToRemove = bitsToRemove;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The value is written as a 4-byte int, and Unpack reads it back with ReadInt32 in the
        // same position.
        writer.Write(BitsToRemove);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        BitsToRemove = reader.ReadInt32();
    }
}
