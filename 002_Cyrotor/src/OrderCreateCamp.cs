/*
 * Carries a request to create a camp at a world position, extending the constructible district
 * order with camp and city GUIDs and a list of districts, each with a GUID, a district type and a
 * position. After the base data, Pack writes an Int16 district count and each district's fields,
 * then the camp GUID, the city GUID and the camp's row and column. Unpack reads them in the same
 * order. The constructor starts with an empty district array and a zero camp GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Runtime.InteropServices;

public class OrderCreateCamp : OrderCreateConstructibleDistrict
{
    public OrderCreateCamp(int empireIndex, WorldPosition worldPosition, bool updateCadastralMap)
      : base(empireIndex, updateCadastralMap)
    {
        // The empty array lets Pack read DistrictsData.Length without a null check.
        this.DistrictsData = new OrderCreateCamp.DistrictData[0];
        this.CampGUID = GameEntityGUID.Zero;
        this.WorldPosition = worldPosition;
    }

    private static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderCreateCamp";

    [Flow(Control.ReadWrite)]
    public GameEntityGUID CampGUID { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID CityGUID { get; set; }

    [Flow(Control.ReadWrite)]
    public OrderCreateCamp.DistrictData[] DistrictsData { get; set; }

    [Flow(Control.ReadOnly)]
    public WorldPosition WorldPosition { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The count is written as an Int16 and read back with ReadInt16, so it must stay within
        // that range.
        writer.Write((short)this.DistrictsData.Length);
        for (int index = 0; index < this.DistrictsData.Length; ++index)
        {
            // A local copy of the struct is enough here because Pack only reads from it.
            OrderCreateCamp.DistrictData districtData = this.DistrictsData[index];
            writer.Write((ulong)districtData.GameEntityGUID);
            writer.Write((short)districtData.DistrictType);
            writer.Write(districtData.WorldPosition.Row);
            writer.Write(districtData.WorldPosition.Column);
        }
        writer.Write((ulong)this.CampGUID);
        writer.Write((ulong)this.CityGUID);
        writer.Write(this.WorldPosition.Row);
        writer.Write(this.WorldPosition.Column);
    }

    public override StaticString Path
    {
        get
        {
            return OrderCreateCamp.AuthenticationPath;
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        short districtCount = reader.ReadInt16();
        this.DistrictsData = new OrderCreateCamp.DistrictData[districtCount];
        for (int index = 0; index < this.DistrictsData.Length; ++index)
        {
            // Fields are set through the array indexer, which changes the stored struct itself;
            // setting them on a local copy would leave the array element at its default.
            this.DistrictsData[index].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
            this.DistrictsData[index].DistrictType = (DistrictType)reader.ReadInt16();
            short districtRow = reader.ReadInt16();
            short districtColumn = reader.ReadInt16();
            this.DistrictsData[index].WorldPosition = new WorldPosition(districtRow, districtColumn);
        }
        this.CampGUID = (GameEntityGUID)reader.ReadUInt64();
        this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
        // Row comes before column, the order Pack wrote them in.
        short row = reader.ReadInt16();
        short col = reader.ReadInt16();
        this.WorldPosition = new WorldPosition(row, col);
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [Cyrotor.Extensions.ObjectExtension.DumpableStruct]
    public struct DistrictData
    {
        [Flow(Control.ReadWrite)]
        public GameEntityGUID GameEntityGUID { get; set; }

        [Flow(Control.ReadWrite)]
        public DistrictType DistrictType { get; set; }

        [Flow(Control.ReadWrite)]
        public WorldPosition WorldPosition { get; set; }
    }
}
