using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Graphics.Map;

/// <summary>A rectangular area in a <see cref="WorldGrid"/>.</summary>
public class WorldRect : IPathfindingArea, IWorldArea
{
    private short columns;
    private short rows;
    private WorldPosition maxPoint;
    private WorldPosition minPoint;
    private WorldTransform transform;
    private WorldPosition virtualMaxPoint;
    private WorldPosition virtualMinPoint;

    #region Construction

    /// <summary>Initializes a new instance of <see cref="WorldRect"/>.</summary>
    /// <param name="topLeft">Position of the top left tile in world reference.</param>
    /// <param name="bottomRight">Position of the bottom right tile in world reference.</param>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    public WorldRect(WorldPosition topLeft, WorldPosition bottomRight, WorldParameters worldParameters)
    {
        // Rows count downward from top to bottom, so a top row of 10 and a bottom row of 7 give 10
        // - 7 + 1 = 4 rows; the cast to short overflows silently for very large spans.
        this.rows = (short)(topLeft.Row - bottomRight.Row + 1);
        this.columns = (short)(bottomRight.Column - topLeft.Column + 1);

        // Compute the origin.
        WorldPosition relativeBottomRight = new WorldPosition(bottomRight.Row, topLeft.Column);
        this.transform = new WorldTransform(relativeBottomRight, WorldOrientation.East);

        // Both corners are cast to shorts without range checks, so a bottom-right above or left of
        // the top-left gives zero or negative sizes.
        this.Initialize(worldParameters);
    }

    /// <summary>Initializes a new instance of <see cref="WorldRect"/>.</summary>
    /// <param name="origin">The bottom-left tile of the area in world reference.</param>
    /// <param name="orientation">The orientation of this.</param>
    /// <param name="rows">The number of rows in this. Must be strictly positive.</param>
    /// <param name="columns">The number of columns in this. Must be strictly positive.</param>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    public WorldRect(WorldPosition origin, WorldOrientation orientation, short rows, short columns, WorldParameters worldParameters)
    {
        // Undefined has no local axes, so no transform could map tiles for it.
        if (orientation == WorldOrientation.Undefined)
            throw new ArgumentOutOfRangeException("orientation");
        if (rows <= 0)
            throw new ArgumentOutOfRangeException("rows");
        if (columns <= 0)
            throw new ArgumentOutOfRangeException("columns");

        // Both sizes are at least 1 from here on, so every loop over the rect visits at least one
        // tile.
        this.rows = rows;
        this.columns = columns;
        this.transform = new WorldTransform(origin, orientation);

        this.Initialize(worldParameters);
    }

    /// <summary>Initializes a new instance of <see cref="WorldRect"/>.</summary>
    /// <param name="origin">The center tile of the area in world reference.</param>
    /// <param name="orientation">The orientation of this.</param>
    /// <param name="rowsBehind">Number of rows behind the center tile.</param>
    /// <param name="rowsForward">Number of rows forward the center tile.</param>
    /// <param name="columnsLeft">Number of columns left of the center tile.</param>
    /// <param name="columnsRight">Number of columns right of the center tile.</param>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    public WorldRect(WorldPosition origin, WorldOrientation orientation, short rowsBehind, short rowsForward, short columnsLeft, short columnsRight, WorldParameters worldParameters)
    {
        // All validation and size computation is shared with Update, so a rect can be rebuilt in
        // place with the same rules.
        this.Update(origin, orientation, rowsBehind, rowsForward, columnsLeft, columnsRight, worldParameters);
    }

    public short Columns { get { return this.columns; } }

    public short Rows { get { return this.rows; } }

    public WorldTransform Transform { get { return this.transform; } }

    #endregion

    /// <inheritdoc/>
    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // Containment is tested in local coordinates, so the rect's orientation does not need
        // handling here.
        WorldPosition positionInSectorReference = this.transform.WorldToLocal(positionInWorldReference);
        return this.ContainsSectorPosition(positionInSectorReference);
    }

    /// <inheritdoc/>
    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        // Only WorldRect is supported; any other area type throws.
        if ((otherArea) is WorldRect)
        {
            WorldRect otherRect = (otherArea) as WorldRect;
            // Testing the four corners is enough because both areas are rectangles on the same
            // grid.
            WorldPosition topLeft = otherRect.transform.LocalToWorld(otherRect.minPoint);
            WorldPosition bottomRight = otherRect.transform.LocalToWorld(otherRect.maxPoint);
            WorldPosition topRight = otherRect.transform.LocalToWorld(new WorldPosition(otherRect.minPoint.Row, otherRect.maxPoint.Column));
            WorldPosition bottomLeft = otherRect.transform.LocalToWorld(new WorldPosition(otherRect.maxPoint.Row, otherRect.minPoint.Column));

            return this.Contains(topLeft, worldParameters) && this.Contains(bottomRight, worldParameters) && this.Contains(topRight, worldParameters) && this.Contains(bottomLeft, worldParameters);
        }
        else
            throw new NotImplementedException();
    }

    /// <summary>Returns the positions in world reference of the tiles that are on the border of this.</summary>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    /// <returns>An array of <see cref="WorldPosition"/> structures.</returns>
    public WorldPosition[] GetBorderTiles(WorldParameters worldParameters)
    {
        var borderTiles = new List<WorldPosition>();

        // Border walk, counter-clockwise in local space: left column, then last row, then right
        // column backwards, then first row backwards. Corners are reached twice and are dropped by
        // the Contains check.
        for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; ++row)
        {
            short column = this.minPoint.Column;
            // GetValidPosition can yield an invalid tile off the world edge; such tiles are
            // skipped, so the result may have fewer tiles than the full perimeter.
            var tile = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
            // List.Contains is linear, so this is quadratic in the perimeter; on a cyclic world,
            // wrapped tiles can coincide and are kept once.
            if (tile.IsValid && !borderTiles.Contains(tile))
                borderTiles.Add(tile);
        }

        for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; ++column)
        {
            short row = this.virtualMaxPoint.Row;
            var tile = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
            if (tile.IsValid && !borderTiles.Contains(tile))
                borderTiles.Add(tile);
        }

        for (short row = this.virtualMaxPoint.Row; row >= this.minPoint.Row; --row)
        {
            short column = this.virtualMaxPoint.Column;
            var tile = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
            if (tile.IsValid && !borderTiles.Contains(tile))
                borderTiles.Add(tile);
        }

        for (short column = this.virtualMaxPoint.Column; column >= this.minPoint.Column; --column)
        {
            short row = this.minPoint.Row;
            var tile = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
            if (tile.IsValid && !borderTiles.Contains(tile))
                borderTiles.Add(tile);
        }

        return borderTiles.ToArray();
    }

    /// <summary>Returns the positions in world reference of the tiles that are neighbouring this and not part of this.</summary>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    /// <returns>An array of <see cref="WorldPosition"/> structures.</returns>
    public WorldPosition[] GetNeighbourTiles(WorldParameters worldParameters)
    {
        // A rect two rows and two columns larger with the same orientation, started one tile
        // behind and left of this rect's first tile. Its border is the ring of neighbours.
        var neighbourTiles = new WorldRect(this.transform.LocalToWorld(new WorldPosition(this.minPoint.Row - 1, this.minPoint.Column - 1)), this.transform.Orientation, (short)(this.rows + 2), (short)(this.columns + 2), worldParameters);
        return neighbourTiles.GetBorderTiles(worldParameters);
    }

    /// <summary>Retrieves the tiles that transitions to other <see cref="WorldRect"/> instances.</summary>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    /// <returns>An array of array of 2 <see cref="WorldPosition"/> structures.</returns>
    /// <remarks>
    /// Each structures in the returned array is coupled: the first element must be considered as a tile from this rectangle
    /// and the second structure is transition tile, an adjacent tile that is not part of this.
    /// </remarks>
    public List<WorldPosition[]> GetTransitions(WorldParameters worldParameters)
    {
        var transitions = new List<WorldPosition[]>();

        WorldPosition[] borderTiles = this.GetBorderTiles(worldParameters);

        // Get the tiles past the border tiles.
        var neighbourTiles = new WorldRect(this.transform.LocalToWorld(new WorldPosition(this.minPoint.Row - 1, this.minPoint.Column - 1)), this.transform.Orientation, (short)(this.rows + 2), (short)(this.columns + 2), worldParameters);
        WorldPosition[] borderTilesOfNeighbourTiles = neighbourTiles.GetBorderTiles(worldParameters);

        // Every border tile is paired with every outer ring tile at distance 1. A corner tile can
        // pair with several outer tiles, so one border tile may appear in many transitions.
        for (int borderIndex = 0; borderIndex < borderTiles.Length; ++borderIndex)
        {
            for (int outerIndex = 0; outerIndex < borderTilesOfNeighbourTiles.Length; ++outerIndex)
            {
                // Distance wraps across the column edge when the world is cyclic, so transitions
                // can cross the seam.
                bool isNeighbour = WorldPosition.GetDistance(borderTiles[borderIndex], borderTilesOfNeighbourTiles[outerIndex], worldParameters.IsCyclicWorld, worldParameters.Columns) == 1;

                if (isNeighbour)
                {
                    var newTransition = new WorldPosition[] { borderTiles[borderIndex], borderTilesOfNeighbourTiles[outerIndex] };

                    // Duplicates are removed by a linear scan, so the overall cost grows with the
                    // square of the transition count.
                    if (!transitions.Any(
                            delegate (WorldPosition[] transition)
                            {
                                return transition[0] == newTransition[0] && transition[1] == newTransition[1];
                            }
                        )
                    )
                    {
                        transitions.Add(newTransition);
                    }
                }
            }
        }

        return transitions;
    }

    /// <summary>Retrieves the positions in world reference of all the tiles that composes the non-shifted part of current <see cref="WorldRect"/>.</summary>
    /// <returns>An array of <see cref="WorldPosition"/> structures.</returns>
    /// <remarks>
    /// Beware of the negative indexes in the world reference that can happen.
    /// </remarks>

    public WorldPosition[] GetVirtualWorldPositions()
    {
        List<WorldPosition> positions = new List<WorldPosition>();
        this.FillVirtualWorldPositions(ref positions);
        return positions.ToArray();
    }

    /// <summary>
    /// Positions are not wrapped or validated here, so they may be negative or beyond the world
    /// size. Positions already in the list are kept once.
    /// </summary>
    public void FillVirtualWorldPositions(ref List<WorldPosition> positions)
    {
        // The virtual range starts at minPoint and extends rows by columns without wrapping, so it
        // covers the rect as if the world had no seam.
        for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; ++row)
        {
            for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; ++column)
            {
                var position = this.transform.LocalToWorld(new WorldPosition(row, column));
                if (!positions.Contains(position))
                    positions.Add(position);
            }
        }
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        var positions = new List<WorldPosition>();

        for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; ++row)
        {
            for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; ++column)
            {
                // Each position is wrapped and validated, so tiles off a non-cyclic edge are
                // dropped and wrapped duplicates are kept once.
                var position = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);
                if (position.IsValid && !positions.Contains(position))
                    positions.Add(position);
            }
        }

        return positions.ToArray();
    }

    /// <summary>
    /// This is lazy and does no dedup, unlike GetWorldPositions, so callers must tolerate repeats.
    /// </summary>
    public IEnumerable<WorldPosition> GoThroughWorldPositions(WorldParameters worldParameters)
    {
        for (short row = this.minPoint.Row; row <= this.virtualMaxPoint.Row; ++row)
        {
            for (short column = this.minPoint.Column; column <= this.virtualMaxPoint.Column; ++column)
            {
                // Some positions may be returned twice.
                var position = WorldPosition.GetValidPosition(this.transform.LocalToWorld(new WorldPosition(row, column)), worldParameters);

                if (position.IsValid)
                    yield return position;
            }
        }
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldRect)
        {
            WorldRect otherWorldRect = otherArea as WorldRect;

            // The other rect's corners are expressed in this rect's local frame, so the overlap
            // test can use simple comparisons.
            WorldPosition topLeft = otherWorldRect.transform.LocalToOtherTransform(otherWorldRect.minPoint, this.transform);
            WorldPosition downRight = otherWorldRect.transform.LocalToOtherTransform(otherWorldRect.maxPoint, this.transform);

            // Axis-Aligned Bounding Box (AABB) algorithm.
            int rightmost1 = Math.Max(topLeft.Row, downRight.Row);
            int leftmost1 = Math.Min(topLeft.Row, downRight.Row);
            int bottommost1 = Math.Max(topLeft.Column, downRight.Column);
            int topmost1 = Math.Min(topLeft.Column, downRight.Column);

            // Each end is tested against both this rect's real range and its virtual range, so a
            // rect split by the world seam still matches on either side.
            bool isIntersectingOnRows =
                (leftmost1 >= this.minPoint.Row && leftmost1 <= this.virtualMaxPoint.Row) ||
                (rightmost1 >= this.minPoint.Row && rightmost1 <= this.virtualMaxPoint.Row) ||
                (leftmost1 >= this.virtualMinPoint.Row && leftmost1 <= this.maxPoint.Row) ||
                (rightmost1 >= this.virtualMinPoint.Row && rightmost1 <= this.maxPoint.Row) ||
                (leftmost1 <= this.minPoint.Row && rightmost1 >= this.virtualMaxPoint.Row);

            if (isIntersectingOnRows)
            {
                bool isIntersectingOnColumns =
                    (topmost1 >= this.minPoint.Column && topmost1 <= this.virtualMaxPoint.Column) ||
                    (bottommost1 >= this.minPoint.Column && bottommost1 <= this.virtualMaxPoint.Column) ||
                    (topmost1 >= this.virtualMinPoint.Column && topmost1 <= this.maxPoint.Column) ||
                    (bottommost1 >= this.virtualMinPoint.Column && bottommost1 <= this.maxPoint.Column) ||
                    (topmost1 <= this.minPoint.Column && bottommost1 >= this.virtualMaxPoint.Column);

                if (isIntersectingOnColumns)
                    return true;
            }
            return false;
        }
        else
            throw new System.NotImplementedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldRect)
        {
            var otherWorldRect = otherArea as WorldRect;
            var border = new WorldRect(transform.LocalToWorld(new WorldPosition(minPoint.Row - 1, minPoint.Column - 1)), transform.Orientation, (short)(rows + 2), (short)(columns + 2), worldParameters);
            // Adjacent means touching the one-tile ring around this rect without overlapping it,
            // so diagonal contact at a corner counts too.
            return !Intersects(otherWorldRect, worldParameters) && (border.Intersects(otherWorldRect, worldParameters));
        }
        else
            throw new System.NotImplementedException();
    }

    public override string ToString()
    {
        return String.Format("{0} Rows={1} Columns={2}", this.transform.ToString(), this.rows, this.columns);
    }

    /// <summary>Updates the value of this.</summary>
    /// <param name="origin">The center tile of the area in world reference.</param>
    /// <param name="orientation">The orientation of this.</param>
    /// <param name="rowsBehind">Number of rows behind the origin.</param>
    /// <param name="rowsForward">Number of rows forward the origin.</param>
    /// <param name="columnsLeft">Number of columns left of the origin.</param>
    /// <param name="columnsRight">Number of columns right of the origin.</param>
    /// <param name="worldParameters">An instance of <see cref="WorldParameters"/>.</param>
    public void Update(WorldPosition origin, WorldOrientation orientation, short rowsBehind, short rowsForward, short columnsLeft, short columnsRight, WorldParameters worldParameters)
    {
        if (orientation == WorldOrientation.Undefined)
            throw new ArgumentOutOfRangeException("orientation");
        if (rowsBehind < 0)
            throw new ArgumentOutOfRangeException("rowsBehind");
        if (rowsForward < 0)
            throw new ArgumentOutOfRangeException("rowsForward");
        if (columnsLeft < 0)
            throw new ArgumentOutOfRangeException("columnsLeft");
        if (columnsRight < 0)
            throw new ArgumentOutOfRangeException("columnsRight");

        // The centre tile adds the 1. For example, 2 rows behind and 3 forward give 6 rows.
        this.rows = (short)(1 + rowsBehind + rowsForward);
        this.columns = (short)(1 + columnsLeft + columnsRight);
        this.transform = new WorldTransform(origin, orientation);

        // rowsBehind and columnsRight move the local origin so the given tile sits inside the rect
        // rather than at its corner.
        this.Initialize(worldParameters, rowsBehind, columnsRight);
    }

    /// <summary>
    /// A position matches if it is in either the range anchored at minPoint or the range anchored
    /// at maxPoint. This covers both sides of a seam wrap.
    /// </summary>
    private bool ContainsSectorPosition(WorldPosition positionInSectorReference)
    {
        if (positionInSectorReference.Row >= this.minPoint.Row && positionInSectorReference.Row <= this.virtualMaxPoint.Row
            && positionInSectorReference.Column >= this.minPoint.Column && positionInSectorReference.Column <= this.virtualMaxPoint.Column)
            return true;

        return positionInSectorReference.Row >= this.virtualMinPoint.Row && positionInSectorReference.Row <= this.maxPoint.Row
            && positionInSectorReference.Column >= this.virtualMinPoint.Column && positionInSectorReference.Column <= this.maxPoint.Column;
    }

    private void Initialize(WorldParameters worldParameters, int rowsBehind = 0, int columnsRight = 0)
    {
        // These are the two opposite corners in world reference, before wrapping.
        WorldPosition positionInWorldReference1 = this.transform.LocalToWorld(new WorldPosition(-rowsBehind, -columnsRight));
        WorldPosition positionInWorldReference2 = this.transform.LocalToWorld(new WorldPosition(rows - 1 - rowsBehind, columns - 1 - columnsRight));

        // The corners are wrapped onto the valid world and then brought back to local space. On a
        // cyclic world, wrapping can push one corner far from the other.
        this.minPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(positionInWorldReference1, worldParameters));
        this.maxPoint = this.transform.WorldToLocal(WorldPosition.TryGetValidPosition(positionInWorldReference2, worldParameters));

        // The virtual points rebuild the full extent from each wrapped corner. For example, with
        // minPoint at (0,0) and 3x4 tiles, virtualMaxPoint is (2,3), whatever the wrap did to
        // maxPoint.
        this.virtualMaxPoint = new WorldPosition(this.minPoint.Row + rows - 1, this.minPoint.Column + columns - 1);
        this.virtualMinPoint = new WorldPosition(this.maxPoint.Row - (rows - 1), this.maxPoint.Column - (columns - 1));
    }
}
