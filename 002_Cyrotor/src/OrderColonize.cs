/*
 * Carries a request for an army, named by its GUID and the action name it uses, to colonize. It
 * also holds the results of that colonization: city, district, militia and settler GUIDs, the
 * tile's terrain, anomaly, biome and river type names, district descriptors and free city
 * improvements. Pack writes the single-value fields first, then each collection as an Int16 count
 * followed by its items, and Unpack reads them back in exactly that order. A null collection packs
 * as a zero count, so after Unpack the descriptor array and the improvement list are never null,
 * though they may be empty.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.IO;

public class OrderColonize : Order
{
    public OrderColonize(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName)
        : base(empireIndex)
    {
        // Only the army GUID is validated; an invalid one throws before any field is set.
        if (!armyGuid.IsValid)
            throw new ArgumentException("attackerGuid: game entity guid is not valid.");
        this.ArmyGuid = armyGuid;
        this.ArmyActionName = armyActionName;
        // The list starts as null, and Pack still handles that case by writing a zero count.
        this.FreeCityImprovements = null;
    }

    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderColonize";

    [Flow(Control.ReadWrite)]
    public StaticString AnomalyTypeName { get; set; }

    [Flow(Control.ReadOnly)]
    public StaticString ArmyActionName { get; set; }

    [Flow(Control.ReadOnly)]
    public GameEntityGUID ArmyGuid { get; set; }

    [Flow(Control.ReadWrite)]
    public StaticString BiomeTypeName { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID CityGUID { get; set; }

    [Flow(Control.ReadWrite)]
    public OrderCreateCity.DistrictDescriptor[] DistrictDescriptors { get; set; }

    [Flow(Control.ReadWrite)]
    public List<OrderCreateCity.FreeCityImprovement> FreeCityImprovements { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID DistrictEntityGUID { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID MilitiaEntityGUID { get; set; }

    [Flow(Control.ReadWrite)]
    public GameEntityGUID SettlerGUID { get; set; }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Flow(Control.ReadWrite)]
    public StaticString RiverTypeName { get; set; }

    [Flow(Control.ReadWrite)]
    public StaticString TerrainTypeName { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)ArmyGuid);
        // Unlike the type names below, ArmyActionName gets no null check here, so it needs a value
        // before the order is packed.
        writer.Write(ArmyActionName.ToString());
        writer.Write((ulong)CityGUID);
        writer.Write((ulong)DistrictEntityGUID);
        writer.Write((ulong)MilitiaEntityGUID);

        // A null type name is written as an empty string, because BinaryWriter cannot write a null
        // string.
        writer.Write(this.TerrainTypeName != null ? this.TerrainTypeName.ToString() : string.Empty);
        writer.Write(this.AnomalyTypeName != null ? this.AnomalyTypeName.ToString() : string.Empty);
        writer.Write(this.BiomeTypeName != null ? this.BiomeTypeName.ToString() : string.Empty);
        writer.Write(this.RiverTypeName != null ? this.RiverTypeName.ToString() : string.Empty);

        writer.Write((ulong)SettlerGUID);

        // The count is written as an Int16 to match ReadInt16 in Unpack, so the number of
        // descriptors stays within the Int16 range.
        if (DistrictDescriptors == null)
            writer.Write((short)0);
        else
        {
            writer.Write((short)DistrictDescriptors.Length);

            for (int i = 0; i < DistrictDescriptors.Length; i++)
            {
                // Each descriptor writes its GUID, its district type as an Int16, its row, its
                // column and four type names. Unpack reads the row and column with ReadInt16, so
                // each must encode as two bytes to keep the stream aligned.
                writer.Write((ulong)DistrictDescriptors[i].GameEntityGUID);
                writer.Write((short)DistrictDescriptors[i].DistrictType);
                writer.Write(DistrictDescriptors[i].WorldPosition.Row);
                writer.Write(DistrictDescriptors[i].WorldPosition.Column);
                writer.Write(DistrictDescriptors[i].TerrainTypeName != null ? DistrictDescriptors[i].TerrainTypeName.ToString() : string.Empty);
                writer.Write(DistrictDescriptors[i].AnomalyTypeName != null ? DistrictDescriptors[i].AnomalyTypeName.ToString() : string.Empty);
                writer.Write(DistrictDescriptors[i].BiomeTypeName != null ? DistrictDescriptors[i].BiomeTypeName.ToString() : string.Empty);
                writer.Write(DistrictDescriptors[i].RiverTypeName != null ? DistrictDescriptors[i].RiverTypeName.ToString() : string.Empty);
            }
        }

        if (FreeCityImprovements == null)
            writer.Write((short)0);
        else
        {
            writer.Write((short)FreeCityImprovements.Count);
            for (int i = 0; i < FreeCityImprovements.Count; i++)
            {
                writer.Write((ulong)FreeCityImprovements[i].GameEntityGUID);
                writer.Write(FreeCityImprovements[i].FreeCityImprovementName.ToString());
            }
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
        this.ArmyActionName = (StaticString)reader.ReadString();
        this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.DistrictEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MilitiaEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TerrainTypeName = (StaticString)reader.ReadString();
        this.AnomalyTypeName = (StaticString)reader.ReadString();
        this.BiomeTypeName = (StaticString)reader.ReadString();
        this.RiverTypeName = (StaticString)reader.ReadString();

        SettlerGUID = (GameEntityGUID)reader.ReadUInt64();

        short itemCount = reader.ReadInt16();
        // A count of zero gives an empty array rather than null.
        DistrictDescriptors = new OrderCreateCity.DistrictDescriptor[itemCount];
        for (int i = 0; i < DistrictDescriptors.Length; i++)
        {
            DistrictDescriptors[i].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
            DistrictDescriptors[i].DistrictType = (DistrictType)reader.ReadInt16();
            int row = reader.ReadInt16();
            int col = reader.ReadInt16();
            DistrictDescriptors[i].WorldPosition = new WorldPosition(row, col);
            DistrictDescriptors[i].TerrainTypeName = (StaticString)reader.ReadString();
            DistrictDescriptors[i].AnomalyTypeName = (StaticString)reader.ReadString();
            DistrictDescriptors[i].BiomeTypeName = (StaticString)reader.ReadString();
            DistrictDescriptors[i].RiverTypeName = (StaticString)reader.ReadString();
        }

        // A new list is built each time, replacing any list the order held before.
        int freeImprovementCount = reader.ReadInt16();
        this.FreeCityImprovements = new List<OrderCreateCity.FreeCityImprovement>();
        for (int iFreeImprovement = 0; iFreeImprovement < freeImprovementCount; iFreeImprovement++)
        {
            OrderCreateCity.FreeCityImprovement associatedFreeImprovement;
            associatedFreeImprovement = new OrderCreateCity.FreeCityImprovement();
            associatedFreeImprovement.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
            associatedFreeImprovement.FreeCityImprovementName = (StaticString)reader.ReadString();
            this.FreeCityImprovements.Add(associatedFreeImprovement);
        }
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", empire: {0}, settler guid: {1:X8}, city guid: {2:X8}", EmpireIndex, SettlerGUID, CityGUID);
    }
}
