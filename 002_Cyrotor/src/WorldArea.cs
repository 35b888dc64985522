using Cyrotor;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Represents a simple area build with a set of WorldPosition.
/// </summary>
public class WorldArea : IEnumerable<WorldPosition>, IPathfindingArea
{

    #region Fields

    /// <summary>
    /// List of world positions.
    /// </summary>
    List<WorldPosition> worldPositions;
    #endregion

    #region Public Constructor

    /// <summary>
    /// Initializes an empty instance of the WorldArea class.
    /// </summary>
    public WorldArea()
    {
        worldPositions = new List<WorldPosition>();
    }

    /// <summary>
    /// Initializes an instance of the WorldArea class with the specified array of world positions.
    /// </summary>
    /// <param name="worldPositions">An array of world positions.</param>
	public WorldArea(params WorldPosition[] worldPositions)
    {
        // A null params array gives an empty area instead of an exception.
        this.worldPositions = new List<WorldPosition>();
        if (worldPositions != null)
            this.worldPositions.AddRange(worldPositions);
    }

    /// <summary>
    /// Initializes an instance of the WorldArea class with the specified collection of world positions.
    /// </summary>
    /// <param name="collection">A collection of world positions.</param>
    public WorldArea(IEnumerable<WorldPosition> collection)
    {
        // A null collection throws, unlike the params overload.
        worldPositions = new List<WorldPosition>(collection);
    }

    #endregion

    #region IEnumerable implementation

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return WorldPositions.GetEnumerator();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the size, counted in world position, of the area.
    /// </summary>
    public int Size
    {
        get { return worldPositions.Count; }
    }

    /// <summary>
    /// Gets the list of world positions.
    /// </summary>
    public List<WorldPosition> WorldPositions
    {
        // Returns the live list, so callers can change the area without copying it.
        get
        {
            return this.worldPositions;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true if found in the area collection.
    /// </summary>
	public bool Contains(WorldPosition worldPosition)
	{
        // Linear search through the list.
        return worldPositions.Contains(worldPosition);
	}
    /// <summary>
    /// Returns an enumerator over the collecion.
    /// </summary>
    public IEnumerator<WorldPosition> GetEnumerator()
	{
		IEnumerator<WorldPosition> enumerator = WorldPositions.GetEnumerator();
		while (enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
	}

    /// <summary>
    /// Creates a new region extented by one WorldPosition in all dimensions, including negative.
    /// </summary>
    public WorldArea Grow()
    {
        // Grows only by the original tiles' neighbours, so each call adds at most one ring. The
        // Contains check makes the loop quadratic in size.
        List<WorldPosition> newWorldPositions = new List<WorldPosition>(worldPositions);
        for (int i = 0; i < worldPositions.Count; ++i)
        {
            for (int j = 0; j < 6; ++j)
            {
                // No wrapping or map bounds are applied, only IsValid, so tiles past a map edge
                // can be added.
                WorldPosition nextTile = WorldPosition.GetNeighbourTile(worldPositions[i], (WorldOrientation)j, 1);
                if (nextTile.IsValid && !newWorldPositions.Contains(nextTile))
                    newWorldPositions.Add(nextTile);
            }
        }

        return new WorldArea(newWorldPositions);
    }

    /// <summary>
    /// Growup the current WorldArea.
    /// </summary>
    public WorldArea Grow(WorldParameters worldParameters)
    {
        // Same as Grow(), but each neighbour is first wrapped or rejected using the map
        // parameters.
        List<WorldPosition> newWorldPositions = new List<WorldPosition>(worldPositions);
        for (int i = 0; i < worldPositions.Count; ++i)
        {
            for (int j = 0; j < 6; ++j)
            {
                WorldPosition nextTile = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(worldPositions[i], (WorldOrientation)j, 1), worldParameters);
                if (nextTile.IsValid && !newWorldPositions.Contains(nextTile))
                    newWorldPositions.Add(nextTile);
            }
        }

        return new WorldArea(newWorldPositions);
    }

	/// <summary>
	/// Intersect the specified collection.
	/// </summary>
	/// <param name="collection">Collection to intersect.</param>
	public WorldArea Intersect(IEnumerable<WorldPosition> collection)
	{
		if (collection == null)
			throw new ArgumentNullException("collection");
		// Uses LINQ set operations, so the result has no duplicates and keeps this area's order
		// first.
		IEnumerable<WorldPosition> enumerable = worldPositions.Intersect(collection);
		return new WorldArea(enumerable);
    }

	/// <summary>
	/// Makes the union of the area with the specified collection.
	/// </summary>
	/// <param name="collection">Collection to make union.</param>
	public WorldArea Union(IEnumerable<WorldPosition> collection)
	{
		if (collection == null)
			throw new ArgumentNullException("collection");
        IEnumerable<WorldPosition> enumerable = worldPositions.Union(collection);
        return new WorldArea(enumerable);
    }

    /// <summary>
    /// Returns true if the world position is contained in the area.
    /// </summary>
	public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
	{
		return Contains(positionInWorldReference);
	}

    /// <summary>
    /// Returns the array of contained world positions.
    /// </summary>
    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        return worldPositions.ToArray();
    }
    #endregion
}
