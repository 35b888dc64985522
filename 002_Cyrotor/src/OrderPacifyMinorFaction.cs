/*
 * Names an empire, a minor empire and an IgnoreIfConverted flag. Pack writes the base data, the
 * two indices and the flag, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderPacifyMinorFaction : Order
{
    [Flow(Control.Client)]
    public int MinorEmpireIndex { get; private set; }

    [Flow(Control.Client)]
    public int EmpireIndex { get; private set; }

    [Flow(Control.Client)]
    public bool IgnoreIfConverted { get; private set; }

    public static StaticString AuthenticationPath = "GameServer/OrderPacifyMinorFaction";

    public override StaticString Path => AuthenticationPath;

    /// <summary>
    /// The constructor takes empireIndex first, but the stream carries MinorEmpireIndex first. Both
    /// are ints, so keeping Pack and Unpack aligned matters more than the argument order.
    /// </summary>
    public OrderPacifyMinorFaction(int empireIndex, int minorEmpireIndex, bool ignoreIfConverted)
    {
        MinorEmpireIndex = minorEmpireIndex;
        EmpireIndex = empireIndex;
        IgnoreIfConverted = ignoreIfConverted;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(MinorEmpireIndex);
        writer.Write(EmpireIndex);
        writer.Write(IgnoreIfConverted);
    }

    public override string ToString() => base.ToString() + string.Format(", minor empire index: {0}", MinorEmpireIndex);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        MinorEmpireIndex = reader.ReadInt32();
        EmpireIndex = reader.ReadInt32();
        IgnoreIfConverted = reader.ReadBoolean();
    }
}
