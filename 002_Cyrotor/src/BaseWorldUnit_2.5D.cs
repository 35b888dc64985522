/*
 * Drives a group of pawn objects that stand in for one simulation unit on the world map, keeping
 * them in formation slots and animating them along hex paths. Ignite resolves services, spawns and
 * ignites the pawns through IgnitePawns, then creates a barycenter dummy that Update moves each
 * frame to the pawns' average position. StartPawnTracking turns a path of world positions into
 * per-pawn waypoint lists in this object's local space, using OffsetRelative, the rotated
 * WorldFormation and GetPawnPosition; StopPawnTracking sends them to final slots. Update compares
 * the pawns' tracking state with the previous frame to raise OnMoveStart and OnMoveStop. Release
 * undoes what Ignite set up.
 */
#region Using directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

#endregion

/// <summary>
/// Provides base behavior for 2.5D world units.
/// </summary>
/// <typeparam name="T">Provides the implementation for the 2.5D world pawns.</typeparam>
public class BaseWorldUnit<T> : AlterableBehavior where T : WorldPawn
{
    /// <summary>
    /// Describes the position of a pawn relative to its formation's orientation.
    /// </summary>
    protected enum PawnPosition : int
    {
        /// <summary>
        /// The values run from -1 to 1, and GetPawnPosition picks one from the pawn's angle
        /// relative to the formation heading.
        /// </summary>
        Left = -1,
        Center = 0,
        Right = 1,
    }

    /// <summary>
    /// Cached in Ignite. It receives cursor state through OnCusorTargetStateChange, which skips it
    /// while it is null.
    /// </summary>
    private WorldUnitInterfaceConstraint worldUnitInterfaceContraint;

    /// <summary>
    /// Holds the previous frame's "any pawn is tracking" result so that Update raises OnMoveStart
    /// or OnMoveStop only when that state flips. It starts false, so the first frame with a
    /// tracking pawn raises OnMoveStart.
    /// </summary>
    private bool lastIsPawnCurrentlyMoving;

    /// <summary>
    /// Passed to the animator constraint's Ignite. Subclasses override it to return false.
    /// </summary>
    public virtual bool CanDeactivateAnimatorConstraint
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Set only by SetupFactionColor: gray without a unit or garrison, the empire color otherwise,
    /// or the privateers color for other players.
    /// </summary>
    public Color FactionColor { get; protected set; }

    [Ancillary]
    public IGlobalPositionningService GlobalPositionningService { get; protected set; }

    /// <summary>
    /// Created in Ignite after the pawns exist, kept at the alive pawns' average world position by
    /// UpdatePawnBarycenter, and destroyed in Release. The interface constraint uses its transform.
    /// </summary>
    public GameObject PawnBarycenterDummy { get; private set; }

    /// <summary>
    /// Awake sets this to 1. IgnitePawns copies it into each pawn's animator constraint as the
    /// wanted animation speed, so a later change does not reach pawns that are already ignited.
    /// </summary>
    public float SpeedScaleFactor { get; set; }

    public Unit Unit { get; set; }

    public WorldFormation WorldFormation { get; set; }

    public WorldOrientation WorldOrientation { get; set; }

    public T[] WorldPawns { get; set; }

    public WorldPosition WorldPosition { get; set; }

    /// <summary>
    /// The path last given to StartPawnTracking, after any catch-up joining. StopPawnTracking
    /// clears it, so the next StartPawnTracking does not try to catch up.
    /// </summary>
    public WorldPosition[] CurrentPath { get; protected set; }

    [Ancillary]
    protected IWorldPositionningService WorldPositionningService { get; set; }

    [Ancillary]
    protected IPathfindingService PathfindingService { get; set; }

    [Ancillary]
    protected IWorldEntityMappingService WorldEntityMappingService { get; set; }

    /// <summary>
    /// Ignites this instance.
    /// </summary>
    /// <returns>Returns the sequential rule.</returns>
    public virtual IEnumerator Ignite(Unit unit, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        // Everything below reads the unit, including IgnitePawns, which takes its pawn count and
        // design from it.
        Diagnostics.Assert(unit != null, "Invalid null unit.");

        this.Unit = unit;
        // The orientation must be defined before IgnitePawns, because it picks the formation and
        // each pawn's initial rotation.
        if (this.WorldOrientation == WorldOrientation.Undefined)
        {
            this.WorldOrientation = WorldOrientation.East;
        }

        // The positioning and pathfinding services come from the running game's service container,
        // while the global positioning and entity mapping services come from the provider passed
        // in.
        var gameService = Services.GetService<IGameService>();
        this.WorldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(this.WorldPositionningService != null, "Failed to retrieve the world positionning service.");
        this.PathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        Diagnostics.Assert(this.PathfindingService != null, "Failed to retrieve the path finding service.");
        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        Diagnostics.Assert(this.GlobalPositionningService != null, "Failed to retrieve the global positionning service.");
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();
        Diagnostics.Assert(this.WorldEntityMappingService != null, "Failed to retrieve the world entity mapping service.");

        // Pawns are spawned and ignited before the barycenter dummy exists, so the
        // UpdatePawnBarycenter call below can already average their positions.
        yield return this.IgnitePawns(serviceProvider);

        // add barycenter
        this.PawnBarycenterDummy = new GameObject();
        this.PawnBarycenterDummy.name = "pawnBarycenterDummy";
        // The dummy is a sibling of this object, not a child, so it is not dragged along when this
        // transform moves. UpdatePawnBarycenter re-parents it on every call.
        this.PawnBarycenterDummy.transform.parent = this.transform.parent;
        this.PawnBarycenterDummy.transform.position = this.transform.position;
        this.PawnBarycenterDummy.transform.forward = this.transform.forward;
        this.UpdatePawnBarycenter();

        var animatorConstraint = this.GetComponent<WorldUnitAnimatorConstraint>();
        if (animatorConstraint != null)
        {
            // This step is optional: it runs only when the object carries an animator constraint.
            yield return animatorConstraint.Ignite(this.CanDeactivateAnimatorConstraint);
        }
        
        // Unlike the animator constraint, this component is used without a null check, so the
        // unit's prefab is expected to carry it.
        this.worldUnitInterfaceContraint = this.GetComponent<WorldUnitInterfaceConstraint>();
        this.worldUnitInterfaceContraint.Empire = this.Unit.Garrison.Empire;
        this.worldUnitInterfaceContraint.WorldPawnBarycenterDummy = this.PawnBarycenterDummy.transform;

        // Both handlers are removed again in Release before the unit reference is dropped.
        unit.UnitRetrofited += Unit_UnitRetrofited;
        unit.WorldTerrainDamageReceived += this.Unit_WorldTerrainDamageReceived;

        // The base ignite runs last, after pawns, dummy and constraints are ready.
        yield return base.Ignite();
    }


    /// <summary>
    /// Called when the cursor position has changed.
    /// </summary>
    /// <param name="cursorTarget">Provides the cursor target state.</param>
    public void OnCusorTargetStateChange(CursorTarget cursorTarget)
    {
        // Cursor changes that arrive before the pawns are spawned, or after Release cleared them,
        // are ignored.
        if (this.WorldPawns == null)
        {
            return;
        }

        if (this.worldUnitInterfaceContraint != null)
        {
            this.worldUnitInterfaceContraint.OnCusorTargetStateChange(cursorTarget);
        }
    }

    /// <summary>
    /// Called when the world position change.
    /// </summary>
    /// <param name="worldPosition">Provides the new world position in the 52x52 world grid.</param>
    public virtual void OnWorldPositionChange(WorldPosition worldPosition)
    {
        var before = this.WorldPosition;
        this.WorldPosition = worldPosition;
        // Orientation and formation change only when the tile actually changes. Setting the same
        // position again keeps the current heading.
        if (before != this.WorldPosition)
        {
            // The new heading is the direction from the old tile to the new one, and the formation
            // slots are rotated to match it.
            this.WorldOrientation = WorldPositionningService.GetOrientation(before, this.WorldPosition);
            this.WorldFormation = this.WorldFormation.Rotate(this.WorldOrientation);
        }
    }

    /// <summary>
    /// Called when the world position change.
    /// </summary>
    /// <param name="worldPosition">Provides the new world position in the 52x52 world grid.</param>
    /// <param name="difference">Provides the relative difference of position, in Unity space.</param>
    public virtual void OnWorldPositionChange(WorldPosition worldPosition, Vector3 difference)
    {
        // First the heading and formation are updated, then every pawn is moved by the same
        // Unity-space offset and the barycenter is refreshed.
        this.OnWorldPositionChange(worldPosition);
        this.TranslatePawns(difference);
    }

    /// <summary>
    /// Translates the pawns by the specified amount.
    /// </summary>
    /// <param name="difference"></param>
    public void TranslatePawns(Vector3 difference)
    {
        // Without pawns there is nothing to move, and the barycenter is not refreshed either.
        if (this.WorldPawns != null)
        {
            for (int i = 0; i < this.WorldPawns.Length; i++)
            {
                this.WorldPawns[i].Translate(difference);
            }

            this.UpdatePawnBarycenter();
        }
    }

    /// <summary>
    /// Tears down what Ignite created: releases each pawn, destroys the barycenter dummy,
    /// unsubscribes the unit events, drops service references and finally calls the base release.
    /// </summary>
    public override void Release()
    {
        if (this.WorldPawns != null)
        {
            for (int i = 0; i < this.WorldPawns.Length; i++)
            {
                // Slots left null by a failed instantiation in IgnitePawns are skipped.
                if (this.WorldPawns[i] != null)
                {
                    this.WorldPawns[i].Release();
                    this.WorldPawns[i] = null;
                }
            }
            this.WorldPawns = null;
        }

        if (this.PawnBarycenterDummy != null)
        {
            Destroy(this.PawnBarycenterDummy);
            this.PawnBarycenterDummy = null;
        }

        if (this.Unit != null)
        {
            // The events are unsubscribed while the unit reference is still set, so the unit keeps
            // no handler pointing at this released object.
            this.Unit.WorldTerrainDamageReceived -= this.Unit_WorldTerrainDamageReceived;
            this.Unit.UnitRetrofited -= Unit_UnitRetrofited;
            this.Unit = null;
        }
        this.WorldPositionningService = null;
        this.PathfindingService = null;
        GlobalPositionningService = null;
        this.WorldEntityMappingService = null;

        base.Release();
    }

    /// <summary>
    /// Moves pawns such that the closer pawn on the final formation target become the "leader"
    /// </summary>
    /// <param name="formation">The destination formation.</param>
    /// <param name="direction">An (optional) orientation for the formation.</param>
    public void Reoriente(WorldFormation formation, Vector2 direction)
    {
        // Works on copies, so the sorting and removal below leave WorldPawns and the formation's
        // slot array in place. Only FormationIndex values on the pawns are changed.
        List<WorldPawn> pawns = new List<WorldPawn>(this.WorldPawns);
        List<WorldFormationPosition> formations = new List<WorldFormationPosition>(formation.WorldFormationPositions);
        // The target point lies two units out along the movement direction, in the local XZ plane.
        // For example, a direction of (1, 0) gives (2, 0, 0).
        Vector3 targetLocalPosition = new Vector3(direction.x, 0, direction.y) * 2f;

        // Sort slot with distance to the destination and sort pawns with distance to the closest slot
        formations.Sort(delegate(WorldFormationPosition left, WorldFormationPosition right)
        {
            return Vector3.SqrMagnitude(left - targetLocalPosition).CompareTo(Vector3.SqrMagnitude(right - targetLocalPosition));
        });
        // Dead pawns never receive a slot here. The pawns left are ordered so that pawns[0] is
        // always the alive pawn nearest the target that has not yet been placed.
        pawns.RemoveAll(delegate(WorldPawn match)
        {
            return !match.IsAlive;
        });
        pawns.Sort(delegate(WorldPawn left, WorldPawn right)
        {
            return Vector3.SqrMagnitude(left.transform.localPosition - targetLocalPosition).CompareTo(
                        Vector3.SqrMagnitude(right.transform.localPosition - targetLocalPosition));
        });

        // Measure the max distance between 2 slots
        float maxSlotsDistance = 0f;
        // Starts at zero and only grows on a larger distance, so after both loops it holds the
        // largest squared distance between two slots.
        for (int i = 0; i < formation.WorldFormationPositions.Length; i++)
        {
            for (int j = 0; j < formation.WorldFormationPositions.Length; j++)
            {
                float distance = Vector3.SqrMagnitude(formation.WorldFormationPositions[i] -
                                                                formation.WorldFormationPositions[j]);
                if (distance > maxSlotsDistance)
                {
                    maxSlotsDistance = distance;
                }
            }
        }
        // Slots are visited in index order. Each visit tries to give the current slot to the
        // nearest unplaced pawn, trading indices with any other alive pawn that already holds that
        // slot.
        WorldPawn swap = null;
        for (int currentWorldFormationPositionIndex = 0;
            currentWorldFormationPositionIndex < formation.WorldFormationPositions.Length;
            currentWorldFormationPositionIndex++)
        {
            swap = null;
            if (pawns.Count > 0)
            {


                swap = this.WorldPawns.FirstOrDefault(delegate(WorldPawn match)
                {
                    // The search goes over the full WorldPawns array, not the shrinking list, so
                    // the current holder of the slot can be a pawn that was already placed in an
                    // earlier step.
                    return match != pawns[0] && match.IsAlive && match.FormationIndex == currentWorldFormationPositionIndex;
                });

                if (swap != null)
                {

                    // Both values are squared distances from a slot to the target: one for the
                    // slot the holder would give up, one for the slot the candidate pawn holds
                    // now.
                    float swapDistance = Vector3.SqrMagnitude(formation.WorldFormationPositions[swap.FormationIndex] - targetLocalPosition);
                    float pawnDistance = Vector3.SqrMagnitude(formation.WorldFormationPositions[pawns[0].FormationIndex] - targetLocalPosition);

                    // double check for bigger path problems.
                    if (Math.Abs(swapDistance - pawnDistance) < maxSlotsDistance)
                    {
                        // On continue, pawns[0] is not removed, so the same pawn is tried again
                        // for the next slot index.
                        continue;
                    }

                    // The holder takes the candidate's old slot, so no two alive pawns share an
                    // index after the trade.
                    swap.FormationIndex = pawns[0].FormationIndex;
                }
                pawns[0].FormationIndex = currentWorldFormationPositionIndex;
                pawns.RemoveAt(0);
            }
            else
            {
                // all pawns have a position
                break;
            }
        }

        // The formation passed in becomes the unit's formation, so later Rotate calls start from
        // it.
        this.WorldFormation = formation;
    }

    /// <summary>
    /// Sets up the color of the faction.
    /// </summary>
    public virtual void SetupFactionColor()
    {
        // With no unit or no garrison the faction cannot be known, so gray is used.
        if (this.Unit == null)
        {
            this.FactionColor = Color.gray;
            return;
        }

        if (this.Unit.Garrison == null)
        {
            this.FactionColor = Color.gray;
            return;
        }

        // If the garrison has no empire, FactionColor keeps whatever value it had before.
        if (this.Unit.Garrison.Empire != null)
        {
            this.FactionColor = this.Unit.Garrison.Empire.Color;

            var army = this.Unit.Garrison as Army;
            if (army != null)
            { 
                if (army.IsPrivateers)
                { 
                    var gameService = Services.GetService<IGameService>();
                    var playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                    // The privateers color is shown only when there is an active player whose
                    // empire differs from the army's owner. The owning empire still sees its own
                    // color.
                    if(playerControllerRepositoryService.ActivePlayerController != null && 
                        playerControllerRepositoryService.ActivePlayerController.Empire != null &&
                        playerControllerRepositoryService.ActivePlayerController.Empire.Index != this.Unit.Garrison.Empire.Index)
                            this.FactionColor = Game.PrivateersColor;
                }
            }
        }
    }

    /// <summary>
    /// Stops the pawn tracking.
    /// </summary>
    /// <param name="finalPosition">Final position instead last from joinedPath.</param>
    /// <param name="orientation">The desired world orientation to reach on the next world position.</param>
    /// <param name="pawnRotationSpeedScaleFactor">The unit rotation speed.</param>
	public void StopPawnTracking(WorldPosition finalPosition, double estimatedTimeOfArrival, WorldOrientation orientation, float pawnRotationSpeedScaleFactor = 1.0f)
    {
        // One list is reused for every pawn and cleared each turn, and ToArray gives each pawn its
        // own copy.
        List<Vector3> waypoints = new List<Vector3>();

        // Each pawn gets two waypoints: its current local position, then its slot in the formation
        // rotated to the wanted orientation, shifted by the offset from the unit's tile to
        // finalPosition. Pawns are not checked for being alive here.
        for (int i = 0; i < this.WorldPawns.Length; i++)
        {
            T worldPawn = this.WorldPawns[i];
            waypoints.Clear();
            int worldFormationPositionIndex = this.WorldPawns[i].FormationIndex;
            waypoints.Add(worldPawn.transform.localPosition);

            var formationRotated = this.WorldFormation.Rotate(orientation);
            var pawnPositionEnd = formationRotated.WorldFormationPositions[worldFormationPositionIndex];
            waypoints.Add(pawnPositionEnd + this.OffsetRelative(finalPosition));

            worldPawn.Track(waypoints.ToArray(), estimatedTimeOfArrival, 0f, orientation, pawnRotationSpeedScaleFactor);
        }

        // Clearing the path means the next StartPawnTracking starts fresh and does not join onto
        // an old path.
        this.CurrentPath = null;
    }

    /// <summary>
    /// Starts the pawn tracking.
    /// </summary>
    /// <param name="path">The current path.</param>
    /// <param name="reorientationNeeded">Determines whether a reorientation is needed on movement starts</param>
    /// <param name="finalOrientation">Optional, would like a specific orientation on final position reached.</param>
    /// <param name="flags">Provides the original pathfinding flags.</param>
    /// <param name="catchUpOldPath">Provides a value indicating whether the pawns should catch up on the old path or 
    /// withdraw to the final position.</param>
    /// <param name="pawnRotationSpeedScaleFactor">The unit rotation speed.</param>
    public void StartPawnTracking(
        WorldPosition[] path,
        double estimatedTimeOfArrival,
        bool reorientationNeeded,
        WorldOrientation finalOrientation = WorldOrientation.Undefined,
        PathfindingFlags flags = PathfindingFlags.None,
        bool catchUpOldPath = true,
        float pawnRotationSpeedScaleFactor = 1.0f)
    {
        // At least two tiles are needed, because the first segment's heading is taken from path[0]
        // to path[1].
        if (path == null || path.Length < 2)
        {
            return;
        }

        // Stays true unless the path had to be joined onto the old one. Only a path that was not
        // joined gets the staggered start delay per pawn.
        bool faultlessManouver = true;

        if (this.CurrentPath != null && catchUpOldPath)
        {
            // The catch-up tile is the tile under the first alive pawn. If no pawn is alive, it
            // falls back to the unit's own tile.
            var catchUpPosition = this.WorldPosition;
            for (int i = 0; i < this.WorldPawns.Length; i++)
            {
                T worldPawn = this.WorldPawns[i];
                if (worldPawn == null || worldPawn.IsAlive == false)
                {
                    continue;
                }

                catchUpPosition = this.GlobalPositionningService.GetWorldPosition(worldPawn.PositionCurrent);
                break;
            }

            // When the new path does not start where the pawns are, the part of the old path from
            // the pawns' tile up to, but not including, the unit's tile is put in front of it.
            // Example: old [A,B,C,D], unit at C, pawns at B, new [C,E] gives [B,C,E].
            if (path[0] != catchUpPosition)
            {
                faultlessManouver = false;
                List<WorldPosition> joinedPath = new List<WorldPosition>();
                bool addToCurrentPath = false;
                for (int i = 0; i < this.CurrentPath.Length; i++)
                {
                    // The walk ends at the unit's tile even if the pawns' tile was never found. In
                    // that case nothing is added and the new path is used as given.
                    if (this.CurrentPath[i] == this.WorldPosition)
                    {
                        break;
                    }

                    if (this.CurrentPath[i] == catchUpPosition)
                    {
                        addToCurrentPath = true;
                    }



                    if (addToCurrentPath)
                    {
                        joinedPath.Add(this.CurrentPath[i]);
                    }
                }

                joinedPath.AddRange(path);
                path = joinedPath.ToArray();
            }
        }

        this.CurrentPath = path;

        List<Vector3> waypoints = new List<Vector3>();

        // GetValidPosition is applied to every tile read from the path before it is used for an
        // orientation or direction.
        var from = WorldPosition.GetValidPosition(path[0], this.WorldPositionningService.World.WorldParameters);
        var to = WorldPosition.GetValidPosition(path[1], this.WorldPositionningService.World.WorldParameters);
        var unitOrientation = this.WorldPositionningService.GetOrientation(from, to);

        var formation = this.WorldFormation.Rotate(unitOrientation);
        var direction = this.WorldPositionningService.GetDirection(from, to);
        // Reoriente is given the formation rotated to the first segment's heading. It reassigns
        // slots and stores that formation, so the loop below already uses the new indices.
        if (reorientationNeeded)
        {
            this.Reoriente(formation, direction);
        }

        for(int i = 0; i < this.WorldPawns.Length; i++)
        {
            T worldPawn = this.WorldPawns[i];
            if (worldPawn == null || worldPawn.IsAlive == false)
            {
                continue;
            }

            if (path.Length <= 1)
            {
                worldPawn.Track(new Vector3[0], Game.Time, 0f, unitOrientation, pawnRotationSpeedScaleFactor);
                continue;
            }

            waypoints.Clear();
            int worldFormationPositionIndex = this.WorldPawns[i].FormationIndex;
            // Waypoints are in this object's local space. They start at the pawn's current local
            // position, and each later point is a slot plus the offset from the unit's tile to a
            // path tile.
            waypoints.Add(worldPawn.transform.localPosition);

            for (int pathIndex = 0; pathIndex < path.Length - 1; pathIndex++)
            {
                from = WorldPosition.GetValidPosition(path[pathIndex], this.WorldPositionningService.World.WorldParameters);
                to = WorldPosition.GetValidPosition(path[pathIndex + 1], this.WorldPositionningService.World.WorldParameters);
                unitOrientation = this.WorldPositionningService.GetOrientation(from, to);

                formation = this.WorldFormation.Rotate(unitOrientation);
                direction = this.WorldPositionningService.GetDirection(from, to);

                // Only pawns on the left or right flank of the segment heading get the obstacle
                // check below. Center pawns never get an exit waypoint.
                var pawnPosition = this.GetPawnPosition(unitOrientation, formation.WorldFormationPositions[worldFormationPositionIndex]);

                bool mountPoint = false;
                if (pawnPosition == PawnPosition.Left)
                {
                    // A left-flank pawn checks the tile beside the start tile one orientation step
                    // away (Rotate(1)), and a right-flank pawn checks the step the other way
                    // (Rotate(-1)).
                    var nextTile = this.WorldPositionningService.GetNeighbourTile(from, unitOrientation.Rotate(1));
                    if (nextTile.IsValid)
                    {
                        // If that side tile cannot be reached from either end of the segment, the
                        // pawn first walks to an exit point on the start tile's edge instead of
                        // cutting straight across.
                        if (this.PathfindingService.IsTransitionPassable(from, nextTile, this.Unit, flags, null) == false ||
                            this.PathfindingService.IsTransitionPassable(to, nextTile, this.Unit, flags, null) == false)
                        {
                            mountPoint = true;
                        }
                    }
                }
                else if (pawnPosition == PawnPosition.Right)
                {
                    var nextTile = this.WorldPositionningService.GetNeighbourTile(from, unitOrientation.Rotate(-1));
                    if (nextTile.IsValid)
                    {
                        if (this.PathfindingService.IsTransitionPassable(from, nextTile, this.Unit, flags, null) == false ||
                            this.PathfindingService.IsTransitionPassable(to, nextTile, this.Unit, flags, null) == false)
                        {
                            mountPoint = true;
                        }
                    }
                }

                // All segments except the last one place the pawn on the next tile according to
                // the heading of the segment after it. The last segment is handled in the else
                // branch.
                if (pathIndex < path.Length - 2)
                {
                    if (mountPoint)
                    {
                        // The exit point is measured from the start tile of the segment, before
                        // the waypoint on the destination tile is added.
                        waypoints.Add(this.GetExitWaypoint(unitOrientation, formation.WorldFormationPositions[worldFormationPositionIndex]) + this.OffsetRelative(from));
                    }

                    var followingWorldPosition = WorldPosition.GetValidPosition(path[pathIndex + 2], this.WorldPositionningService.World.WorldParameters);
                    var followingOrientation = this.WorldPositionningService.GetOrientation(to, followingWorldPosition);

                    if (unitOrientation == followingOrientation)
                    {
                        // The subsequent world position has the same orientation as the one we compose.
                        waypoints.Add(formation.WorldFormationPositions[worldFormationPositionIndex] + this.OffsetRelative(to));
                    }
                    else
                    {
                        // The subsequent world position has a different orientation and we compose a turn

                        #region Compose Turn Maneouver

                        var turnDirection = unitOrientation.LerpDirection(followingOrientation);
                        // Each Lerp step turns the heading by one orientation step toward the next
                        // heading. The slot for each intermediate heading is added on the
                        // destination tile, so the pawn swings around the tile center during the
                        // turn. The last point added is the slot for the new heading.
                        while (unitOrientation != followingOrientation)
                        {
                            unitOrientation = unitOrientation.Lerp(followingOrientation);
                            var intermediateFormation = this.WorldFormation.Rotate(unitOrientation);
                            var intermediatePosition = intermediateFormation.WorldFormationPositions[worldFormationPositionIndex];
                            waypoints.Add(intermediatePosition + this.OffsetRelative(to));
                        }

                        #endregion

                        // For a turn of two steps, a center pawn, or a flank pawn on the side
                        // named by the condition for that turn direction, loses the last turn
                        // waypoint added in the loop. The formation used here is the one rotated
                        // for this segment, before the turn.
                        if (Math.Abs(turnDirection) == 2)
                        {
                            var finalPawnPosition = this.GetPawnPosition(formation.WorldOrientation, formation.WorldFormationPositions[worldFormationPositionIndex]);
                            if ((finalPawnPosition == PawnPosition.Right && turnDirection < 0) ||
                                (finalPawnPosition == PawnPosition.Left && turnDirection > 0) ||
                                (finalPawnPosition == PawnPosition.Center))
                            {
                                waypoints.RemoveAt(waypoints.Count - 1);
                            }
                        }
                    }
                }
                else
                {
                    if (pathIndex == path.Length - 2)
                    {
                        if (mountPoint)
                        {
                            waypoints.Add(this.GetExitWaypoint(unitOrientation, formation.WorldFormationPositions[worldFormationPositionIndex]) + this.OffsetRelative(from));
                        }

                        // With no requested final orientation, the pawn stops in its slot for the
                        // last segment's heading. Otherwise it stops in the slot for
                        // finalOrientation, and that orientation is passed to Track.
                        if (finalOrientation == WorldOrientation.Undefined)
                        {
                            waypoints.Add(formation.WorldFormationPositions[worldFormationPositionIndex] + this.OffsetRelative(to));
                        }
                        else
                        {
                            var lastFormation = this.WorldFormation.Rotate(finalOrientation);
                            waypoints.Add(lastFormation.WorldFormationPositions[worldFormationPositionIndex] + this.OffsetRelative(to));
                            unitOrientation = finalOrientation;
                        }
                    }
                }
            }

            if (waypoints.Count > 0)
            {
                float delay = 0f;
                if (faultlessManouver && this.WorldPawns.Length > 1)
                {
                    // The start is staggered by slot index. 2 * index / count is integer division,
                    // so with 4 pawns, index 3 gives 6 / 4 = 1, times 0.3 = 0.3 seconds, plus a
                    // random 0 to 0.4 seconds. With 4 pawns, indices 0 and 1 get no fixed part at
                    // all.
                    delay = 2 * worldFormationPositionIndex / this.WorldPawns.Length * 0.3f + UnityEngine.Random.Range(0f, 0.4f);
                }
                // The orientation passed is the last value unitOrientation took in the segment
                // loop: the final orientation if one was requested, otherwise the last segment's
                // heading.
                worldPawn.Track(waypoints.ToArray(), estimatedTimeOfArrival, delay, unitOrientation, pawnRotationSpeedScaleFactor);
            }
            else
            {
                worldPawn.Track(new Vector3[0], Game.Time, 0f, unitOrientation, pawnRotationSpeedScaleFactor);
            }
        }
    }

    /// <summary>
    /// Places the dummy at the mean world position of the alive pawns and turns its forward
    /// slightly toward the direction it moved.
    /// </summary>
    public void UpdatePawnBarycenter()
    {
        if (this.transform.parent == null)
        {
            return; // editor support
        }
        if (this.WorldPawns == null)
        {
            return; // editor support
        }        
        if (this.transform.parent == null)
        {
            return ; // editor support
        }
        if (this.PawnBarycenterDummy == null)
        {
            return;
        }

        // Re-parented on each call so the dummy follows this object if it is moved under a new
        // parent after Ignite.
        this.PawnBarycenterDummy.transform.parent = this.transform.parent;

        Vector3 barycenter = Vector3.zero;
        int aliveCount = 0;
        for (int i = 0; i < this.WorldPawns.Length; i++)
        {
            T pawn = this.WorldPawns[i];
            if (pawn.IsAlive)
            {
                barycenter += pawn.transform.position;
                aliveCount++;
            }
        }

        if (aliveCount > 0)
        {
            barycenter /= aliveCount;

            // The forward changes only when the dummy actually moved. It moves 10% of the way from
            // the old forward toward the movement direction on each call, which smooths turning
            // over several frames.
            if (Vector3.Distance(this.PawnBarycenterDummy.transform.position, barycenter) > 0)
            {
                var newForward = (barycenter - this.PawnBarycenterDummy.transform.position).normalized;
                newForward = Vector3.Lerp(this.PawnBarycenterDummy.transform.forward, newForward, 0.1f);
                this.PawnBarycenterDummy.transform.forward = newForward;
            }

            // When no pawn is alive, the dummy keeps its last position and forward.
            this.PawnBarycenterDummy.transform.position = barycenter;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Set in Awake so the value exists before Ignite runs IgnitePawns, which copies it into
        // each pawn's animator.
        this.SpeedScaleFactor = 1f;
    }

    protected virtual void Update()
    {
        this.UpdatePawnBarycenter();

        // The unit counts as moving while any one pawn is tracking, and as stopped only when none
        // are.
        bool isPawnCurrentlyMoving = false;
        for (int i = 0; i < this.WorldPawns.Length; i++)
        {
            T pawn = this.WorldPawns[i];
            isPawnCurrentlyMoving |= pawn.IsTracking;
        }

        if (this.lastIsPawnCurrentlyMoving != isPawnCurrentlyMoving)
        {
            if (isPawnCurrentlyMoving)
            {
                this.OnMoveStart();
            }
            else
            {
                this.OnMoveStop();
            }
        }

        this.lastIsPawnCurrentlyMoving = isPawnCurrentlyMoving;
    }

    protected virtual void OnMoveStop()
    {
        // The stop is passed on only when the unit's garrison is an Army. Any other garrison type
        // gets no notice.
        if (Unit == null)
            return;

        if (Unit.Garrison == null)
            return;
        
        if (!(Unit.Garrison is Army))
            return;

        var realArmy = Unit.Garrison as Army;
        realArmy.OnMoveStop();
    }

    protected virtual void OnMoveStart()
    {
        // nothing to do in here.
    }

    /// <summary>
    /// Gets the exit Unity waypoint.
    /// </summary>
    /// <param name="formationOrientation">Provides the formation's world orientation.</param>
    /// <param name="pawnPosition">Provides the pawn's world formation local position.</param>
    /// <returns>Returns the next exit waypoint.</returns>
    protected Vector3 GetExitWaypoint(WorldOrientation formationOrientation, WorldFormationPosition pawnPosition)
    {
        // Each orientation step is 60 degrees. Flank pawns shift the exit angle by 15 degrees
        // toward their own side: with orientation 2, a left pawn exits at 135 degrees and a right
        // pawn at 105.
        float worldAngle = 60 * (int)formationOrientation;
        var left = this.GetPawnPosition(formationOrientation, pawnPosition);
        if (left == PawnPosition.Left)
        {
            worldAngle = worldAngle + 15f;
        }
        else if (left == PawnPosition.Right)
        {
            worldAngle = worldAngle - 15f;
        }
        // The exit point lies half a hexagon width from the tile center, at the computed angle
        // measured counter-clockwise. It is returned as a Vector3 offset to be added to a tile
        // offset.
        return new WorldFormationPosition(Cyrotor.Unity.Math.Hexagon.One.Width / 2.0f, worldAngle, clockwise: false);
    }

    /// <summary>
    /// Gets the relative pawn position in world orientation.
    /// </summary>
    /// <param name="formationOrientation">Provides the world formation's orientation.</param>
    /// <param name="pawnPosition">Provides the pawn's world formation position.</param>
    /// <returns>Returns the relative pawn position.</returns>
    protected PawnPosition GetPawnPosition(WorldOrientation formationOrientation, WorldFormationPosition pawnPosition)
    {
        // The pawn's slot angle is taken relative to the formation heading and brought into the
        // range 0 to 360. Example: heading 1 (60 degrees) and slot angle 0 give -60, which becomes
        // 300, so the pawn is on the right.
        float formationAngle = 60 * (int)formationOrientation;
        var pawnAngle = pawnPosition.AngleInDegrees;
        formationAngle = this.Modulo(formationAngle);
        pawnAngle = this.Modulo(pawnAngle);

        pawnAngle -= formationAngle;
        pawnAngle = this.Modulo(pawnAngle);
        // Both bands include their edges. Angles within 30 degrees of straight ahead (330 to 30)
        // or straight behind (150 to 210) count as center.
        if (pawnAngle >= 30f && pawnAngle <= 150f)
        {
            return PawnPosition.Left;
        }

        if (pawnAngle <= 330f && pawnAngle >= 210f)
        {
            return PawnPosition.Right;
        }

        return PawnPosition.Center;
    }

    protected virtual IEnumerator IgnitePawns(Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        // An embarked unit is shown as a single pawn with the sails mapping, whatever its
        // pawn-count property says.
        var sails = this.Unit.Embarked;
        var numberOfPawns = Mathf.RoundToInt(this.Unit.GetPropertyValue(SimulationProperties.NumberOfPawns));
        if (sails)
        {
            numberOfPawns = 1;
        }

        this.WorldFormation = WorldFormation.GetFormation(this.WorldOrientation, numberOfPawns, WorldFormation.WorldFormationType.Normal);
        // The array is sized from the formation's slot count, and slot i is the spawn position of
        // pawn i.
        this.WorldPawns = new T[this.WorldFormation.WorldFormationPositions.Length];

        var context = new InterpreterContext(this.Unit.SimulationObject);
        Diagnostics.Assert(this.Unit.UnitDesign != null);
        // The body definition name and, when embarked, the Sails flag are registered in the
        // context for the mapping service to use when it picks the prefab.
        context.Register("BodyDefinitionName", this.Unit.UnitDesign.UnitBodyDefinitionReference.Name);
        
        GameObject pawnGameObject = null;
        GameObject pawnGameObjectModel = null;
        string mappingName = "WorldPawn";
        if (sails)
        {
            mappingName = "WorldPawn.Sails";
            context.Register("Sails", true);
        }

        for (int i = 0; i < this.WorldFormation.WorldFormationPositions.Length; i++)
        {
            // Only the first pawn comes from the mapping service. The others are clones of that
            // first instance, so all pawns share one prefab choice.
            if (pawnGameObjectModel == null)
            {
                pawnGameObjectModel = this.WorldEntityMappingService.Instantiate(this.Unit, mappingName, context);
                if (pawnGameObjectModel == null)
                {
                    Diagnostics.LogError("Pawn prefab is null; failed to instanciate a world entity of mapping type 'WorldPawn'.");
                    // A failed mapping leaves this slot null and retries on the next slot. Later
                    // loops that skip nulls, such as Release, depend on that.
                    continue;
                }
                pawnGameObject = pawnGameObjectModel;
            }
            else
            {
                pawnGameObject = UnityEngine.Object.Instantiate(pawnGameObjectModel);
            }

            pawnGameObject.transform.parent = this.transform;
            pawnGameObject.transform.localPosition = this.WorldFormation.WorldFormationPositions[i];
            pawnGameObject.transform.localRotation = this.WorldOrientation.ToQuaternion();
            var worldPawn = pawnGameObject.GetComponent<T>();
            if (worldPawn == null)
            {
                // The pawn component is added when the prefab lacks it, so every filled slot holds
                // a T.
                worldPawn = pawnGameObject.AddComponent<T>();
            }
            this.WorldPawns[i] = worldPawn;
        }

        var needRise = this.Unit.UnitDesign.Tags.Contains(DownloadableContent9.TagColossus);

        for (int i = 0; i < this.WorldPawns.Length; i++)
        {
            var worldPawn = this.WorldPawns[i];
            if (worldPawn != null)
            {
                // Pawns are ignited one after another, each yielding before the next starts.
                // FormationIndex is set to the array index, so at first each pawn's slot matches
                // its position in the array.
                yield return worldPawn.Ignite(this.Unit, i, false, serviceProvider);
                worldPawn.FormationIndex = i;

                if (worldPawn.AnimatorConstraint != null)
                {
                    worldPawn.AnimatorConstraint.AnimationSpeedScaleFactorWanted = this.SpeedScaleFactor;
                    worldPawn.AnimatorConstraint.NeedRise = needRise;
                }
            }
        }
    }

	/// <summary>
	/// Returns the angle as a non-negative value below 360.
	/// </summary>
	/// <param name="angle">The angle value.</param>
	/// <returns>Returns a non-negative angle.</returns>
    protected float Modulo(float angle)
    {
        // Adds 360 until the angle is not negative, then reduces it below 360. For example, -30
        // becomes 330 and 725 becomes 5.
        while (angle < 0)
        {
            angle += 360f;
        }
        angle %= 360;
        return angle;
    }

	/// <summary>
	/// Gets the offset between the pawn's position and the specified one, in Unity space, ignoring 
    /// the elevation dimension.
	/// </summary>
	/// <param name="worldPosition">Provides a world position.</param>
	/// <returns>Returns the offset between the pawn's position and the specified one, in Unity space.</returns>
    protected Vector3 OffsetRelative(WorldPosition worldPosition)
    {
        // The result is the horizontal vector from the unit's current tile to the given tile. It
        // turns formation slots, which are relative to a tile center, into positions local to this
        // object, which sits at the unit's tile.
        var a = this.GlobalPositionningService.Get3DPosition(this.WorldPosition);
        var b = this.GlobalPositionningService.Get3DPosition(worldPosition);
        return new Vector3(b.x - a.x, 0, b.z - a.z);
    }

    protected virtual void OnEnable()
    {
        // On enable, this object is moved back onto its parent's origin and each alive pawn is put
        // back in its slot and heading, with its target set to that slot, so a re-enabled unit
        // starts at rest in formation.
        this.transform.localPosition = Vector3.zero;
        if (this.WorldPawns != null)
        {
            for (int i = 0; i < this.WorldPawns.Length; i++)
            {
                if (this.WorldPawns[i].IsAlive)
                {
                    this.WorldPawns[i].transform.localPosition = this.WorldFormation.WorldFormationPositions[this.WorldPawns[i].FormationIndex];
                    this.WorldPawns[i].transform.localRotation = this.WorldOrientation.ToQuaternion();

                    this.WorldPawns[i].TargetPosition = this.WorldFormation.WorldFormationPositions[this.WorldPawns[i].FormationIndex];
                }
            }
        }

    }

    private void Unit_UnitRetrofited(object sender, EventArgs e)
    {
        // After the unit is retrofitted, every pawn resets its body stance.
        for (int i = 0; i < this.WorldPawns.Length; ++i)
        {
            this.WorldPawns[i].ResetBodyStance();
        }
    }

    private void Unit_WorldTerrainDamageReceived(object sender, EventArgs e)
    {
        // A sound is played only when an AudioEmitter sits on the same object. Without one the
        // event is ignored.
        var emitter = this.GetComponent<AudioEmitter>();
        if (emitter!=null)
        emitter.PlayEvent((StaticString)"Sfx/VFX/VFX_LavaHit");
    }
}
