/*
 * Contender for a camp. After base initialization, a Camp garrison is wrapped in an
 * EncounterCampGarrison kept in its own field, while base.Garrison still holds the camp itself.
 * Spending action points goes straight to the base.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class Contender_Camp : Contender
{
    // Fields
    private EncounterCampGarrison campGarrison;

    // Constructors
    public Contender_Camp(GameEntityGUID guid, byte group, bool isReinforcement, Encounter encounter) : base(guid, group, isReinforcement, encounter)
    {
    }

    // Methods
    protected override void Initialize(GameEntityGUID guid)
    {
        base.Initialize(guid);
        if (base.Garrison is Camp && base.Garrison is Camp)
        {
            this.campGarrison = new EncounterCampGarrison(base.Garrison as Camp);
        }
    }

    protected override void UpdateActionPoints(float numberOfActionPointsToSpend)
    {
        base.UpdateActionPoints(numberOfActionPointsToSpend);
    }

}
