/*
 * Sets the pawn animator's "Sub" bool when the pawn appears, when its unit's position changes, or
 * when a battle ends, so the pawn shows as submerged or surfaced. The position comes from the
 * event's first parameter when it is a WorldPosition, otherwise from the unit's garrison. A
 * terrain height of -1 or more means surfaced; anything lower, or a missing pawn, unit or valid
 * position, means submerged. Units tagged temporary are skipped and their animator is left
 * unchanged.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.AlterationController;

public class Alteration_Submersible : Alteration
{
    private readonly StaticString name = new StaticString("Alteration_Submersible");

    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.AppearUponCreation || eventName == Alteration.Events.UnitPositionChanged || eventName == Alteration.Events.BattleEnd)
        {
            bool isSubmerged = true;
            WorldPawn worldPawn = base.GetComponent<WorldPawn>();
            if (worldPawn != null && worldPawn.Unit != null)
            {
                // Temporary units return before the animator is touched.
                if (worldPawn.Unit.SimulationObject.Tags.Contains(DepartmentOfDefense.TagTemporary))
                {
                    return base.HandleEvent(eventName, parameters);
                }
                isSubmerged = true;
                WorldPosition worldPosition = WorldPosition.Invalid;
                if (parameters != null && parameters.Length != 0 && parameters[0] is WorldPosition)
                {
                    worldPosition = (WorldPosition)parameters[0];
                }
                else
                {
                    IGarrisonWithPosition garrisonWithPosition = worldPawn.Unit.Garrison as IGarrisonWithPosition;
                    if (garrisonWithPosition != null)
                    {
                        worldPosition = garrisonWithPosition.WorldPosition;
                    }
                }
                if (worldPosition.IsValid)
                {
                    sbyte terrainHeight = this.worldPositionningService.GetTerrainHeight(worldPosition);
                    // For example, a height of -2 keeps the pawn submerged, while -1 or 0 brings
                    // it to the surface.
                    if (terrainHeight >= -1)
                    {
                        isSubmerged = false;
                    }
                }
            }
            WorldPawnAnimatorConstraint animatorConstraint = base.GetComponent<WorldPawnAnimatorConstraint>();
            if (animatorConstraint != null && animatorConstraint.Animator != null)
            {
                animatorConstraint.Animator.SetBool("Sub", isSubmerged);
            }
        }
        return base.HandleEvent(eventName, parameters);
    }
}
