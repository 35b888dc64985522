/*
 * Builds a fixed list of hex tiles forming a battle block around a centre, and answers membership
 * and listing queries from that list. The constructor lays out a middle line running along
 * forward. It then adds the same number of zigzag side lines on each side. Every tile is passed
 * through GetValidPosition, and invalid ones are dropped, so the list holds only valid positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class BattleArea : IPathfindingArea, IWorldArea
{
    List<WorldPosition> tiles;

    public BattleArea(WorldPosition center, WorldOrientation forward, int depth, int width, WorldParameters worldParameters)
    {
        // Rotating by three of the six steps reverses forward, so this direction walks backwards
        // from the centre.
        WorldOrientation downForward = forward.Rotate(3);
        // This is only an initial capacity; the list grows past it if needed and ends up shorter
        // when tiles are dropped.
        tiles = new List<WorldPosition>(2 * depth * (2 * width + 1));

        // The middle line starts depth-1 tiles behind the centre; with depth 2 it covers offsets
        // -1, 0, 1 and 2 along forward.
        var bottomLeft = WorldPosition.GetNeighbourTile(center, downForward, depth - 1);

        for (int i = 0; i < 2 * depth; ++i)
        {
            var tile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(bottomLeft, forward, i), worldParameters);
            if (!tile.IsValid)
                continue;

            tiles.Add(tile);
        }

        var tempBottomLeft = bottomLeft;
        for (int j = 0; j < width; ++j)
        {
            // Alternating a two-step and a one-step turn zigzags sideways, so each new line sits
            // beside the previous one instead of drifting along forward. Lines alternate between
            // 2*depth+1 and 2*depth tiles, so with depth 2 the side lines hold 5, 4, 5 tiles.
            WorldOrientation firstTurn = (j % 2 == 0) ? forward.Rotate(2) : forward.Rotate(1);
            int tilePerLine = (j % 2 == 0) ? 2 * depth + 1 : 2 * depth;
            var nextIteration = WorldPosition.GetNeighbourTile(tempBottomLeft, firstTurn, 1);
            tempBottomLeft = nextIteration;

            for (int i = 0; i < tilePerLine; ++i)
            {
                var nextTile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(nextIteration, forward, i), worldParameters);
                if (!nextTile.IsValid)
                    continue;

                tiles.Add(nextTile);
            }
        }

        tempBottomLeft = bottomLeft;
        for (int j = 0; j < width; ++j)
        {
            // Mirrors the loop above with negative rotations to fill the opposite side.
            WorldOrientation firstTurn = (j % 2 == 0) ? forward.Rotate(-2) : forward.Rotate(-1);
            int tilePerLine = (j % 2 == 0) ? 2 * depth + 1 : 2 * depth;
            var nextIteration = WorldPosition.GetNeighbourTile(tempBottomLeft, firstTurn, 1);
            tempBottomLeft = nextIteration;

            for (int i = 0; i < tilePerLine; ++i)
            {
                var nextTile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(nextIteration, forward, i), worldParameters);
                if (!nextTile.IsValid)
                    continue;

                tiles.Add(nextTile);
            }
        }
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // Linear search over the built list; the world parameters are not needed because tiles
        // were already validated when stored.
        return tiles.Contains(positionInWorldReference);
    }

    public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotImplementedException();
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        // Returns a new array, so callers cannot change the area's list through it.
        return tiles.ToArray();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new NotImplementedException();
    }

    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotImplementedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotImplementedException();
    }
}
