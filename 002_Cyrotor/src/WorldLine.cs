/*
 * Describes a straight run of tiles starting at a position and heading in one direction. A world
 * transform placed at the start and facing the direction turns the line into local row 0, columns
 * 0 to lenght-1. Both Contains and GetWorldPositions rely on that frame.
 */
using Cyrotor;
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldLine : IPathfindingArea, IWorldArea
{
    readonly WorldPosition startPosition;
    readonly WorldOrientation direction;
    readonly int lenght;

    WorldTransform transform;

    public WorldLine(WorldPosition startPosition, int lenght, WorldOrientation direction)
    {
        if (!startPosition.IsValid)
            throw new ArgumentException("The center position must be a valid position.", "center");

        if (direction == WorldOrientation.Undefined)
            throw new ArgumentException("The orientation must be defined.", "orientation");

        this.direction = direction;
        this.lenght = lenght;
        this.startPosition = startPosition;

        // Built once; every query reuses this frame.
        transform = new WorldTransform(this.startPosition, this.direction);
    }
    
    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // The tile must lie on local row 0, in a column from 0 to length-1.
        WorldPosition localPosition = transform.WorldToLocal(positionInWorldReference);
        return localPosition.Row == 0 && localPosition.Column >= 0 && localPosition.Column < lenght;
    }
    
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        // A negative lenght makes this List constructor throw ArgumentOutOfRangeException, and
        // Contains then matches nothing. A lenght of zero gives an empty array.
        List<WorldPosition> worldPositions = new List<WorldPosition>(lenght);

        for (int i = 0; i < lenght; ++i)
        {
            // Local (0, i) is the i-th tile along the line. Tiles falling outside the world are
            // dropped, so the array can be shorter than lenght.
            WorldPosition nextTile = WorldPosition.GetValidPosition(transform.LocalToWorld(new WorldPosition(0, i)), worldParameters);
            if (nextTile.IsValid)
                worldPositions.Add(nextTile);
        }

        return worldPositions.ToArray();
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
