/*
 * Carries an empire's request to switch to a given empire plan class and level, along with
 * construction fields (an element name, an entity GUID and resource stocks) that start empty and
 * can be filled in later. The constructor validates the class and level and gives those
 * construction fields non-null defaults, which the assertions in Pack rely on. Pack and Unpack
 * write and read every field in one fixed order after the base order's data. Unpack sizes the
 * stock array through ReadCount before reading any stock.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeEmpirePlan : Order
{
    public OrderChangeEmpirePlan(int empireIndex, StaticString empirePlanClass, int empirePlanLevel)
      : base(empireIndex)
    {
        // A null class or a negative level is rejected here, so a constructed order always has a
        // class and a level of 0 or more.
        if (empirePlanClass == null)
            throw new ArgumentNullException("empirePlanClass");
        if (empirePlanLevel < 0)
            throw new ArgumentOutOfRangeException("empirePlanLevel");
        this.EmpirePlanClass = empirePlanClass;
        this.EmpirePlanLevel = empirePlanLevel;
        // These defaults keep ConstructibleElementName and ResourceStocks non-null, so Pack can
        // write them without special cases; an empty stock array packs as a single zero count.
        this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
        this.ConstructibleElementName = StaticString.Empty;
        this.ResourceStocks = new ConstructionResourceStock[0];
    }

    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfPlanificationAndDevelopment/OrderChangeEmpirePlan";

    [Flow(Control.ReadWrite)]
    public StaticString ConstructibleElementName { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID ConstructionGameEntityGUID { get; set; }

    [Flow(Control.ReadOnly)]
    public StaticString EmpirePlanClass { get; private set; }

    [Flow(Control.ReadOnly)]
    public int EmpirePlanLevel { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderChangeEmpirePlan.AuthenticationPath;
        }
    }

    [Flow(Control.ReadWrite)]
    public ConstructionResourceStock[] ResourceStocks { get; set; }

    public override string ToString()
    {
        return string.Format("{0}, Class: {1} Level: {2}", base.ToString(), this.EmpirePlanClass, this.EmpirePlanLevel);
    }

    public override void Pack(BinaryWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException("writer");
        base.Pack(writer);
        Cyrotor.Diagnostics.Assert(this.ConstructibleElementName != null);
        writer.Write((string)this.ConstructibleElementName);
        writer.Write((ulong)this.ConstructionGameEntityGUID);
        Cyrotor.Diagnostics.Assert(this.EmpirePlanClass != null);
        writer.Write(this.EmpirePlanClass.ToString());
        writer.Write(this.EmpirePlanLevel);
        Cyrotor.Diagnostics.Assert(!(this.ResourceStocks == null));
        // The element count comes first, then each stock as its property name followed by its
        // Stock float, which is the order Unpack reads them back in.
        writer.Write(this.ResourceStocks.Length);
        for (int index = 0; index < this.ResourceStocks.Length; ++index)
        {
            Cyrotor.Diagnostics.Assert(!(this.ResourceStocks[index] == null));
            Cyrotor.Diagnostics.Assert(!StaticString.IsNullOrEmpty(this.ResourceStocks[index].PropertyName));
            writer.Write((string)this.ResourceStocks[index].PropertyName);
            writer.Write(this.ResourceStocks[index].Stock);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException("reader");
        base.Unpack(reader);
        this.ConstructibleElementName = (StaticString)reader.ReadString();
        this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.EmpirePlanClass = (StaticString)reader.ReadString();
        this.EmpirePlanLevel = reader.ReadInt32();
        // Five is the smallest encoded stock: a string with at least a one-byte length prefix plus
        // a four-byte float.
        int resourceStockCount = OrderChangeEmpirePlan.ReadCount(reader, 5);
        this.ResourceStocks = new ConstructionResourceStock[resourceStockCount];
        for (int index = 0; index < this.ResourceStocks.Length; ++index)
            this.ResourceStocks[index] = new ConstructionResourceStock((StaticString)reader.ReadString(), null)
            {
                Stock = reader.ReadSingle()
            };
    }

    /// <summary>
    /// Reads an Int32 element count and throws if it is negative or if, on a seekable stream, count
    /// times minimumItemSize is more than the bytes left. For example, 10 stocks of at least 5
    /// bytes need 50 bytes, so with 30 bytes left it throws. The product is computed as long so a
    /// huge count cannot overflow int. Streams that cannot seek skip the size check.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int minimumItemSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
            throw new EndOfStreamException("Invalid element count.");
        Stream stream = reader.BaseStream;
        if (stream != null && stream.CanSeek && (long)count * minimumItemSize > stream.Length - stream.Position)
            throw new EndOfStreamException("Element count exceeds the remaining data.");
        return count;
    }
}
