/*
 * Contender for a city. On initialization, a City garrison is wrapped in an EncounterCityGarrison,
 * which then replaces base.Garrison. Spending action points charges the same amount to the city's
 * militia as well.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class Contender_City : Contender
{
    // Fields
    private EncounterCityGarrison cityGarrison;

    // Constructors
    public Contender_City(GameEntityGUID guid, byte group, bool isReinforcement, Encounter encounter) : base(guid, group, isReinforcement, encounter)
    {
    }

    // Methods
    protected override void Initialize(GameEntityGUID guid)
    {
        base.Initialize(guid);
        if (base.Garrison is City && base.Garrison is City)
        {
            this.cityGarrison = new EncounterCityGarrison(base.Garrison as City);
            base.Garrison = this.cityGarrison;
        }
    }

    protected override void UpdateActionPoints(float numberOfActionPointsToSpend)
    {
        base.UpdateActionPoints(numberOfActionPointsToSpend);
        // cityGarrison is read here without a check, so this relies on Initialize having found a
        // City garrison.
        ArmyAction.SpendSomeNumberOfActionPoints(this.cityGarrison.City.Militia, numberOfActionPointsToSpend);
    }

}
