/*
 * Holds a seed and a preset name. Pack writes the base fields, the seed as a 4-byte int and the
 * name as a length-prefixed string, and Unpack reads them in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGenerateNewWeather : Order
{
    [Flow(Control.Client)]
    public int Seed { get; private set; }

    [Flow(Control.Client)]
    public string PresetName { get; private set; }

    public static StaticString AuthenticationPath = "GameServer/OrderGenerateNewWeather";
    public override StaticString Path => AuthenticationPath;

    public OrderGenerateNewWeather(int seed, string presetName)
    {
        Seed = seed;
        PresetName = presetName;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(Seed);
        // BinaryWriter throws on a null string, so PresetName must be set before packing.
        writer.Write(PresetName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        Seed = reader.ReadInt32();
        PresetName = reader.ReadString();
    }
}
