/// <summary>
/// Task that points a catspaw army at a settler army, using the settler-denial behavior tree.
/// Setting SettlerArmy mirrors its GUID into TargetGuid, or GameEntityGUID.Zero for null, and both
/// checks read the settler without a null check, so it must be set first. The task holds while the
/// settler has a simulation object and at least one standard unit. Once an army is assigned, the
/// settler must also be in the same region as that army's garrison. A candidate must pass the base
/// check, have seafaring units exactly when the settler is naval, and stand in the settler's
/// region, with no distance limit. The target position follows the settler as it moves.
/// </summary>
public class CatspawTask_DenySettlerAttack : CatspawTask
{
    private Army settlerArmy;

    public Army SettlerArmy
    {
        get
        {
            return this.settlerArmy;
        }
        set
        {
            this.settlerArmy = value;
            if (this.settlerArmy != null)
            {
                this.TargetGuid = this.settlerArmy.GUID;
            }
            else
            {
                this.TargetGuid = GameEntityGUID.Zero;
            }
        }
    }
    public CatspawTask_DenySettlerAttack() : base(new CatspawBehavior_DenySettlerAttack())
    {
    }
    public override bool CheckValidity()
    {
        if (this.settlerArmy.SimulationObject == null || this.settlerArmy.StandardUnits.Count == 0)
        {
            return false;
        }
        if (this.AssignedArmy != null)
        {
            int settlerRegionIndex = this.worldPositionningService.GetRegionIndex(this.settlerArmy.WorldPosition);
            int garrisonRegionIndex = this.worldPositionningService.GetRegionIndex(this.AssignedArmy.Garrison.WorldPosition);
            if (settlerRegionIndex != garrisonRegionIndex)
            {
                return false;
            }
        }
        return true;
    }
    public override bool IsMinorArmyValid(Army minorArmy, float armyLifeTime)
    {
        if (!base.IsMinorArmyValid(minorArmy, armyLifeTime))
        {
            return false;
        }
        if (minorArmy.HasSeafaringUnits() != this.SettlerArmy.IsNaval)
        {
            return false;
        }
        int settlerRegionIndex = this.worldPositionningService.GetRegionIndex(this.settlerArmy.WorldPosition);
        int minorArmyRegionIndex = this.worldPositionningService.GetRegionIndex(minorArmy.WorldPosition);
        if (settlerRegionIndex != minorArmyRegionIndex)
        {
            return false;
        }
        return true;
    }
    public override WorldPosition GetTargetPosition()
    {
        return this.SettlerArmy.WorldPosition;
    }
}
