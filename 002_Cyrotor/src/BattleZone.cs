/*
 * Keeps a set of hex world positions as a battle area and maps them between three frames: world
 * tiles, positions relative to CenterWorldPosition and Forward, and zero-based grid indices offset
 * by the MinRow/MinColumn bounds. AddWorldPosition converts each new tile to the relative frame
 * and widens the bounds. Whenever the grid's size changes, it rebuilds the byte grid so that
 * IsGridPositionAvailable lookups stay aligned. The list of world positions drives membership and
 * serialization, while the grid gives constant-time availability checks. CenterWorldPosition and
 * Forward must be set before tiles are added, because every conversion depends on them.
 */
using Cyrotor;
using Cyrotor.Utilities.Maps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class BattleZone : IPathfindingArea, IBattleZone, IWorldArea
{
    #region Fields
    /// <summary>
    /// One byte per grid cell, 1 for an available tile and 0 otherwise, sized Width by Height. It
    /// is null until a derived class or the first AddWorldPosition allocates it.
    /// </summary>
    protected GridMap<byte> availableTiles;
    /// <summary>
    /// Every tile that was added, in world coordinates. GetWorldPositions hands out this list
    /// itself, so callers see later additions and removals.
    /// </summary>
    protected List<WorldPosition> availableWorldPositions = new List<WorldPosition>();
    private WorldParameters worldParameters;
    #endregion

    #region Constructors
    public BattleZone(WorldParameters worldParameters)
    {
        this.worldParameters = worldParameters;
        this.availableTiles = null;
    }
    #endregion

    #region Implementation of IBattleZone
    public int AvailablePositionCount
    {
        get
        {
            return this.availableWorldPositions.Count;
        }
    }
    public WorldPosition CenterWorldPosition { get; set; }
    public WorldOrientation Forward { get; set; }
    /// <summary>
    /// This is the relative position of grid cell (0,0), that is, the lowest row and column bounds.
    /// Grid equals relative minus this: with MinRow -2 and MinColumn -3, relative (0,0) is grid
    /// (2,3).
    /// </summary>
    public WorldPosition CenterGridPosition
    {
        get
        {
            return new WorldPosition(MinRow, MinColumn);
        }
    }
    public int MinRow { get; set; }
    public int MaxRow { get; set; }
    public int MinColumn { get; set; }
    public int MaxColumn { get; set; }
    /// <summary>
    /// Bounds are inclusive, so columns -3 through 3 give a width of 7.
    /// </summary>
    public int Width
    {
        get
        {
            return (this.MaxColumn - this.MinColumn) + 1;
        }
    }
    public int Height
    {
        get
        {
            return (this.MaxRow - this.MinRow) + 1;
        }
    }
    /// <summary>
    /// Bounds only ever grow here, so any tile outside the current box changes Width or Height and
    /// triggers the rebuild below. The list is not checked for duplicates; BattleZone_Battle
    /// filters them before calling.
    /// </summary>
    public void AddWorldPosition(WorldPosition worldPosition)
    {
        WorldPosition relativePosition = this.ConvertFromWorldToRelativePosition(worldPosition);

        if (relativePosition.Row > this.MaxRow)
        {
            this.MaxRow = relativePosition.Row;
        }
        if (relativePosition.Row < this.MinRow)
        {
            this.MinRow = relativePosition.Row;
        }
        if (relativePosition.Column > this.MaxColumn)
        {
            this.MaxColumn = relativePosition.Column;
        }
        if (relativePosition.Column < this.MinColumn)
        {
            this.MinColumn = relativePosition.Column;
        }

        // Once the box has grown, every grid offset shifts. A new grid is allocated and each
        // listed tile is re-marked at its new index; tiles removed earlier are no longer listed
        // and stay 0.
        if (this.availableTiles == null || this.Width != this.availableTiles.Width || this.Height != this.availableTiles.Height)
        {
            this.availableTiles = new GridMap<byte>(new StaticString("BattleZone"), this.Width, this.Height, null);
            for (int i = 0; i < this.availableWorldPositions.Count; i++)
            {
                WorldPosition relative = this.ConvertFromWorldToRelativePosition(this.availableWorldPositions[i]);
                this.availableTiles.SetValue(this.ConvertFromRelativeToGridPosition(relative), 1);
            }
            relativePosition = this.ConvertFromWorldToRelativePosition(worldPosition);
        }

        this.availableTiles.SetValue(this.ConvertFromRelativeToGridPosition(relativePosition), 1);
        this.availableWorldPositions.Add(worldPosition);
    }
    public bool Contains(WorldPosition worldPosition)
    {
        return this.availableWorldPositions.Contains(worldPosition);
    }
    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        return this.availableWorldPositions.Contains(positionInWorldReference);
    }
    /// <summary>
    /// Adds back the MinRow/MinColumn offset; this is the inverse of
    /// ConvertFromRelativeToGridPosition.
    /// </summary>
    public WorldPosition ConvertFromGridToRelativePosition(WorldPosition gridPosition)
    {
        return (gridPosition + this.CenterGridPosition);
    }
    public WorldPosition ConvertFromGridToWorldPosition(WorldPosition gridPosition)
    {
        return this.ConvertFromRelativeToWorldPosition(this.ConvertFromGridToRelativePosition(gridPosition));
    }
    public WorldPosition ConvertFromRelativeToGridPosition(WorldPosition relativePosition)
    {
        return (relativePosition - this.CenterGridPosition);
    }
    /// <summary>
    /// Walks the hex grid from the center. It first takes |Column| steps along Forward, or along
    /// Forward rotated by 3 when Column is negative. It then takes |Row| steps, alternating between
    /// Forward rotated by 2 and by 1, with both negated for negative rows. Row 3 steps Rotate(2),
    /// Rotate(1), Rotate(2); Row -2 steps Rotate(-2), Rotate(-1).
    /// </summary>
    public WorldPosition ConvertFromRelativeToWorldPosition(WorldPosition relativePosition)
    {
        WorldPosition origin = this.CenterWorldPosition;
        WorldOrientation orientation = this.Forward;
        if (relativePosition.Column < 0)
        {
            orientation = orientation.Rotate(3);
        }
        origin = WorldPosition.GetNeighbourTile(origin, orientation, Mathf.Abs(relativePosition.Column));

        int rotationSign = 1;
        if (relativePosition.Row < 0)
        {
            rotationSign = -1;
        }
        for (int i = 0; i < Mathf.Abs(relativePosition.Row); i++)
        {
            if (i % 2 == 0)
            {
                origin = WorldPosition.GetNeighbourTile(origin, this.Forward.Rotate(2 * rotationSign), 1);
            }
            else
            {
                origin = WorldPosition.GetNeighbourTile(origin, this.Forward.Rotate(rotationSign), 1);
            }
        }

        // The walk can cross a wrap edge or leave the map, so the result is normalised against the
        // world parameters; callers check IsValid afterwards.
        return WorldPosition.GetValidPosition(origin, this.worldParameters);
    }
    public WorldPosition ConvertFromWorldToGridPosition(WorldPosition worldPosition)
    {
        return this.ConvertFromRelativeToGridPosition(this.ConvertFromWorldToRelativePosition(worldPosition));
    }
    /// <summary>
    /// Gets the relative position by inverse transform, then checks it with the forward walk of
    /// ConvertFromRelativeToWorldPosition. If the round trip misses the input, the columns one to
    /// the left and right are tried in turn; if none match, WorldPosition.Invalid is returned.
    /// </summary>
    public WorldPosition ConvertFromWorldToRelativePosition(WorldPosition worldPosition)
    {
        WorldTransform transform = new WorldTransform(this.CenterWorldPosition, this.Forward);
        WorldPosition relativePosition;
        WorldPosition unwrappedPosition = worldPosition;
        // On a cyclic world the column is unwrapped to the copy nearest the center before the
        // transform. With 100 columns and the center at column 2, column 98 has an offset of 96,
        // which exceeds 50, so it becomes column -2.
        if (this.worldParameters.IsCyclicWorld)
        {
            int columnOffset = worldPosition.Column - this.CenterWorldPosition.Column;
            if (columnOffset > (this.worldParameters.Columns / 2))
            {
                unwrappedPosition.Column = (short)(worldPosition.Column - this.worldParameters.Columns);
            }
            else if (columnOffset < (-this.worldParameters.Columns / 2))
            {
                unwrappedPosition.Column = (short)(worldPosition.Column + this.worldParameters.Columns);
            }
        }
        relativePosition = transform.WorldToLocal(unwrappedPosition);
        WorldPosition roundTripPosition = this.ConvertFromRelativeToWorldPosition(relativePosition);
        // Compared with the original input, not the unwrapped one, because the forward walk
        // re-wraps through GetValidPosition.
        if (roundTripPosition == worldPosition)
        {
            return relativePosition;
        }

        roundTripPosition = this.ConvertFromRelativeToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column - 1));
        if (roundTripPosition == worldPosition)
        {
            return new WorldPosition(relativePosition.Row, relativePosition.Column - 1);
        }
        roundTripPosition = this.ConvertFromRelativeToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column + 1));
        if (roundTripPosition == worldPosition)
        {
            return new WorldPosition(relativePosition.Row, relativePosition.Column + 1);
        }
        return WorldPosition.Invalid;
    }
    public IEnumerable<WorldPosition> GetWorldPositions()
    {
        return availableWorldPositions;
    }
    public bool IsWorldPositionAvailable(WorldPosition worldPosition)
    {
        if (worldPosition.IsValid == false)
        {
            return false;
        }
        WorldPosition relativePosition = this.ConvertFromWorldToRelativePosition(worldPosition);
        return this.IsGridPositionAvailable(this.ConvertFromRelativeToGridPosition(relativePosition));
    }
    /// <summary>
    /// Out-of-range indices, including negative ones, report unavailable instead of reaching the
    /// grid.
    /// </summary>
    public bool IsGridPositionAvailable(WorldPosition gridPosition)
    {
        if (gridPosition.Row < 0 || gridPosition.Row >= this.Height || gridPosition.Column < 0 || gridPosition.Column >= this.Width)
        {
            return false;
        }
        return this.availableTiles.GetValue(gridPosition) > 0;
    }
    /// <summary>
    /// Layout: four Int32 bounds in the order MaxColumn, MinColumn, MaxRow, MinRow, then an Int32
    /// count, then Row and Column for each tile. Unpack reads in the same order.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.MaxColumn);
        writer.Write(this.MinColumn);
        writer.Write(this.MaxRow);
        writer.Write(this.MinRow);
        writer.Write(this.availableWorldPositions.Count);
        for (int i = 0; i < this.availableWorldPositions.Count; i++)
        {
            writer.Write(this.availableWorldPositions[i].Row);
            writer.Write(this.availableWorldPositions[i].Column);
        }
    }
    /// <summary>
    /// Only the grid cell is cleared; the bounds and the grid size do not shrink.
    /// </summary>
    public void RemoveWorldPosition(WorldPosition worldPosition)
    {
        if (this.availableWorldPositions.Remove(worldPosition))
        {
            WorldPosition relativePosition = this.ConvertFromWorldToRelativePosition(worldPosition);
            this.availableTiles.SetValue(this.ConvertFromRelativeToGridPosition(relativePosition), 0);
        }
    }
    /// <summary>
    /// Bounds are restored first so the grid is sized before tiles are replayed through
    /// AddWorldPosition, which marks each cell and can still widen the box. Row and Column are read
    /// back as Int16 values.
    /// </summary>
    public void Unpack(BinaryReader reader)
    {
        this.MaxColumn = reader.ReadInt32();
        this.MinColumn = reader.ReadInt32();
        this.MaxRow = reader.ReadInt32();
        this.MinRow = reader.ReadInt32();
        this.availableTiles = new GridMap<byte>(new StaticString("BattleZone"), this.Width, this.Height, null);

        short row;
        short column;
        int tileCount = reader.ReadInt32();
        for (int i = 0; i < tileCount; i++)
        {
            row = reader.ReadInt16();
            column = reader.ReadInt16();
            this.AddWorldPosition(new WorldPosition(row, column));
        }
    }
    #endregion
    #region Implementation of IWorldArea
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        return this.GetWorldPositions().ToArray();
    }
    #endregion
    #region Implementation of IPathfindingArea
    public WorldPosition[] GetVirtualWorldPositions()
    {
        return this.GetWorldPositions().ToArray();
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        return false;
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        return false;
    }
    #endregion
}
