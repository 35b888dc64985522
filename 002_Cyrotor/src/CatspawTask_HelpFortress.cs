/*
 * Task that sends seafaring catspaw armies to help against a fortress named by TargetGuid, using
 * the help-destroy-main behavior tree. The fortress is looked up on demand, and every other member
 * reads it through the Fortress property.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
public class CatspawTask_HelpFortress : CatspawTask
{
    private Fortress fortress;

    /// <summary>
    /// Resolves the fortress from the game's entity repository and caches it. A failed lookup
    /// leaves the field null, so the next access tries again.
    /// </summary>
    public Fortress Fortress
    {
        get
        {
            if (this.fortress == null)
            {
                IGameService service = Services.GetService<IGameService>();
                IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
                gameEntityRepositoryService.TryGetValue<Fortress>(this.TargetGuid, out this.fortress);
            }
            return this.fortress;
        }
    }
    public CatspawTask_HelpFortress() : base(new CatspawBehavior_HelpDestroyMain())
    {
    }
    public override bool CheckValidity()
    {
        // Stops being valid once the fortress can't be found, has no simulation object, or is
        // occupied by the task owner.
        if (this.Fortress == null || this.Fortress.SimulationObject == null || this.Fortress.Occupant == this.Owner)
        {
            return false;
        }
        return true;
    }
    public override bool IsMinorArmyValid(Army minorArmy, float armyLifeTime)
    {
        if (!base.IsMinorArmyValid(minorArmy, armyLifeTime))
        {
            return false;
        }
        // Only seafaring armies qualify. The range test then allows a distance up to maximum
        // movement times armyLifeTime, so movement 5 with lifetime 2 allows 10.
        if (!minorArmy.IsSeafaring)
        {
            return false;
        }
        int distance = this.worldPositionningService.GetDistance(minorArmy.WorldPosition, this.Fortress.WorldPosition);
        if (distance > (float)minorArmy.GetPropertyValue(SimulationProperties.MaximumMovement) * armyLifeTime)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Appends the fortress position, or " null" when the lookup fails.
    /// </summary>
    public override string GetDebugTitle()
    {
        if (this.Fortress == null)
        {
            return base.GetDebugTitle() + " null";
        }
        return string.Concat(new object[]
        {
            base.GetDebugTitle(),
            " ",
            this.Fortress.WorldPosition
        });
    }
    public override WorldPosition GetTargetPosition()
    {
        return this.Fortress.WorldPosition;
    }
}
