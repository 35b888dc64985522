/*
 * Reports that one empire discovered another, with optional positions for both. The constructor
 * sets both positions to WorldPosition.Invalid and leaves them settable. Pack writes both indices,
 * then each position as row followed by column. Unpack reads the two indices and rebuilds each
 * position from two Int16 values.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class OrderNotifyEmpireDiscovery : Order
{
    [Flow(Control.None)]
    public int InitiatorEmpireIndex { get; private set; }

    [Flow(Control.None)]
    public int DiscoveredEmpireIndex { get; private set; }

    [Flow(Control.None)]
    public WorldPosition InitiatorEmpirePosition { get; set; }

    [Flow(Control.None)]
    public WorldPosition DiscoveredEmpirePosition { get; set; }


    public static StaticString AuthenticationPath = "GameServer/OrderNotifyEmpireDiscovery";

    public override StaticString Path => AuthenticationPath;

    public OrderNotifyEmpireDiscovery(int initiatorEmpireIndex, int discoveredEmpireIndex)
    {
        InitiatorEmpireIndex = initiatorEmpireIndex;
        DiscoveredEmpireIndex = discoveredEmpireIndex;
        // Because positions default to Invalid, an order built without them still packs. Callers
        // can overwrite them through the public setters before calling Pack.
        InitiatorEmpirePosition = WorldPosition.Invalid;
        DiscoveredEmpirePosition = WorldPosition.Invalid;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(InitiatorEmpireIndex);
        writer.Write(DiscoveredEmpireIndex);
        // Row and column must be written as 2-byte values because Unpack reads each back with
        // ReadInt16. A wider type here would shift every later read.
        writer.Write(InitiatorEmpirePosition.Row);
        writer.Write(InitiatorEmpirePosition.Column);
        writer.Write(DiscoveredEmpirePosition.Row);
        writer.Write(DiscoveredEmpirePosition.Column);
    }

    public override string ToString() => base.ToString() + string.Format(", initiator empire index: {0}, target empire index: {1}, initiator empire position: {2}, discovered empire position: {3}", InitiatorEmpireIndex, DiscoveredEmpireIndex, InitiatorEmpirePosition, DiscoveredEmpirePosition);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        InitiatorEmpireIndex = reader.ReadInt32();
        DiscoveredEmpireIndex = reader.ReadInt32();
        // The initiator's row and column come before the discovered pair, matching the order in
        // Pack.
        short rowInitator = reader.ReadInt16();
        short columnInitator = reader.ReadInt16();
        InitiatorEmpirePosition = new WorldPosition(rowInitator, columnInitator);
        short rowDiscovered = reader.ReadInt16();
        short columnDiscovered = reader.ReadInt16();
        DiscoveredEmpirePosition = new WorldPosition(rowDiscovered, columnDiscovered);
    }
}
