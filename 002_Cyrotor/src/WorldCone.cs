/*
 * Describes a cone-shaped set of tiles: those within radius of a centre that also lie between two
 * edge directions, one orientation step either side of the cone's axis. Two world transforms,
 * built once in the constructor, give each tile's local row relative to those edges. Contains
 * combines a distance test with the two row-sign tests. GetWorldPositions enumerates a rectangle
 * around the centre and keeps the tiles that Contains accepts.
 */
using Cyrotor;
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldCone : IPathfindingArea, IWorldArea
{
    readonly WorldPosition center;
    readonly int radius;
    readonly WorldOrientation orientation;

    WorldTransform worldTransformMinAngle;
    WorldTransform worldTransformMaxAngle;

    public WorldCone(WorldPosition center, int radius, WorldOrientation orientation)
    {
        if (!center.IsValid)
            throw new ArgumentException("The center position must be a valid position.", "center");

        if (radius < 0)
            throw new ArgumentOutOfRangeException("radius");

        if (orientation == WorldOrientation.Undefined)
            throw new ArgumentException("The orientation must be defined.", "orientation");

        this.center = center;
        this.radius = radius;
        this.orientation = orientation;

        // Frames for the two cone edges; they depend only on fields fixed at construction, so they
        // are computed once and reused by every Contains call.
        worldTransformMinAngle = new WorldTransform(this.center, this.orientation.Rotate(-1));
        worldTransformMaxAngle = new WorldTransform(this.center, this.orientation.Rotate(1));
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        // The cheap distance rejection runs first, using the wrap-aware distance when the world is
        // cyclic.
        if (WorldPosition.GetDistance(center, positionInWorldReference, worldParameters.IsCyclicWorld, worldParameters.Columns) > radius)
            return false;
        
        var localMinAngle = worldTransformMinAngle.WorldToLocal(positionInWorldReference);
        var localMaxAngle = worldTransformMaxAngle.WorldToLocal(positionInWorldReference);

        short m = localMinAngle.Row;
        short p = localMaxAngle.Row;

        // The tile must lie on the non-negative side of the lower edge and the non-positive side
        // of the upper edge. A tile on either edge line, where that row is zero, counts as inside.
        if (m >= 0 && p <= 0)
            return true;

        if (worldParameters.IsCyclicWorld)
        {
            // A large column gap suggests the tile lies across the wrap seam, so the test is
            // retried from a centre shifted one map width towards the tile's side of the seam.
            if (Mathf.Abs(center.Column - positionInWorldReference.Column) > radius)
            {
                // We shift the center position by the world size map to test for cyclic world.
                int shift = center.Column > positionInWorldReference.Column ? -worldParameters.Columns : worldParameters.Columns;
                var tempCenter = new WorldPosition(center.Row, center.Column + shift);
                var localMinAngleCyclic = new WorldTransform(tempCenter, this.orientation.Rotate(-1));
                var localMaxAngleCyclic = new WorldTransform(tempCenter, this.orientation.Rotate(1));

                var minAngle = localMinAngleCyclic.WorldToLocal(positionInWorldReference).Row;
                var maxAngle = localMaxAngleCyclic.WorldToLocal(positionInWorldReference).Row;

                if (minAngle >= 0 && maxAngle <= 0)
                    return true;
            }
        }

        return false;
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        List<WorldPosition> worldPositions = new List<WorldPosition>();

        short r = (short)this.radius;
        // The radius is cast to short for WorldRect. The rectangle extends r on each side of the
        // centre and supplies candidates that Contains then filters.
        WorldRect worldRect = new WorldRect(this.center, WorldOrientation.East, r, r, r, r, worldParameters);
        var rectPosition = worldRect.GetWorldPositions(worldParameters);

        for (int i = 0; i < rectPosition.Length; ++i)
        {
            // Candidates are kept as the rectangle returned them, with no further GetValidPosition
            // pass.
            if (Contains(rectPosition[i], worldParameters))
                worldPositions.Add(rectPosition[i]);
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
