/*
 * Describes a request to spawn several armies for one empire at a list of map positions. Besides
 * the positions it carries unit design names, army and unit tags, a unit level, a quest behaviour
 * and a per-frame cap, and it serializes all of it to and from a binary stream. Three constructors
 * fill progressively more of these fields, and whatever a constructor leaves unset stays null or
 * default. Array properties never hand out null: a null backing field reads as a fresh empty
 * array, which lets Pack loop over every array without checks. Pack and Unpack must keep the same
 * field order, because the stream carries no field markers.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderSpawnArmies : Order
{
    /// <summary>
    /// Shortest form: army and unit tags stay null and read back as empty, UnitsLevel is 0, and
    /// ArmiesBehaviour holds the enum's default value, whose name Pack still writes.
    /// </summary>
    public OrderSpawnArmies(int empireIndex, WorldPosition[] worldPositions, StaticString[] unitDesignsNames, int maxArmiesPerFrame)
        : base(empireIndex)
    {
        this.WorldPositions = worldPositions;

        // A null name array leaves the descriptor field null, so UnitDescriptors then reads as
        // empty. Each built descriptor gets only its design name, and UnitDesignModel keeps its
        // default until Unpack fills it.
        if (unitDesignsNames != null)
        {
            this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[unitDesignsNames.Length];
            for (int i = 0; i < this.UnitDescriptors.Length; i++)
            {
                this.UnitDescriptors[i].UnitDesignName = unitDesignsNames[i];
            }
        }

        this.MaxArmiesPerFrame = maxArmiesPerFrame;
    }

    /// <summary>
    /// Same as the first constructor, plus the two tag arrays, which are kept by reference as
    /// given.
    /// </summary>
    public OrderSpawnArmies(int empireIndex, WorldPosition[] worldPositions, StaticString[] unitDesignsNames, int maxArmiesPerFrame, StaticString[] armyTags, StaticString[] unitsTags)
        : base(empireIndex)
    {
        this.WorldPositions = worldPositions;

        if (unitDesignsNames != null)
        {
            this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[unitDesignsNames.Length];
            for (int i = 0; i < this.UnitDescriptors.Length; i++)
            {
                this.UnitDescriptors[i].UnitDesignName = unitDesignsNames[i];
            }
        }

        this.MaxArmiesPerFrame = maxArmiesPerFrame;
        this.ArmyTags = armyTags;
        this.UnitsTags = unitsTags;
    }

    /// <summary>
    /// Full form, adding the unit level and the quest behaviour. The design-name loop appears in
    /// all three constructors, so a change to how descriptors are built has to be made in each of
    /// them.
    /// </summary>
    public OrderSpawnArmies(int empireIndex, WorldPosition[] worldPositions, StaticString[] unitDesignsNames, int maxArmiesPerFrame, StaticString[] armyTags, StaticString[] unitsTags, int unitsLevel, QuestArmyObjective.QuestBehaviourType armiesBehaviour)
       : base(empireIndex)
    {
        this.WorldPositions = worldPositions;

        if (unitDesignsNames != null)
        {
            this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[unitDesignsNames.Length];
            for (int i = 0; i < this.UnitDescriptors.Length; i++)
            {
                this.UnitDescriptors[i].UnitDesignName = unitDesignsNames[i];
            }
        }

        this.MaxArmiesPerFrame = maxArmiesPerFrame;
        this.ArmyTags = armyTags;
        this.UnitsTags = unitsTags;
        this.UnitsLevel = unitsLevel;
        this.ArmiesBehaviour = armiesBehaviour;
    }

    public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSpawnArmies";

    public override StaticString Path
    {
        get { return OrderSpawnArmies.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Callback)]
    public GameEntityGUID[] ArmiesGUIDs
    {
        // While no GUIDs are set this returns a new zero-length array instead of null. Anything
        // written into that returned array is lost, because it is not stored back into the field.
        get
        {
            if (this.armiesGUIDs != null)
            { return this.armiesGUIDs; }
            return new GameEntityGUID[0];
        }
        set { this.armiesGUIDs = value; }
    }
    private GameEntityGUID[] armiesGUIDs;

    [Order.Flow(Order.Control.Callback)]
    public GameEntityGUID[] UnitsGUIDs
    {
        get
        {
            if (this.unitsGUIDs != null)
            { return this.unitsGUIDs; }
            return new GameEntityGUID[0];
        }
        set { this.unitsGUIDs = value; }
    }
    private GameEntityGUID[] unitsGUIDs;

    [Order.Flow(Order.Control.Mandatory)]
    public WorldPosition[] WorldPositions
    {
        get
        {
            if (this.worldPositions != null)
            { return this.worldPositions; }
            return new WorldPosition[0];
        }
        set { this.worldPositions = value; }
    }
    private WorldPosition[] worldPositions;

    [Order.Flow(Order.Control.Parameter)]
    public DepartmentOfDefense.UnitDescriptor[] UnitDescriptors
    {
        get
        {
            if (this.unitDescriptors != null)
            { return this.unitDescriptors; }
            return new DepartmentOfDefense.UnitDescriptor[0];
        }
        set { this.unitDescriptors = value; }
    }
    private DepartmentOfDefense.UnitDescriptor[] unitDescriptors;

    [Order.Flow(Order.Control.Mandatory)]
    public int MaxArmiesPerFrame { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public StaticString[] ArmyTags
    {
        get
        {
            if (this.armyTags != null)
            { return this.armyTags; }
            return new StaticString[0];
        }
        set { this.armyTags = value; }
    }
    private StaticString[] armyTags;

    [Order.Flow(Order.Control.Mandatory)]
    public StaticString[] UnitsTags
    {
        get
        {
            if (this.unitTags != null)
            { return this.unitTags; }
            return new StaticString[0];
        }
        set { this.unitTags = value; }
    }
    private StaticString[] unitTags;

    [Order.Flow(Order.Control.Mandatory)]
    public int UnitsLevel { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public QuestArmyObjective.QuestBehaviourType ArmiesBehaviour {get; set;}

    /// <summary>
    /// Wire layout: army GUIDs, unit GUIDs, positions as row then column, descriptors as name then
    /// model, army tags, unit tags, then the cap, the level and the behaviour name. Every array is
    /// preceded by its length.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Counts are written as 16-bit values, so each array's length must fit in a short for
        // Unpack to read it back.
        writer.Write((short)this.ArmiesGUIDs.Length);
        for (int i = 0; i < this.ArmiesGUIDs.Length; i++)
        {
            writer.Write((UInt64)this.ArmiesGUIDs[i]);
        }
        writer.Write((short)this.UnitsGUIDs.Length);
        for (int i = 0; i < this.UnitsGUIDs.Length; i++)
        {
            writer.Write((UInt64)this.UnitsGUIDs[i]);
        }
        writer.Write((short)this.WorldPositions.Length);
        for (int i = 0; i < this.WorldPositions.Length; i++)
        {
            writer.Write(this.WorldPositions[i].Row);
            writer.Write(this.WorldPositions[i].Column);
        }
        writer.Write((short)this.UnitDescriptors.Length);
        for (int i = 0; i < this.UnitDescriptors.Length; i++)
        {
            writer.Write((string)this.UnitDescriptors[i].UnitDesignName);
            writer.Write(this.UnitDescriptors[i].UnitDesignModel);
        }
        writer.Write((short)this.ArmyTags.Length);
        for (int i = 0; i < this.ArmyTags.Length; i++)
        {
            writer.Write((string)this.ArmyTags[i]);
        }
        writer.Write((short)this.UnitsTags.Length);
        for (int i = 0; i < this.UnitsTags.Length; i++)
        {
            writer.Write((string)this.UnitsTags[i]);
        }
        // Both ints are narrowed to 16 bits, so only values from -32768 to 32767 come back
        // unchanged. For example, 40000 is read back as -25536. Unpack widens them back to int.
        writer.Write((short)this.MaxArmiesPerFrame);
        writer.Write((short)this.UnitsLevel);
        // The behaviour is sent as its enum member name rather than its number. Reordering enum
        // members therefore keeps packed data readable, but renaming a member does not.
        writer.Write(this.ArmiesBehaviour.ToString());
    }

    public override void Unpack(BinaryReader reader)
    {
        // Base fields come first, mirroring Pack. Each length read here sizes the array before its
        // elements are read.
        base.Unpack(reader);
        Int16 length = reader.ReadInt16();
        this.ArmiesGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < this.ArmiesGUIDs.Length; i++)
        {
            this.ArmiesGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }
        length = reader.ReadInt16();
        this.UnitsGUIDs = new GameEntityGUID[length];
        for (int i = 0; i < length; i++)
        {
            this.UnitsGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }
        length = reader.ReadInt16();
        this.WorldPositions = new WorldPosition[length];
        for (int i = 0; i < this.WorldPositions.Length; i++)
        {
            // Each position is read as two Int16 values, row then column, in the same order Pack
            // writes them.
            Int16 row = reader.ReadInt16();
            Int16 column = reader.ReadInt16();
            this.WorldPositions[i] = new WorldPosition(row, column);
        }
        length = reader.ReadInt16();
        this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[length];
        for (int i = 0; i < this.UnitDescriptors.Length; i++)
        {
            this.UnitDescriptors[i].UnitDesignName = (StaticString)reader.ReadString();
            this.UnitDescriptors[i].UnitDesignModel = reader.ReadUInt32();
        }
        length = reader.ReadInt16();
        this.ArmyTags = new StaticString[length];
        for (int i = 0; i < this.ArmyTags.Length; i++)
        {
            this.ArmyTags[i] = (StaticString)reader.ReadString();
        }
        length = reader.ReadInt16();
        this.UnitsTags = new StaticString[length];
        for (int i = 0; i < this.UnitsTags.Length; i++)
        {
            this.UnitsTags[i] = (StaticString)reader.ReadString();
        }
        this.MaxArmiesPerFrame = reader.ReadInt16();
        this.UnitsLevel = reader.ReadInt16();
        // Enum.Parse matches the name Pack wrote. An unknown name throws ArgumentException and the
        // order cannot be unpacked.
        this.ArmiesBehaviour = (QuestArmyObjective.QuestBehaviourType)Enum.Parse(typeof(QuestArmyObjective.QuestBehaviourType), reader.ReadString());
    }
}
