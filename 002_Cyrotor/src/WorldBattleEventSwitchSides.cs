using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class WorldBattleEventSwitchSides : WorldBattleEvent<WorldBattleUnit>
{
    private GameEntityGUID NewContenderGUID { get; set; }
    
    public WorldBattleEventSwitchSides(WorldBattleUnit context, UnitSwitchSidesInstruction switchSidesInstruction)
        : base(context)
    {
        this.NewContenderGUID = switchSidesInstruction.NewContenderGUID;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            return true;
        }
    }


    /// <summary>
    /// Moves the unit's encounter entry, battle unit and garrison membership from its current
    /// contender to the one with the new contender GUID, all in one call.
    /// </summary>
    public override void Execute()
    {
        // Get corresponding world contenders
        WorldContender worldContender = this.Context.WorldEncounter.WorldContenders.Find(item => item.Contender.GUID == this.Context.EncounterUnit.Contender.GUID);
        // If no contender matches the new GUID, the lines below that use it throw.
        WorldContender newWorldContender = this.Context.WorldEncounter.WorldContenders.Find(item => item.Contender.GUID == this.NewContenderGUID);

        // remove the cached encounter unit from the old contender
        this.Context.EncounterUnit.Contender.EncounterUnits.Remove(this.Context.EncounterUnit);
        // The encounter unit is taken from the old contender's list before its contender is
        // reassigned, since afterwards that list can no longer be reached through it.
        this.Context.EncounterUnit.Contender = newWorldContender.Contender;

        // cache the encouter units for the new contender
        newWorldContender.Contender.EncounterUnits.Add(this.Context.EncounterUnit);

        // move the cached world battle unit to the new contender
        worldContender.WorldBattleUnits.Remove(this.Context);
        newWorldContender.WorldBattleUnits.Add(this.Context);
        // put unit from gamecontender to another gamecontender

        this.Context.Unit.Garrison.RemoveUnit(this.Context.Unit);
        this.Context.Unit.Garrison.Refresh(true);

        // Both garrisons are refreshed after the move so their simulation values reflect the
        // change.
        newWorldContender.Contender.Garrison.AddUnit(this.Context.Unit);
        (newWorldContender.Contender.Garrison as SimulationObjectWrapper).Refresh(true);

        this.Context.Unit.Refresh(false);

        this.NeedExecution = false;
    }
}
