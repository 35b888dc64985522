using Cyrotor;
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Hex disc made of every tile within radius steps of the centre; distances wrap on cyclic maps.
/// </summary>
public class WorldCircle : IPathfindingArea, IWorldArea
{
    readonly WorldPosition center;
    readonly int radius;

    /// <summary>
    /// Constructor of the class WorldCircle.
    /// </summary>
    public WorldCircle(WorldPosition center, int radius)
    {
        if (!center.IsValid)
            throw new ArgumentException("The center position must be a valid position.");

        if (radius < 0)
            throw new ArgumentOutOfRangeException("radius");

        this.center = center;
        this.radius = radius;
    }

    /// <summary>
    /// Returns true if the given world position is contained in the circle.
    /// </summary>
    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        return WorldPosition.GetDistance(center, positionInWorldReference, worldParameters.IsCyclicWorld, worldParameters.Columns) <= radius;
    }

    /// <summary>
    /// Returns true if the given area is totelly contained in the circle.
    /// </summary>
	public bool Contains(IWorldArea otherArea, WorldParameters worldParameters)
	{
		if (otherArea is WorldCircle)
		{
			var circle = otherArea as WorldCircle;
			// The other circle is inside when the distance between centres plus its radius is at
			// most this radius. Radii 3 and 1 with centres 2 apart fit exactly.
			return WorldPosition.GetDistance(center, circle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) + circle.radius <= radius;
		}

		throw new NotImplementedException();
	}

    /// <summary>
    /// Get an array of all world positions contains in the circle.
    /// </summary>
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        List<WorldPosition> worldPositions = new List<WorldPosition>();

        // Scans the bounding rectangle and keeps only the tiles within distance; the radius is
        // truncated to a short.
        short r = (short)this.radius;
        WorldRect worldRect = new WorldRect(this.center, WorldOrientation.East, r, r, r, r, worldParameters);
        var rectPosition = worldRect.GetWorldPositions(worldParameters);

        for (int i = 0; i < rectPosition.Length; ++i)
        {
            if (Contains(rectPosition[i], worldParameters))
            {
                // Rectangle tiles are normalised so that wrapped copies end up as real map
                // positions.
                WorldPosition nextTile = WorldPosition.GetValidPosition(rectPosition[i], worldParameters);
                if (nextTile.IsValid)
                    worldPositions.Add(nextTile);
            }
        }

        return worldPositions.ToArray();
    }

    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new NotImplementedException();
    }

	/// <summary>
	/// Returns true if the given area intersects the circle.
	/// </summary>
	/// <param name="otherArea">IWorldArea to check the intersection.</param>
	/// <param name="worldParameters">World parameters.</param>
	public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
	{
		if (otherArea is WorldCircle)
		{
			var circle = otherArea as WorldCircle;
			return WorldPosition.GetDistance(center, circle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) <= circle.radius + radius;
		}

		throw new NotImplementedException();
	}

    /// <summary>
    /// Returns true if the given area is adjacent to the circle.
    /// </summary>
    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        if (otherArea is WorldCircle)
        {
            var circle = otherArea as WorldCircle;
            // Adjacent means the gap is exactly one tile. Circles of radius 2 and 1 are adjacent
            // when their centres are 4 apart.
            return WorldPosition.GetDistance(center, circle.center, worldParameters.IsCyclicWorld, worldParameters.Columns) == circle.radius + radius + 1;
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns a string which represents the current WorldCircle.
    /// </summary>
    public override string ToString()
    {
        return string.Format("WorldCircle center={0} radius={1}.", center, radius);
    }
}
