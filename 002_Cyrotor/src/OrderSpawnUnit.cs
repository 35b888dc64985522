/*
 * Describes a request to create one unit of a named design for an empire, with a destination
 * garrison GUID, a level and two flags. It serializes these six fields to a binary stream in one
 * fixed order that Pack and Unpack share.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderSpawnUnit : Order
{
    /// <summary>
    /// Defaults are zero GUIDs, an empty design name, level 0 and no overflow, and
    /// ExperienceRewardAtCreation is left false. The empty name keeps Pack from calling ToString on
    /// null.
    /// </summary>
    public OrderSpawnUnit(int empireIndex) : base(empireIndex)
    {
        UnitGUID = GameEntityGUID.Zero;
        DestinationGarrisonGUID = GameEntityGUID.Zero;
        UnitDesignName = (StaticString)string.Empty;
        Level = 0;
        AllowGarrisonOverflow = false;
    }

    /// <summary>
    /// UnitGUID starts as zero in both constructors, and the caller supplies only the destination
    /// garrison GUID.
    /// </summary>
    public OrderSpawnUnit(int empireIndex, int level, 
        bool experienceRewardAtCreation, StaticString unitDesignName, 
        GameEntityGUID garrisonGUID, bool allowGarrisonOverflow = false) : base(empireIndex)
    {
        UnitGUID = GameEntityGUID.Zero;
        DestinationGarrisonGUID = garrisonGUID;
        UnitDesignName = unitDesignName;
        Level = level;
        ExperienceRewardAtCreation = experienceRewardAtCreation;
        AllowGarrisonOverflow = allowGarrisonOverflow;
    }

    public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSpawnUnit";

    public override StaticString Path { get { return OrderSpawnUnit.AuthenticationPath; } }

    [Order.Flow(Order.Control.Callback)]
    public GameEntityGUID UnitGUID { get; set; }

    [Order.Flow(Order.Control.Callback)]
    public GameEntityGUID DestinationGarrisonGUID { get; set; } 

    [Order.Flow(Order.Control.Callback)]
    public int Level { get; set; }

    [Order.Flow(Order.Control.Callback)]
    public bool ExperienceRewardAtCreation { get; set; }

    [Order.Flow(Order.Control.Callback)]
    public bool AllowGarrisonOverflow { get; set; }

    [Order.Flow(Order.Control.Parameter)]
    public StaticString UnitDesignName { get; set; }

    /// <summary>
    /// Layout: unit GUID, garrison GUID, level as Int32, reward flag, design name as string,
    /// overflow flag. Unpack reads the same sequence.
    /// </summary>
    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)UnitGUID);
        writer.Write((UInt64)DestinationGarrisonGUID);
        writer.Write(Level);
        writer.Write(ExperienceRewardAtCreation);
        // UnitDesignName must be non-null here because ToString is called on it directly.
        writer.Write(UnitDesignName.ToString());
        writer.Write(AllowGarrisonOverflow);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        DestinationGarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
        Level = reader.ReadInt32();
        ExperienceRewardAtCreation = reader.ReadBoolean();
        UnitDesignName = (StaticString)reader.ReadString();
        AllowGarrisonOverflow = reader.ReadBoolean();
    }
}
