/*
 * Describes a server-side order naming one device by GUID. It is built without an empire index,
 * and the GUID round-trips as a ulong after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRunTerraformationForDevice : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameServer/OrderRunTerraformationForDevice");

    [Flow(Order.Control.Read)]
    public GameEntityGUID DeviceGUID { get; set; }

    public override StaticString Path => OrderRunTerraformationForDevice.AuthenticationPath;

    /// <summary>
    /// No empire index is passed, so the base class's parameterless constructor runs.
    /// </summary>
    public OrderRunTerraformationForDevice(GameEntityGUID deviceGUID)
    {
        this.DeviceGUID = deviceGUID;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The GUID is cast to ulong for writing, and Unpack casts it back from ReadUInt64 in the
        // same position.
        writer.Write((ulong)DeviceGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        DeviceGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
