/*
 * Draws one WorldPath as tinted markers borrowed from an IPathPointProvider. UpdatePath walks the
 * path's positions and asks the pathfinding service for the cost of each step. From that it places
 * movement dots between tiles, a single marker where the path crosses between water and ground,
 * and a marker on each tile, with control points getting their own variation. Refresh lets only
 * one redraw run at a time using isRefreshing, and each redraw first hands back the markers of the
 * previous one. Release returns all markers and drops the provider and services, after which
 * Refresh does nothing.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;


public partial class DefaultWorldPathRepresentation
{
	/// <summary>
	/// Chooses the marker tint. Reachable applies until the first control point has been passed,
	/// Unreachable applies after it, and Invalid applies from an impassable step onward.
	/// </summary>
	enum PathState
	{
		Reachable,
		Unreachable,
		Invalid
	}


	/// <summary>
	/// The provider's colors are copied here, so later color changes on the provider do not reach
	/// this representation.
	/// </summary>
	public DefaultWorldPathRepresentation(WorldPath worldPath, IPathPointProvider pathPointProvider, IGlobalPositionningService globalPositionningService, IPathfindingService pathfindingService, IVisibilityService visibilityService, int currentPositionIndexOnPath)
	{
		if (worldPath == null)
		{
			throw new System.ArgumentNullException("worldPath");
		}

		this.WorldPath = worldPath;
		this.pathPointProvider = pathPointProvider;
		this.globalPositionningService = globalPositionningService;
		this.pathfindingService = pathfindingService;
		this.visibilityService = visibilityService;
		this.currentPositionIndexOnPath = currentPositionIndexOnPath;

		this.cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();

		this.currentTurnPathPointColor = this.pathPointProvider.GetCurrentTurnPathPointColor();
		this.nextTurnsPathPointColor = this.pathPointProvider.GetNextTurnsPathPointColor();
		this.invalidPathPointColor = this.pathPointProvider.GetInvalidPathPointColor();

		this.pointInstancesPool = new List<PathPointInstance>(worldPath.Length);
	}


	public bool IsReleasing { get; private set; }
	public WorldPath WorldPath { get; private set; }


	/// <summary>
	/// A non-negative index is stored before waiting, so a refresh queued behind a running one
	/// still draws with the newest position. The default of -1 keeps the stored index.
	/// </summary>
	public IEnumerator Refresh(int currentPositionIndex = -1)
	{
		if (currentPositionIndex >= 0)
		{
			this.currentPositionIndexOnPath = currentPositionIndex;
		}

		// Multiple refresh can occur at the same time. While a refresh is running, the currentPositionIndexOnPath may get modified.
		// This simple coroutine system ensures only one refresh can exist a given time.
		while (this.isRefreshing)
		{
			yield return null;
		}

		// If in the meanwhile the release method call, skip the refresh as the path point will be reused.
		if (this.IsReleasing || this.pathPointProvider == null)
		{
			yield break;
		}

		this.isRefreshing = true;
		yield return this.UpdatePath();
		this.isRefreshing = false;
	}


	/// <summary>
	/// Runs to completion on its first step, so IsReleasing is only true while Destroy runs. What
	/// keeps later refreshes away is the null provider check in Refresh.
	/// </summary>
	public IEnumerator Release()
	{
		this.IsReleasing = true;

		this.Destroy();
		this.globalPositionningService = null;
		this.pathfindingService = null;
		this.visibilityService = null;
		this.pathPointProvider = null;
		this.cursorService = null;

		this.IsReleasing = false;
		yield break;
	}


	/// <summary>
	/// Returns every marker borrowed since the last call to the provider, which keeps the objects
	/// for reuse, and forgets them here.
	/// </summary>
	private void Destroy()
	{
		for (int index = 0; index < this.pointInstancesPool.Count; index++)
		{
			this.pathPointProvider.ReleasePathPointInstance(this.pointInstancesPool[index]);
		}
		this.pointInstancesPool.Clear();
	}


	/// <summary>
	/// Records each borrowed instance so that Destroy can give it back.
	/// </summary>
	private PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex)
	{
		if (this.IsReleasing)
		{
			return null;
		}

		PathPointInstance instance = this.pathPointProvider.GetPathPointInstance(pathPointType, variationIndex);
		this.pointInstancesPool.Add(instance);
		return instance;
	}


	/// <summary>
	/// Gives the marker position for a tile: its 3D position, flattened to y 0 when the path's
	/// empire has not explored the tile. With no context or no empire, the real height is kept.
	/// </summary>
	private Vector3 GetPathPointPositionFromWorldPosition(WorldPosition worldPosition)
	{
		Diagnostics.Assert(this.globalPositionningService != null);
		Vector3 position = this.globalPositionningService.Get3DPosition(worldPosition);

		Diagnostics.Assert(this.visibilityService != null);
		Diagnostics.Assert(this.WorldPath != null);
		if (this.WorldPath.PathfindingContext != null &&
			this.WorldPath.PathfindingContext.Empire != null &&
			!this.visibilityService.IsWorldPositionExploredFor(worldPosition, this.WorldPath.PathfindingContext.Empire))
		{
			position.y = 0.0f;
		}

		return position;
	}


	/// <summary>
	/// The offset, from the marker position of a tile, of the point at that ratio of the way to
	/// the next tile (across the world's wrap when the two tiles face each other over it), and the
	/// orientation (euler angles) of a marker looking from the tile to the next.
	/// </summary>
	private void ComputeOffset(WorldPosition worldPosition, WorldPosition nextPosition, float ratio, out Vector3 offset, out Vector3 orientation)
	{
		Vector3[] positions = new Vector3[]
		{
			this.GetPathPointPositionFromWorldPosition(worldPosition),
			this.GetPathPointPositionFromWorldPosition(nextPosition)
		};
		this.globalPositionningService.FixCyclicInconsistencies(ref positions);
		Vector3 direction = positions[1] - positions[0];
		offset = direction * ratio;
		// The yaw is measured from +z toward +x: a step along +x gives 90 degrees, and a step
		// along -x gives -90.
		orientation = new Vector3(0f, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0f);
	}


	/// <summary>
	/// The marker is parented under the world patch of worldPosition, even when the offset carries
	/// it toward the next tile. A zero orientation leaves the object's current rotation unchanged,
	/// so tile markers, which pass Vector3.zero, keep whatever rotation the pooled object already
	/// had.
	/// </summary>
	private void MoveAt(GameObject pointGameObject, WorldPosition worldPosition, Vector3 offset, Vector3 orientation)
	{
		if (pointGameObject == null)
		{
			return;
		}

		WorldPatch worldPatch = this.globalPositionningService.GetWorldPatch(worldPosition);
		pointGameObject.transform.parent = worldPatch.RootedTransform;
		pointGameObject.transform.position = this.GetPathPointPositionFromWorldPosition(worldPosition) + offset;
		if (orientation != Vector3.zero)
		{
			pointGameObject.transform.eulerAngles = orientation;
		}
	}


	/// <summary>
	/// The variation is nextControlPointIndex - 1, so the n-th control point (counting from 1) uses
	/// variation n-1; the provider ignores the variation for other types. Only the RGB of the state
	/// color is applied, and the material's own alpha is kept.
	/// </summary>
	private void SpawnPoint(PathPointInstance.PathPointType pathPointType, WorldPosition position, Vector3 offset, Vector3 orientation, DefaultWorldPathRepresentation.PathState pathState, int nextControlPointIndex)
	{
		PathPointInstance pathPointInstance = this.GetPathPointInstance(pathPointType, nextControlPointIndex - 1);
		if (pathPointInstance == null)
		{
			Diagnostics.LogError("Can't retrieve path point instance.");
			return;
		}

		pathPointInstance.Representation = this;

		this.MoveAt(pathPointInstance.GameObject, position, offset, orientation);

		Diagnostics.Assert(pathPointInstance.GameObject != null);
		pathPointInstance.GameObject.SetActive(true);

		Diagnostics.Assert(pathPointInstance.Material != null);
		switch (pathState)
		{
			case PathState.Reachable:
				pathPointInstance.Material.color = new Color(this.currentTurnPathPointColor.r, this.currentTurnPathPointColor.g, this.currentTurnPathPointColor.b, pathPointInstance.Material.color.a);
				break;
			case PathState.Unreachable:
				pathPointInstance.Material.color = new Color(this.nextTurnsPathPointColor.r, this.nextTurnsPathPointColor.g, this.nextTurnsPathPointColor.b, pathPointInstance.Material.color.a);
				break;
			case PathState.Invalid:
				pathPointInstance.Material.color = new Color(this.invalidPathPointColor.r, this.invalidPathPointColor.g, this.invalidPathPointColor.b, pathPointInstance.Material.color.a);
				break;
		}
	}


	private IEnumerator UpdatePath()
	{
		// The previous markers go back first, so each redraw starts from an empty set.
		this.Destroy();

		// The encounter cursor selects the larger flag set used for the cost queries below.
		bool isInEncounterWorldCursor = (this.cursorService.CurrentCursor is EncounterWorldCursor);
		PathfindingContext pathfindingContext = this.WorldPath.PathfindingContext;
		if (pathfindingContext == null)
		{
			pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, PathfindingMovementCapacity.Ground);
			pathfindingContext.RefreshProperties(1.0f, 4.0f, false, false, 4.0f, 4.0f);
		}
		// The context's CurrentMovementRatio is spent step by step along the path and put back to
		// this value at the end.
		float startMovementRatio = pathfindingContext.CurrentMovementRatio;

		// Counts the control points reached so far and indexes ControlPoints. A control point is
		// only recognised when it is the next unmatched entry, so the entries must be in
		// increasing order of position.
		int nextControlPointIndex = 0;
		bool pathInvalid = false;
		WorldPosition[] path = this.WorldPath.WorldPositions;
		for (int index = 0; index < path.Length; index++)
		{
			WorldPosition worldPosition = path[index];

			// The state is computed before this tile's own control point is counted, so a
			// control-point tile keeps the state of the stretch leading to it. Example: with the
			// first control point at index 3, tiles 0 to 3 are Reachable, while the dots from 3 to
			// 4 and tile 4 are Unreachable.
			PathState pathState;
			if (pathInvalid)
			{
				pathState = PathState.Invalid;
			}
			else if (nextControlPointIndex > 0)
			{
				pathState = PathState.Unreachable;
			}
			else
			{
				pathState = PathState.Reachable;
			}

			bool isControlPoint = (nextControlPointIndex < this.WorldPath.ControlPoints.Length) && (this.WorldPath.ControlPoints[nextControlPointIndex] == index);
			if (isControlPoint)
			{
				nextControlPointIndex++;
				pathfindingContext.CurrentMovementRatio = 1.0f;
			}

			if (index < path.Length - 1)
			{
				WorldPosition nextPosition = path[index + 1];

				float costRatio;

				PathfindingFlags pathfindingFlags = isInEncounterWorldCursor ? (PathfindingFlags.Virtual | PathfindingFlags.EnterInZoneOfControl | PathfindingFlags.CheckIsExploredFrom | PathfindingFlags.CheckIncomingRiver | PathfindingFlags.CheckTileRestrictionMoveTilevement) : (PathfindingFlags.Virtual | PathfindingFlags.CheckTileRestrictionMoveTilevement);
				float transitionCost = this.pathfindingService.GetTransitionCost(worldPosition, nextPosition, pathfindingContext, pathfindingFlags);
				float maximumMovementPoint = this.pathfindingService.GetMaximumMovementPoints(nextPosition, pathfindingContext, pathfindingFlags);
				// A tile with no movement points makes the cost ratio infinite.
				if (maximumMovementPoint > 0.0f)
				{
					costRatio = transitionCost / maximumMovementPoint;
				}
				else
				{
					costRatio = float.PositiveInfinity;
				}

				// The cost is subtracted for every step, including the steps before the current
				// position that are skipped just below.
				pathfindingContext.CurrentMovementRatio -= costRatio;

				// Steps that begin before the current position draw nothing.
				if (index < this.currentPositionIndexOnPath)
				{
					continue;
				}

				// An infinite cost makes every later step and every later tile Invalid. The
				// impassable step itself gets no dots.
				if (float.IsPositiveInfinity(transitionCost))
				{
					pathInvalid = true;
				}
				else
				{
					PathState interPositionState;
					if (pathInvalid)
					{
						interPositionState = PathState.Invalid;
					}
					else if (nextControlPointIndex > 0)
					{
						interPositionState = PathState.Unreachable;
					}
					else
					{
						interPositionState = PathState.Reachable;
					}

					Diagnostics.Assert(this.visibilityService != null);
					// Without an empire, both tiles count as explored. When they are not explored,
					// both sides are treated as Ground, so no transition marker is drawn.
					bool isBothPositionExplored = pathfindingContext.Empire == null || (this.visibilityService.IsWorldPositionExploredFor(worldPosition, pathfindingContext.Empire) && this.visibilityService.IsWorldPositionExploredFor(nextPosition, pathfindingContext.Empire));

					// Just a safeguard if all went wrong.
					var currentMovementCapacity = isBothPositionExplored ? this.pathfindingService.GetTileMovementCapacity(worldPosition) : PathfindingMovementCapacity.Ground;
					var nextMovementCapacity = isBothPositionExplored ? this.pathfindingService.GetTileMovementCapacity(nextPosition) : PathfindingMovementCapacity.Ground;

					// Display the transitions between ground and water.
					if ((currentMovementCapacity == PathfindingMovementCapacity.Water) && (nextMovementCapacity != PathfindingMovementCapacity.Water))
					{
						Vector3 offset;
						Vector3 orientation;

						// A transition gets one marker at the midpoint instead of movement dots.
						this.ComputeOffset(worldPosition, nextPosition, 0.5f, out offset, out orientation);
						this.SpawnPoint(PathPointInstance.PathPointType.TransitionFromWaterToGround, worldPosition, offset, orientation, interPositionState, nextControlPointIndex);
					}
					else if ((nextMovementCapacity == PathfindingMovementCapacity.Water) && (currentMovementCapacity != PathfindingMovementCapacity.Water))
					{
						Vector3 offset;
						Vector3 orientation;

						this.ComputeOffset(worldPosition, nextPosition, 0.5f, out offset, out orientation);
						this.SpawnPoint(PathPointInstance.PathPointType.TransitionFromGroundToWater, worldPosition, offset, orientation, interPositionState, nextControlPointIndex);
					}
					else
					{
						// Draws one dot per rounded cost point, spaced evenly and strictly between
						// the two tiles. Example: a cost of 2 gives ratios 1/3 and 2/3, while a
						// cost of 0.4 rounds to 0 and draws nothing.
						int interPointCount = Mathf.RoundToInt(transitionCost);

						for (int interPointIndex = 0; interPointIndex < interPointCount; ++interPointIndex)
						{
							float ratio = (interPointIndex + 1.0f) / (interPointCount + 1.0f);

							Vector3 offset;
							Vector3 orientation;

							this.ComputeOffset(worldPosition, nextPosition, ratio, out offset, out orientation);
							this.SpawnPoint(PathPointInstance.PathPointType.MovementPoint, worldPosition, offset, orientation, interPositionState, nextControlPointIndex);
						}
					}
				}
			}

			// Tile markers start after the current position, so the current tile gets none.
			// Example: with a current index of 2, steps are drawn from index 2 and tiles from
			// index 3.
			if (index <= this.currentPositionIndexOnPath)
			{
				continue;
			}

			// Adds a path point at given position.
			this.SpawnPoint(isControlPoint ? PathPointInstance.PathPointType.ControlPoint : PathPointInstance.PathPointType.WorldPosition, worldPosition, Vector3.zero, Vector3.zero, pathState, nextControlPointIndex);
		}

		// Puts the shared context's ratio back, so repeated redraws start from the same value.
		pathfindingContext.CurrentMovementRatio = startMovementRatio;

		yield break;
	}


	// Fields
	private int currentPositionIndexOnPath;
	/// <summary>
	/// Blocks a new Refresh until the running UpdatePath finishes.
	/// </summary>
	private bool isRefreshing;

	/// <summary>
	/// Holds the markers borrowed since the last Destroy, which are the ones to hand back on the
	/// next redraw or on release.
	/// </summary>
	private List<PathPointInstance> pointInstancesPool;

	private IGlobalPositionningService globalPositionningService;
	private IPathPointProvider pathPointProvider;
	private IPathfindingService pathfindingService;
	private IVisibilityService visibilityService;
	private ICursorService cursorService;

	private Color currentTurnPathPointColor = Color.white;
	private Color invalidPathPointColor = Color.red;
	private Color nextTurnsPathPointColor = Color.yellow;
}
