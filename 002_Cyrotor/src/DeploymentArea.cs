/*
 * Holds a set of hex tiles placed relative to a centre and a forward direction, together with the
 * row and column bounds of those tiles in that local frame. Tiles come either from Initialize,
 * which fills a block behind the centre, or one by one through AddWorldPosition and Unpack. Those
 * two convert each tile to local coordinates and widen the bounds. RelativePositionToWorldPosition
 * and WorldPositionToRelativePosition translate between the frames using the same zigzag row
 * stepping as Initialize, so a local (row, column) pair names the tile Initialize placed there.
 * Pack and Unpack serialise the tile list as row and column pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.IO;

public class DeploymentArea : IPathfindingArea, IWorldArea
{
    public WorldPosition Center { get; private set; }
    public WorldOrientation Forward { get; private set; }
    /// <summary>
    /// Bounds of the local frame; they start at zero before any tile is added or Initialize runs.
    /// </summary>
    public int MaxColumn { get; set; }
    public int MaxRow { get; set; }
    public int MinColumn { get; set; }
    public int MinRow { get; set; }
    /// <summary>
    /// Both spans are inclusive: Initialize(1, 2) gives columns -2..0 and rows -1..1, so Depth is 3
    /// and Height is 3.
    /// </summary>
    public int Depth { get { return MaxColumn - MinColumn + 1; } }
    public int Height { get { return MaxRow - MinRow + 1; } }
    public int Count { get { return tiles.Count; } }

    List<WorldPosition> tiles;
    WorldParameters worldParameters;

    public DeploymentArea(WorldPosition center, WorldOrientation forward, WorldParameters worldParameters)
    {
        this.Center = center;
        this.Forward = forward;
        this.worldParameters = worldParameters;
        tiles = new List<WorldPosition>();
    }

    /// <summary>
    /// Add the world position to the area. 
    /// </summary>
    public void AddWorldPosition(WorldPosition worldPosition)
    {
        // No duplicate check is made; the tile is appended even if already present.
        this.tiles.Add(worldPosition);

        // Bounds only grow here; RemoveWorldPosition does not shrink them.
        WorldPosition relPos = WorldPositionToRelativePosition(worldPosition);
        if (relPos.Row > MaxRow)
            MaxRow = relPos.Row;
        if (relPos.Row < MinRow)
            MinRow = relPos.Row;

        if (relPos.Column > MaxColumn)
            MaxColumn = relPos.Column;
        if (relPos.Column < MinColumn)
            MinColumn = relPos.Column;
    }

    /// <summary>
    /// Returns true if the world position is in the area. 
    /// </summary>
    public bool Contains(WorldPosition worldPosition)
    {
        return tiles.Contains(worldPosition);
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        if (tiles == null)
            return false;
        else
            return tiles.Contains(positionInWorldReference);
    }

    /// <summary>
    /// Return true if the other area is contained by the Area
    /// </summary>
    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (tiles == null)
            return false;
        else
            throw new NotImplementedException();
    }
    
    public WorldPosition[] GetWorldPositions()
    {
        if (tiles == null)
        {
            return new WorldPosition[0];
        }
        else { return tiles.ToArray(); }
    }
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        return GetWorldPositions();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Initialize the position 
    /// </summary>
    /// <param name="width">Width in number of tile.</param>
    /// <param name="depth">Depth in number of half-tile.</param>
    public void Initialize(int width, int depth)
    {
        if (width < 0)
            throw new ArgumentOutOfRangeException("width");
        if (depth < 0)
            throw new ArgumentOutOfRangeException("depth");

        // The bounds must be set before the private Initialize runs, since it reads Depth, MaxRow
        // and MinRow to size and fill the block. Columns run from -depth to 0, behind the centre,
        // and rows run from -width to width.
        MaxColumn = 0;
        MaxRow = width;
        MinColumn = -depth;
        MinRow = -width;

        Initialize();
    }

    /// <summary>
    /// Convert a relative position by applying position relative to center of area.
    /// </summary>
    public WorldPosition RelativePositionToWorldPosition(WorldPosition relativePosition)
    {
        WorldPosition tempCenter = Center;
        WorldOrientation tempForward = Forward;

        // Negative columns walk behind the centre, taking |Column| steps in the reversed forward
        // direction.
        if (relativePosition.Column < 0)
            tempForward = tempForward.Rotate(3);

        tempCenter = WorldPosition.GetNeighbourTile(tempCenter, tempForward, Mathf.Abs(relativePosition.Column));
        int sign = 1;
        if (relativePosition.Row < 0)
            sign = -1;

        // Rows step sideways from the column tile, alternating a two-step and a one-step turn of
        // Forward exactly as Initialize does. The sign chooses the side; for row -2 the steps are
        // Rotate(-2), then Rotate(-1).
        for (int i = 0; i < Mathf.Abs(relativePosition.Row); ++i)
        {
            if (i % 2 == 0)
                tempCenter = WorldPosition.GetNeighbourTile(tempCenter, Forward.Rotate(2 * sign), 1);
            else
                tempCenter = WorldPosition.GetNeighbourTile(tempCenter, Forward.Rotate(1 * sign), 1);
        }

        // The result goes through GetValidPosition, so it can be invalid.
        return WorldPosition.GetValidPosition(tempCenter, worldParameters);
    }

    /// <summary>
    /// Remove the world position to the area. 
    /// </summary>
    public void RemoveWorldPosition(WorldPosition worldPosition)
    {
        this.tiles.Remove(worldPosition);
    }

    /// <summary>
    /// Convert a world position in relative position to the center of the area.
    /// </summary>
    public WorldPosition WorldPositionToRelativePosition(WorldPosition worldPosition)
    {
        // The local frame faces along Forward, so tiles behind the centre get negative local
        // columns, matching the negative columns built by Initialize.
        var powerPoint = new WorldTransform(Center, Forward);
        var worldPositionCopy = worldPosition;

        // On a wrapping map, the column is moved by one map width when the tile is more than half
        // a map away, so the transform sees the nearest copy. With 100 columns, centre column 95
        // and tile column 2, the distance is -93, so the column becomes 102.
        if (worldParameters.IsCyclicWorld)
        {
            var distanceC = worldPosition.Column - Center.Column; 

            if (distanceC > worldParameters.Columns / 2)
                worldPositionCopy.Column = (short)(worldPosition.Column - worldParameters.Columns);
            else if (distanceC < -worldParameters.Columns / 2)
                worldPositionCopy.Column = (short)(worldPosition.Column + worldParameters.Columns);
        }

        var relativePosition = powerPoint.WorldToLocal(worldPositionCopy);
        // The local result is checked by converting it back. If that does not give the original
        // tile, the neighbouring local columns are tried before returning Invalid.
        var worldPositionCheck = RelativePositionToWorldPosition(relativePosition);

        // Test if the world to local position is correct.
        if (worldPositionCheck == worldPosition)
            return relativePosition;
        worldPositionCheck = RelativePositionToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column - 1));
        if (worldPositionCheck == worldPosition)
            return new WorldPosition(relativePosition.Row, relativePosition.Column - 1);
        worldPositionCheck = RelativePositionToWorldPosition(new WorldPosition(relativePosition.Row, relativePosition.Column + 1));
        if (worldPositionCheck == worldPosition)
            return new WorldPosition(relativePosition.Row, relativePosition.Column + 1);
        return WorldPosition.Invalid;
    }


    /// <summary>
    /// Determine the given IWorldArea intersects this area.
    /// </summary>
    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Determine the given IWorldArea is adjacent to this area.
    /// </summary>
    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotImplementedException();
    }

    public void Pack(BinaryWriter writer)
    {
        // Layout: an Int32 count, then row and then column for each tile in list order. Row and
        // Column are shorts, so each tile takes four bytes and Unpack reads them back as Int16
        // pairs.
        writer.Write(tiles.Count);
        for (int i = 0; i < tiles.Count; ++i)
        {
            writer.Write(tiles[i].Row);
            writer.Write(tiles[i].Column);
        }
    }

    public void Unpack(BinaryReader reader)
    {
        // Tiles are appended to the current list without clearing it. Each one goes through
        // AddWorldPosition, so the bounds are recomputed.
        int count = reader.ReadInt32();

        for (int i = 0; i < count; ++i)
        {
            short row = reader.ReadInt16();
            short col = reader.ReadInt16();
            AddWorldPosition(new WorldPosition(row, col));
        }
    }

    void Initialize()
    {
        WorldOrientation downForward = Forward.Rotate(3);
        // Replaces any tiles added before; Depth * Height is the block size when no tile is
        // dropped.
        tiles = new List<WorldPosition>(Depth * Height);

        // Centre column: Depth tiles from the centre backwards, centre included.
        for (int i = 0; i < Depth; ++i)
        {
            var tile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(Center, downForward, i), worldParameters);
            if (!tile.IsValid)
                continue;

            tiles.Add(tile);
        }

        var tempBascule = Center;
        // One zigzag line per positive row, each holding Depth tiles walking backwards from the
        // stepped tile.
        for (int j = 0; j < MaxRow; ++j)
        {
            WorldOrientation firstTurn = (j % 2 == 0) ? Forward.Rotate(2) : Forward.Rotate(1);
            var nextIteration = WorldPosition.GetNeighbourTile(tempBascule, firstTurn, 1);
            tempBascule = nextIteration;

            for (int i = 0; i < Depth; ++i)
            {
                var nextTile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(nextIteration, downForward, i), worldParameters);
                if (!nextTile.IsValid)
                    continue;

                tiles.Add(nextTile);
            }
        }

        tempBascule = Center;
        // Runs -MinRow times with j at 0, -1, -2 and so on. C# remainder keeps the sign, so -1 % 2
        // is -1 and the turns alternate Rotate(-2), Rotate(-1), Rotate(-2), as on the positive
        // side.
        for (int j = 0; j > MinRow; --j)
        {
            WorldOrientation firstTurn = (j % 2 == 0) ? Forward.Rotate(-2) : Forward.Rotate(-1);
            var nextIteration = WorldPosition.GetNeighbourTile(tempBascule, firstTurn, 1);
            tempBascule = nextIteration;

            for (int i = 0; i < Depth; ++i)
            {
                var nextTile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(nextIteration, downForward, i), worldParameters);
                if (!nextTile.IsValid)
                    continue;

                tiles.Add(nextTile);
            }
        }
    }
}
