/*
 * Carries a request for an instigator, named by its GUID, to convert the village at a world
 * position, with a number of action points to spend that starts at -1 and an optional array of
 * conversion costs. Pack writes the GUID, the position as column then row, the action points, and
 * then each cost as its type's full name followed by the cost's own serialized data. Unpack reads
 * that sequence back, rebuilding each cost by resolving the stored type name and creating an
 * instance before letting it deserialize itself.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderConvertVillage : Order
{
    public OrderConvertVillage(int empireIndex, GameEntityGUID instigatorGuid, WorldPosition villagePosition)
      : base(empireIndex)
    {
        this.InstigatorGUID = instigatorGuid;
        this.VillageWorldPosition = villagePosition;
        this.NumberOfActionPointsToSpend = -1.0f;
    }

    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderConvertVillage";

    [Flow(Control.ReadOnly)]
    public GameEntityGUID InstigatorGUID { get; set; }

    [Flow(Control.ReadOnly)]
    public float NumberOfActionPointsToSpend { get; set; }

    [Flow(Control.ReadWrite)]
    public IConstructionCost[] ConvertionCost { get; set; }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Flow(Control.ReadOnly)]
    public WorldPosition VillageWorldPosition { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.InstigatorGUID);
        writer.Write(this.VillageWorldPosition.Column);
        writer.Write(this.VillageWorldPosition.Row);
        writer.Write(this.NumberOfActionPointsToSpend);

        // A null cost array writes an Int32 zero, so Unpack produces an empty array instead of
        // null.
        if (this.ConvertionCost == null)
            writer.Write(0);
        else
        {
            writer.Write(this.ConvertionCost.Length);
            for (int i = 0; i < this.ConvertionCost.Length; i++)
            {
                var constructionCost = this.ConvertionCost[i];
                writer.Write(constructionCost.GetType().FullName);
                constructionCost.Serialize(writer);
            }
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
        // Column is read before row to match Pack, even though the WorldPosition constructor takes
        // row first.
        int column = reader.ReadInt16();
        int row = reader.ReadInt16();
        this.VillageWorldPosition = new WorldPosition((short)row, (short)column);

        this.NumberOfActionPointsToSpend = reader.ReadSingle();

        // A minimum item size of 1 covers the one-byte length prefix of each type name string.
        int convertionCostCount = OrderConvertVillage.ReadCount(reader, 1);
        this.ConvertionCost = new IConstructionCost[convertionCostCount];
        for (int i = 0; i < this.ConvertionCost.Length; i++)
        {
            string assemblyQualifiedName = reader.ReadString();
            // Type.GetType returns null for a name it cannot resolve, and a resolved type that
            // does not implement IConstructionCost is also set to null before any instance is
            // created.
            Type type = Type.GetType(assemblyQualifiedName);
            if (type != null && !typeof(IConstructionCost).IsAssignableFrom(type))
                type = null;
            // Activator.CreateInstance needs a public parameterless constructor on the resolved
            // type.
            this.ConvertionCost[i] = type != null ? Activator.CreateInstance(type) as IConstructionCost : null;
            Cyrotor.Diagnostics.Assert(this.ConvertionCost[i] != null);
            this.ConvertionCost[i].Deserialize(reader);
        }
    }

    /// <summary>
    /// Works the same way as the count check in the empire plan order. A negative count throws, and
    /// on a seekable stream count times minimumItemSize, computed as long, must fit in the
    /// remaining bytes.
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
