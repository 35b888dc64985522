/*
 * Builds an ordered chain of world positions that starts at a given position and grows by taking
 * interactive positions lying within one step of the chain's latest element. A jump count limits
 * how many positions are appended. Contains and GetWorldPositions answer queries against that
 * list. The other interface members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class BattleAreaChain : IPathfindingArea, IWorldArea
{
    private readonly int jumpCount;

    private readonly List<WorldPosition> positions = new List<WorldPosition>();

    private const int PropagationDistance = 1;

    public BattleAreaChain(WorldPosition startPosition, IEnumerable<WorldPosition> interactivePositions, int jumpCount, WorldParameters worldParameters)
    {
        // A negative jump count becomes int.MaxValue, so the chain grows until no adjacent
        // candidate is left.
        this.jumpCount = jumpCount < 0 ? int.MaxValue : jumpCount;
        Diagnostics.Assert(this.positions != null);
        this.positions.Add(startPosition);
        // With no interactive positions the chain is just the start position.
        if (interactivePositions == null)
        {
            return;
        }
        WorldPosition chainTail = startPosition;
        List<WorldPosition> worldPositions = new List<WorldPosition>(interactivePositions);
        bool foundAdjacent = true;
        int jumpsDone = 0;
        // Each pass appends at most one position; the loop ends on a pass that finds nothing
        // adjacent, or once the jump limit is reached.
        while (foundAdjacent && jumpsDone < this.jumpCount)
        {
            foundAdjacent = false;
            for (int i = 0; i < worldPositions.Count; i++)
            {
                WorldPosition candidate = worldPositions[i];
                // Distance is measured from the current tail, not from any chain member, so the
                // chain is a single path. A candidate two steps from the start joins only after a
                // position one step away has become the tail. The world's cyclic flag and column
                // count let the distance wrap.
                if (!(candidate == startPosition) && WorldPosition.GetDistance(chainTail, candidate, worldParameters.IsCyclicWorld, worldParameters.Columns) <= PropagationDistance)
                {
                    this.positions.Add(candidate);
                    // Removing the chosen candidate stops it being added twice. The break restarts
                    // the scan at index zero, so when several candidates are adjacent, the first
                    // in input order wins.
                    worldPositions.RemoveAt(i);
                    chainTail = candidate;
                    jumpsDone++;
                    foundAdjacent = true;
                    break;
                }
            }
        }
    }

    public bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters)
    {
        Diagnostics.Assert(this.positions != null);
        // Linear search over the chain; the world parameters are not used.
        return this.positions.Contains(positionInWorldReference);
    }

    public WorldPosition[] GetWorldPositions(WorldParameters worldParameters)
    {
        Diagnostics.Assert(this.positions != null);
        return this.positions.ToArray();
    }

    #region IPathfindingArea implementation
    public WorldPosition[] GetVirtualWorldPositions()
    {
        throw new NotSupportedException();
    }
    #endregion

    #region IWorldArea implementation
    public bool Intersects(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotSupportedException();
    }

    public bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters)
    {
        throw new NotSupportedException();
    }
    #endregion
}
