/*
 * Contender for a village. After base initialization, a Village garrison is wrapped in an
 * EncounterVillageGarrison kept in its own field, while base.Garrison stays unchanged. Spending
 * action points goes straight to the base.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class Contender_Village : Contender
{
    // Fields
    private EncounterVillageGarrison villageGarrison;

    // Constructors
    public Contender_Village(GameEntityGUID guid, byte group, bool isReinforcement, Encounter encounter) : base(guid, group, isReinforcement, encounter)
    {
    }

    // Methods
    protected override void Initialize(GameEntityGUID guid)
    {
        base.Initialize(guid);
        if (base.Garrison is Village && base.Garrison is Village)
        {
            this.villageGarrison = new EncounterVillageGarrison(base.Garrison as Village);
        }
    }

    protected override void UpdateActionPoints(float numberOfActionPointsToSpend)
    {
        base.UpdateActionPoints(numberOfActionPointsToSpend);
    }

}
