/*
 * Contender for a city: after the base lookup, a City garrison is replaced by an
 * EncounterCityGarrison wrapping it; any other entity keeps the base garrison.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class BattleContender_City : BattleContender
{
    public BattleContender_City(GameEntityGUID guid, byte group, bool isMainContender) : base(guid, group, isMainContender)
    {
    }

    protected override void Initialize(GameEntityGUID guid, out IGarrison garrison, out IWorldPositionable worldPositionnable, out SimulationObjectWrapper wrapper)
    {
        base.Initialize(guid, out garrison, out worldPositionnable, out wrapper);

        // The wrapper is kept in a field and also returned through the out parameter, which
        // becomes the contender's Garrison.
        if (garrison is City)
        {
            this.cityGarrison = new EncounterCityGarrison(garrison as global::City);
            garrison = this.cityGarrison;
        }
    }

    private EncounterCityGarrison cityGarrison;
}
