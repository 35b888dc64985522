/*
 * Shared behavior-tree steps for raider armies: choose a roaming target on the water region's
 * border, compute a path to it, and follow that path. The target lives in
 * RaidersArmy.RoamingNextPosition and the path in PathToRoamingPosition. ChooseRoamingPosition or
 * HasValidLookAtPosition must therefore set the target before ComputePathToRoamingPosition runs,
 * and MoveRoaming follows whatever path was stored last. Each army step fails for armies that are
 * not a RaidersArmy.
 */
using System;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Movement;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Framework;
public abstract class RaidersBehavior : BaseNavyBehavior
{
    protected RaidersBehavior()
    {
    }


    public BehaviorNodeReturnCode ComputePathToRoamingPosition(BaseNavyArmy army)
    {

        RaidersArmy RaidersArmy = army as RaidersArmy;
        if (RaidersArmy == null)
        {
            return BehaviorNodeReturnCode.Failure;
        }
        if (this.HasValidRoamingPosition(army) == false)
            return BehaviorNodeReturnCode.Failure;

        // The previous path is passed to the base method along with the target. A default result
        // means no route was found, and clearing the target makes the roaming tree choose again on
        // its next pass.
        RaidersArmy.PathToRoamingPosition = base.ComputePathToPosition(army, RaidersArmy.RoamingNextPosition, RaidersArmy.PathToRoamingPosition);
        if (RaidersArmy.PathToRoamingPosition == default(WorldPath))
        {
            RaidersArmy.RoamingNextPosition = WorldPosition.Invalid;
            return BehaviorNodeReturnCode.Failure;
        }
        return BehaviorNodeReturnCode.Success;
    }

    public BehaviorNodeReturnCode ChooseRoamingPosition(BaseNavyArmy army)
    {
        RaidersArmy RaidersArmy = army as RaidersArmy;
        if(RaidersArmy == null)
        {
            return BehaviorNodeReturnCode.Failure;
        }

        // GetRandomRoamingPosition reads the commander's region data, so a missing commander fails
        // here.
        if (army.Commander == null)
        {
            return BehaviorNodeReturnCode.Failure;
        }

        WorldPosition position = this.GetRandomRoamingPosition(RaidersArmy);
        if (position.IsValid)
        {
            RaidersArmy.RoamingNextPosition = position;
            return BehaviorNodeReturnCode.Success;
        }
        return BehaviorNodeReturnCode.Failure;
    }

    protected bool HasValidRoamingPosition(BaseNavyArmy army)
    {
        return HasValidRoamingPosition(army as RaidersArmy);
    }

    protected bool HasValidRoamingPosition(RaidersArmy raidersArmy)
    {
        if (raidersArmy == null)
        {
            return false;
        }
        if (raidersArmy.RoamingNextPosition.IsValid == false)
            return false;

        return true;
    }

    protected bool HasValidLookAtPosition(BaseNavyArmy army)
    {
        return HasValidLookAtPosition(army as RaidersArmy);
    }
    protected bool HasValidLookAtPosition(RaidersArmy raidersArmy)
    {
        if (raidersArmy == null)
        {
            return false;
        }
        if (!(raidersArmy.CurrentMainTask is RaidersTask_LookAt))
            return false;

        // Besides checking, this copies the look-at task's target into RoamingNextPosition, which
        // ComputePathToRoamingPosition then paths to.
        raidersArmy.RoamingNextPosition = ((RaidersTask_LookAt)raidersArmy.CurrentMainTask).GetTargetPosition();
        if (raidersArmy.RoamingNextPosition.IsValid == false)
            return false;

        return true;
    }
    /// <summary>
    /// Returns the first district of the city that stands on an ocean tile, or null if none does.
    /// </summary>
    private District GetDistrictOnOcean(City city)
    {
        for (int i = 0; i < city.Districts.Count; i++)
        {
            if (this.worldPositionService.IsOceanTile(city.Districts[i].WorldPosition))
            {
                return city.Districts[i];
            }
        }
        return null;
    }

    private WorldPosition GetRandomRoamingPosition(RaidersArmy army)
    {
        int max = 0;
        WorldPosition position = WorldPosition.Invalid;
        // The seed joins the garrison GUID, cast down to an int, with the water region index. The
        // same army in the same region therefore draws the same strides, and from the same spot it
        // gets the same target on each call.
        int id = (int)(ulong)army.Garrison.GUID;
        System.Random rand = new System.Random(id + army.Commander.RegionData.WaterRegionIndex);

        for (int i = 0; i < army.Commander.RegionData.WaterRegion.Borders.Length; i++)
        {
            // Next(3, 10) excludes 10, so each border is sampled every 3 to 9 positions. For
            // example, a stride of 4 over 10 positions looks at indexes 0, 4 and 8.
            int skip = rand.Next(3, 10);
            Region.Border RegionBorder = army.Commander.RegionData.WaterRegion.Borders[i];
            for (int j = 0; j < RegionBorder.WorldPositions.Length; j += skip)
            {
                int distance = worldPositionService.GetDistance(army.Garrison.WorldPosition, RegionBorder.WorldPositions[j]);
                // Keeps the farthest sampled position. Because max starts at 0, a position at
                // distance 0 never wins, and with no borders the result stays Invalid.
                if (max < distance)
                {
                    max = distance;
                    position = RegionBorder.WorldPositions[j];
                }
            }
        }

        return position;
    }

    public Order MoveRoaming(BaseNavyArmy army)
    {
        // No order is built when the army has no movement left or is not a RaidersArmy.
        if (!this.HasMovementLeft(army))
        {
            return null;
        }
        RaidersArmy RaidersArmy = army as RaidersArmy;
        if(RaidersArmy == null)
        {
            return null;
        }
        return this.FollowPath(army, RaidersArmy.PathToRoamingPosition);
    }
}
