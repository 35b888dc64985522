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

    /// <summary>
    /// Sets the animator's Sub flag: true shows the submerged pose, false the surfaced pose.
    /// </summary>
    public override Alteration.Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Alteration.Events.AppearUponCreation || eventName == Alteration.Events.UnitPositionChanged || eventName == Alteration.Events.BattleEnd)
        {
            // Submerged unless a valid position with terrain height of -1 or more is found. A pawn
            // with no unit stays submerged.
            bool flag = true;
            WorldPawn component = base.GetComponent<WorldPawn>();
            if (component != null && component.Unit != null)
            {
                // Units tagged temporary keep their current pose, and the animator is not touched.
                if (component.Unit.SimulationObject.Tags.Contains(DepartmentOfDefense.TagTemporary))
                {
                    return base.HandleEvent(eventName, parameters);
                }
                flag = true;
                WorldPosition invalid = WorldPosition.Invalid;
                // A WorldPosition passed as the first parameter wins over the garrison's own
                // position.
                if (parameters != null && parameters.Length != 0 && parameters[0] is WorldPosition)
                {
                    invalid = (WorldPosition)parameters[0];
                }
                else
                {
                    IGarrisonWithPosition garrisonWithPosition = component.Unit.Garrison as IGarrisonWithPosition;
                    if (garrisonWithPosition != null)
                    {
                        invalid = garrisonWithPosition.WorldPosition;
                    }
                }
                if (invalid.IsValid)
                {
                    sbyte terrainHeight = this.worldPositionningService.GetTerrainHeight(invalid);
                    // Heights of -1 and above count as shallow enough to surface. Only lower
                    // heights submerge.
                    if (terrainHeight >= -1)
                    {
                        flag = false;
                    }
                }
            }
            WorldPawnAnimatorConstraint component2 = base.GetComponent<WorldPawnAnimatorConstraint>();
            if (component2 != null && component2.Animator != null)
            {
                component2.Animator.SetBool("Sub", flag);
            }
        }
        return base.HandleEvent(eventName, parameters);
    }
}
