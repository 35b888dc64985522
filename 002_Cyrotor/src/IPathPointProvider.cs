/*
 * Gives path point colours for the current turn, later turns and invalid points, and hands out and
 * takes back point instances.
 */
using UnityEngine;

public interface IPathPointProvider
{
  Color GetCurrentTurnPathPointColor();

  Color GetInvalidPathPointColor();

  Color GetNextTurnsPathPointColor();

  PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex = 0);

  void ReleasePathPointInstance(PathPointInstance pathPointInstance);
}
