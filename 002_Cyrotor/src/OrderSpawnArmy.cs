/*
 * Describes a request to spawn one army for an empire. It holds candidate positions, a validated
 * position that starts as WorldPosition.Invalid, unit descriptors, level, experience, four spawn
 * flags and two tag arrays, and serializes them to a binary stream. Every constructor chains down
 * to the empire-only one, which gives each field a known value before the richer overloads
 * override some of them. Single-position overloads wrap the position in a one-element array and
 * defer to the matching array form.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderSpawnArmy : Order
{
    /// <summary>
    /// HaveActionPointOnSpawn is not set here, so it starts false. Arrays start empty rather than
    /// null because Pack reads their Length with no null check.
    /// </summary>
    public OrderSpawnArmy(int empireIndex) : base(empireIndex)
    {
        this.GameEntityGUID = GameEntityGUID.Zero;
        this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[0];
        this.Level = 0;
        this.XP = 0;
        this.OnlyDefaultUnitDesign = false;
        this.CanMoveOnSpawn = true;
        this.IsFromGlobalQuest = false;
        this.WantedWorldPositions = new WorldPosition[0];
        this.ValidatedWorldPosition = WorldPosition.Invalid;
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition[] worldPosition) : this(empireIndex)
    {
        // Replaces the empty default with the caller's array as is.
        this.WantedWorldPositions = worldPosition;
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition) : this(empireIndex, new WorldPosition[] { worldPosition })
    {
    }

    /// <summary>
    /// With params, a call that passes no design names yields a zero-length array and so zero
    /// descriptors. Only an explicit null keeps the empty array from the base constructor. Each
    /// descriptor gets a zero GUID and its design name.
    /// </summary>
    public OrderSpawnArmy(int empireIndex, WorldPosition[] worldPositions, params StaticString[] unitDesignsByName) : this(empireIndex, worldPositions)
    {
        if (unitDesignsByName != null)
        {
            this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[unitDesignsByName.Length];
            for (int i = 0; i < this.UnitDescriptors.Length; i++)
            {
                this.UnitDescriptors[i].GameEntityGUID = GameEntityGUID.Zero;
                this.UnitDescriptors[i].UnitDesignName = unitDesignsByName[i];
            }
        }
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, params StaticString[] unitDesignsByName) : this(empireIndex, new WorldPosition[] { worldPosition }, unitDesignsByName)
    {
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition[] worldPositions, bool canMoveOnSpawn, StaticString[] armyTags, StaticString[] unitsTags, params StaticString[] unitDesignsByName)
        : this(empireIndex, worldPositions, unitDesignsByName)
    {
        this.CanMoveOnSpawn = canMoveOnSpawn;
        this.ArmyTags = armyTags;
        this.UnitsTags = unitsTags;
    }

    /// <summary>
    /// Wraps the single position and forwards the move flag, the tags and the design names to the
    /// array overload.
    /// </summary>
    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, bool canMoveOnSpawn, bool isWildling, StaticString[] armyTags, StaticString[] unitsTags, params StaticString[] unitDesignsByName)
        : this(empireIndex, new WorldPosition[] { worldPosition }, canMoveOnSpawn, armyTags, unitsTags, unitDesignsByName)
    {
    }

    /// <summary>
    /// Sets level and the four flags after the descriptor overload has run, so these values replace
    /// the defaults from the empire-only constructor.
    /// </summary>
    public OrderSpawnArmy(int empireIndex, WorldPosition[] worldPositions, int level, bool onlyDefaultUnitDesign, bool canMoveOnSpawn, bool haveActionPoint, bool isFromGlobalQuest, params StaticString[] unitDesignsByName)
        : this(empireIndex, worldPositions, unitDesignsByName)
    {
        this.Level = level;
        this.OnlyDefaultUnitDesign = onlyDefaultUnitDesign;
        this.CanMoveOnSpawn = canMoveOnSpawn;
        this.HaveActionPointOnSpawn = haveActionPoint;
        this.IsFromGlobalQuest = isFromGlobalQuest;
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, int level, bool onlyDefaultUnitDesign, bool canMoveOnSpawn, bool haveActionPoint, bool isFromGlobalQuest, params StaticString[] unitDesignsByName)
        : this(empireIndex, new WorldPosition[] { worldPosition }, level, onlyDefaultUnitDesign, canMoveOnSpawn, haveActionPoint, isFromGlobalQuest, unitDesignsByName)
    {
    }

    /// <summary>
    /// Through the chain this fixes OnlyDefaultUnitDesign false, CanMoveOnSpawn true,
    /// HaveActionPointOnSpawn true and IsFromGlobalQuest false. XP is the only value set after
    /// chaining.
    /// </summary>
    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, int level, int xp, params StaticString[] unitDesignsByName)
        :this(empireIndex, worldPosition, level, false, true, true, false, unitDesignsByName)
    {
        this.XP = xp;
    }

    public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSpawnArmy";

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Callback)]
    public GameEntityGUID GameEntityGUID { get; set; }
    [Order.Flow(Order.Control.Parameter)]
    public DepartmentOfDefense.UnitDescriptor[] UnitDescriptors { get; set; }
    /// <summary>
    /// Unlike the tag arrays this has no null fallback, so it must stay non-null for Pack to read
    /// its Length.
    /// </summary>
    [Order.Flow(Order.Control.Mandatory)]
    public WorldPosition[] WantedWorldPositions { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public WorldPosition ValidatedWorldPosition { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public int Level { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public int XP { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public bool OnlyDefaultUnitDesign { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public bool CanMoveOnSpawn { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public bool HaveActionPointOnSpawn { get; set; }
    [Order.Flow(Order.Control.Mandatory)]
    public bool IsFromGlobalQuest { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public StaticString[] ArmyTags
    {
        // A null tag array reads as a new empty array, so Pack and callers never get null here.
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

    /// <summary>
    /// Wire order: id, wanted positions, descriptors, level, xp, four flags, army tags, unit tags,
    /// then validated position last. Unpack has to read in exactly this order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The entity GUID follows the base fields directly, as a 64-bit value.
        writer.Write((UInt64)this.GameEntityGUID);
        writer.Write((Int16)this.WantedWorldPositions.Length);
        for (int i = 0; i < this.WantedWorldPositions.Length; i++)
        {
            writer.Write(this.WantedWorldPositions[i].Row);
            writer.Write(this.WantedWorldPositions[i].Column);
        }
        writer.Write((Int16)this.UnitDescriptors.Length);
        for (int i = 0; i < this.UnitDescriptors.Length; i++)
        {
            // Unlike OrderSpawnArmies, each descriptor here also carries its GUID ahead of the
            // name and model.
            writer.Write((UInt64)this.UnitDescriptors[i].GameEntityGUID);
            writer.Write((string)this.UnitDescriptors[i].UnitDesignName);
            writer.Write(this.UnitDescriptors[i].UnitDesignModel);
        }
        // Level and XP are written as full 32-bit ints and each flag as one byte, so nothing here
        // is narrowed the way the counts are.
        writer.Write(this.Level);
        writer.Write(this.XP);
        writer.Write(this.OnlyDefaultUnitDesign);
        writer.Write(this.CanMoveOnSpawn);
        writer.Write(this.HaveActionPointOnSpawn);
        writer.Write(this.IsFromGlobalQuest);

        // Tag counts are Int16, like the other counts, so each tag array's length must fit in a
        // short.
        writer.Write((Int16)this.ArmyTags.Length);
        for (int i = 0; i < this.ArmyTags.Length; i++)
        {
            writer.Write((string)this.ArmyTags[i]);
        }
        writer.Write((Int16)this.UnitsTags.Length);
        for (int i = 0; i < this.UnitsTags.Length; i++)
        {
            writer.Write((string)this.UnitsTags[i]);
        }

        // The validated position is a single value, so it goes out as row and column with no
        // count.
        writer.Write(this.ValidatedWorldPosition.Row);
        writer.Write(this.ValidatedWorldPosition.Column);
    }

    public override string ToString()
    {
        // Appends the empire index, the GUID with the X8 format string, and the level to the base
        // description.
        return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, level: {2}", this.EmpireIndex, this.GameEntityGUID, this.Level);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Reads in exactly the order Pack writes, starting with the GUID straight after the base
        // fields.
        this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        Int16 length = reader.ReadInt16();
        this.WantedWorldPositions = new WorldPosition[length];
        for (int i = 0; i < length; i++)
        {
            Int16 row = reader.ReadInt16();
            Int16 column = reader.ReadInt16();
            this.WantedWorldPositions[i] = new WorldPosition(row, column);
        }
        length = reader.ReadInt16();
        this.UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[length];
        for (int i = 0; i < length; i++)
        {
            // Descriptor fields are read as GUID, name, model, mirroring Pack.
            this.UnitDescriptors[i].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
            this.UnitDescriptors[i].UnitDesignName = (StaticString)reader.ReadString();
            this.UnitDescriptors[i].UnitDesignModel = reader.ReadUInt32();
        }
        // Int32 reads match the int writes of Level and XP, and the four booleans follow in the
        // same order as in Pack.
        this.Level = reader.ReadInt32();
        this.XP = reader.ReadInt32();
        this.OnlyDefaultUnitDesign = reader.ReadBoolean();
        this.CanMoveOnSpawn = reader.ReadBoolean();
        this.HaveActionPointOnSpawn = reader.ReadBoolean();
        this.IsFromGlobalQuest = reader.ReadBoolean();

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

        // The validated position is the last two Int16 values in the stream. Reading it any
        // earlier would misread every field between.
        Int16 row_ = reader.ReadInt16();
        Int16 column_ = reader.ReadInt16();
        this.ValidatedWorldPosition = new WorldPosition(row_, column_);
    }
}
