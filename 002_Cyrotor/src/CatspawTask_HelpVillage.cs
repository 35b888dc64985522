/*
 * Task that sends land catspaw armies to help against a village named by TargetGuid, using the
 * help-destroy-main behavior tree. The village is resolved on demand through the Village property.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
public class CatspawTask_HelpVillage : CatspawTask
{
    private Village village;

    /// <summary>
    /// Resolves the village from the game's entity repository and caches it. A failed lookup leaves
    /// the field null, so the next access tries again.
    /// </summary>
    public Village Village
    {
        get
        {
            if (this.village == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
                gameEntityRepositoryService.TryGetValue<Village>(this.TargetGuid, out this.village);
            }
            return this.village;
        }
    }
    public CatspawTask_HelpVillage() : base(new CatspawBehavior_HelpDestroyMain())
    {
    }
    public override bool CheckValidity()
    {
        // Invalid once the village can't be found, has no simulation object, or has been pacified.
        if (this.Village == null || this.Village.SimulationObject == null || this.Village.HasBeenPacified)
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
        // Seafaring armies are rejected, the reverse of the fortress task. For the range test,
        // movement 6 with armyLifeTime 1.5 allows a distance up to 9.
        if (minorArmy.IsSeafaring)
        {
            return false;
        }
        int distance = this.worldPositionningService.GetDistance(minorArmy.WorldPosition, this.Village.WorldPosition);
        if (distance > (float)minorArmy.GetPropertyValue(SimulationProperties.MaximumMovement) * armyLifeTime)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Appends the village position, or " null" when the lookup fails.
    /// </summary>
    public override string GetDebugTitle()
    {
        if (this.Village == null)
        {
            return base.GetDebugTitle() + " null";
        }
        return string.Concat(new object[]
        {
            base.GetDebugTitle(),
            " ",
            this.Village.WorldPosition
        });
    }
    public override WorldPosition GetTargetPosition()
    {
        return this.Village.WorldPosition;
    }
}
