/// <summary>
/// Task that sends a catspaw army to one of the owner's besieged cities, using the settler-denial
/// behavior tree. Setting MyCity copies its GUID into TargetGuid, or GameEntityGUID.Zero for null.
/// CheckValidity reads the city without a null check, so MyCity must be set first. The task stays
/// valid while the city has a simulation object, belongs to the owner and has a besieging empire. A
/// land army qualifies within maximum movement times armyLifeTime, so movement 4 over lifetime 3
/// reaches distance 12.
/// </summary>
public class CatspawTask_DenyCitySiege : CatspawTask
{
    private City myCity;

    public City MyCity
    {
        get
        {
            return this.myCity;
        }
        set
        {
            this.myCity = value;
            if (this.myCity != null)
            {
                this.TargetGuid = this.myCity.GUID;
            }
            else
            {
                this.TargetGuid = GameEntityGUID.Zero;
            }
        }
    }
    public CatspawTask_DenyCitySiege() : base(new CatspawBehavior_DenySettlerAttack())
    {
    }
    public override bool CheckValidity()
    {
        if (this.myCity.SimulationObject == null || this.myCity.Empire != this.Owner)
        {
            return false;
        }
        if (this.myCity.BesiegingEmpire == null)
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
        if (minorArmy.IsSeafaring)
        {
            return false;
        }
        int distance = this.worldPositionningService.GetDistance(minorArmy.WorldPosition, this.MyCity.WorldPosition);
        if (distance > (float)minorArmy.GetPropertyValue(SimulationProperties.MaximumMovement) * armyLifeTime)
        {
            return false;
        }
        return true;
    }
    public override WorldPosition GetTargetPosition()
    {
        return this.MyCity.WorldPosition;
    }
}
