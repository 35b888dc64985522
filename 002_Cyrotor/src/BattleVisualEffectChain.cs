/*
 * Plays a named visual FX as a chain that hops from the casting unit to the targets of one of its
 * active battle effects, one hop per delay. The constructor finds the targets in the encounter and
 * orders their tiles greedily by propagation distance into the positions queue. Update, called
 * each frame, takes one tile off the queue every time the delay elapses and notifies the caster's
 * alteration controller with the FX name, the tile and a direction. IsFinished becomes true once
 * the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class BattleVisualEffectChain
{
    /// <summary>
    /// Queue of tiles still to be played, in chain order; the first entry is the caster's own tile,
    /// and Update removes entries from the front.
    /// </summary>
    protected List<WorldPosition> positions;

    protected float propagationDelay;

    /// <summary>
    /// Time.time of the last hop, or of construction; the next hop waits until more than
    /// propagationDelay seconds have passed since it.
    /// </summary>
    protected float lastFxPlayedTime;

    protected string visualFxName;

    protected WorldBattleUnit worldBattleUnit;

    protected IGlobalPositionningService positionService;

    /// <summary>
    /// Tile handled on the previous hop, WorldPosition.Invalid before the first one.
    /// </summary>
    protected WorldPosition lastPosition;

    /// <summary>
    /// 
    /// </summary>
    /// <param name="visualFxName"></param>
    /// <param name="effectNameString"></param>
    /// <param name="propagationDistance"></param>
    /// <param name="propagationDelay"></param>
    /// <param name="worldBattleUnit"></param>
    /// <param name="worldParameters"></param>
    /// <param name="positionService"></param>
    public BattleVisualEffectChain(string visualFxName, string effectNameString, int propagationDistance, float propagationDelay, WorldBattleUnit worldBattleUnit, WorldParameters worldParameters, IGlobalPositionningService positionService)
    {
        var effectName = new StaticString(effectNameString);
        this.propagationDelay = propagationDelay;
        this.worldBattleUnit = worldBattleUnit;
        this.visualFxName = visualFxName;
        this.positionService = positionService;

        this.positions = new List<WorldPosition>();

        var targetList = new List<EncounterUnit>();

        EncounterUnit castingUnit = null;
        // Finds the encounter unit matching the caster by unit GUID, stopping at the first
        // contender that contains it.
        for (int i = 0; i < this.worldBattleUnit.WorldEncounter.Encounter.Contenders.Count && castingUnit == null; i++)
        {
            castingUnit = this.worldBattleUnit.WorldEncounter.Encounter.Contenders[i].EncounterUnits.FirstOrDefault(encounterUnit => encounterUnit.Unit.GUID == this.worldBattleUnit.Unit.GUID);
        }

        // GUIDs of the units targeted by the caster's active battle effects whose name equals
        // effectName; several effects may give the same GUID.
        var targetsGUID = castingUnit.ActiveBattleEffects
            .ToList()
            .FindAll(battleEffect => battleEffect.BattleEffectName == effectName)
            .Select(battleEffect => battleEffect.TargetGUID)
            .ToList();

        for (int i = 0; i < this.worldBattleUnit.WorldEncounter.Encounter.Contenders.Count; i++)
        {
            // Collects every encounter unit, on any contender, whose GUID is in that list.
            targetList.AddRange(this.worldBattleUnit.WorldEncounter.Encounter.Contenders[i].EncounterUnits.FindAll(encounterUnit => targetsGUID.Contains(encounterUnit.Unit.GUID)));
        }

        // With no target, positions stays empty, so IsFinished is true at once.
        if (targetList.Count == 0)
        {
            /// End of the effect
            return;
        }

        WorldPosition startPosition = this.worldBattleUnit.WorldPosition;
        var orderedTargetList = new List<WorldPosition>();
        // The start tile sits at index 0 and is 0 away from itself, so with a non-negative
        // propagationDistance the first pass moves it into positions first.
        orderedTargetList.Add(startPosition);
        orderedTargetList.AddRange(targetList.Select(targetEncounterUnit =>
        {
            return targetEncounterUnit.WorldPosition;
        }));

        // look for a path to each unvisited point within the propagation distance
        var pointWasInserted = true;
        // Each pass takes the first remaining tile in list order, not the nearest, that lies
        // within propagationDistance of the last chosen tile, then restarts from it. Tiles never
        // reached stay out of the chain. Example with distance 2: caster at A, target B 3 from A
        // and 1 from C, target C 2 from A gives A, C, B.
        while (pointWasInserted)
        {
            pointWasInserted = false;
            for (int i = 0; i < orderedTargetList.Count; i++)
            {
                WorldPosition targetPosition = orderedTargetList[i];

                if (WorldPosition.GetDistance(startPosition, targetPosition, worldParameters.IsCyclicWorld, worldParameters.Columns) > propagationDistance)
                {
                    continue;
                }

                this.positions.Add(targetPosition);
                // The break that follows is needed because removal shifts the indices; the while
                // loop rescans from index 0.
                orderedTargetList.RemoveAt(i);
                startPosition = targetPosition;
                pointWasInserted = true;
                break;
            }
        }

        lastFxPlayedTime = Time.time;
        this.lastPosition = WorldPosition.Invalid;
    }

    public bool IsFinished
    {
        get
        {
            return this.positions == null || this.positions.Count == 0;
        }
    }

    public void Update()
    {
        if (this.positions.Count == 0)
        {
            return;
        }

        // At most one hop per call, even if several delays have passed since the last frame.
        if (Time.time - lastFxPlayedTime > propagationDelay)
        {
            var direction = Vector3.up;
            WorldPosition nextPosition = positions[0];

            bool lastPositionSelected = false;
            if (this.positions.Count > 1)
            {
                // Points from this tile toward the next queued tile; with one tile left the
                // direction stays Vector3.up.
                direction = this.positionService.Get3DPosition(this.positions[1]) - this.positionService.Get3DPosition(nextPosition);
            }
            else if (this.lastPosition != WorldPosition.Invalid)
            {
                // When only one tile remains and an earlier tile was already handled, no FX is
                // played for it, though it is still removed below. A chain of a single tile plays
                // it with the up direction.
                lastPositionSelected = true;
            }

            if (!lastPositionSelected)
            {
                direction.Normalize();
                this.worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.AlterationDefaultFx, visualFxName, nextPosition, direction);
            }

            // The tile is removed whether or not it was played, so the chain always advances.
            positions.RemoveAt(0);
            this.lastPosition = nextPosition;
            lastFxPlayedTime = Time.time;
        }
    }
}
