/*
 * Contender for a village: after the base lookup, a Village garrison is replaced by an
 * EncounterVillageGarrison wrapping it; any other entity keeps the base garrison.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class BattleContender_Village : BattleContender
{
    public BattleContender_Village(GameEntityGUID guid, byte group, bool isMainContender) : base(guid, group, isMainContender)
    {
    }

    protected override void Initialize(GameEntityGUID guid, out IGarrison garrison, out IWorldPositionable worldPositionnable, out SimulationObjectWrapper wrapper)
    {
        base.Initialize(guid, out garrison, out worldPositionnable, out wrapper);

        // The wrapper is kept in a field and also returned through the out parameter, which
        // becomes the contender's Garrison.
        if (garrison is Village)
        {
            this.villageGarrison = new EncounterVillageGarrison(garrison as global::Village);
            garrison = this.villageGarrison;
        }
    }

    private EncounterVillageGarrison villageGarrison;
}
