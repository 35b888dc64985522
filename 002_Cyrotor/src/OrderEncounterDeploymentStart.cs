/*
 * Sends one encounter GUID under the path GameServer/EncounterDeploymentStart. Pack writes the
 * base order fields and then the GUID as an unsigned 64-bit value, and Unpack reads them back in
 * the same sequence.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterDeploymentStart : Order
{
    [Flow(Control.ServerClient)]
    public GameEntityGUID EncounterGUID { get; set; }

    public static readonly StaticString AuthenticationPath = "GameServer/EncounterDeploymentStart";
    public override StaticString Path => AuthenticationPath;

    public OrderEncounterDeploymentStart(GameEntityGUID encounterGUID)
    {
        EncounterGUID = encounterGUID;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // The GUID travels as its ulong form, eight bytes, which Unpack casts back to a
        // GameEntityGUID.
        writer.Write((ulong)EncounterGUID);
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0:X8}", EncounterGUID);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
