/*
 * Afraid raider state: after the base transition check, it stays afraid while a region fortress is
 * occupied or under half garrisoned, and otherwise asks to switch to Hostile.
 */
using Cyrotor;


public class RaiderState_Afraid : RaiderState
{
    #region Constructors
    public RaiderState_Afraid(RaidersRegionData regionData)
        : base(regionData)
    { }
    #endregion
    public static StaticString ReadonlyName = "RaiderState_Afraid";

    #region Properties

    public override StaticString Name
    {
        get
        {
            return ReadonlyName;
        }
    }

    #endregion

    #region Methods
    public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
    {
        if (base.NeedToChangeTheCurrentState(out nextStateName))
        {
            return true;
        }

        // Fortresses are checked in list order, and the first one that is occupied or short of
        // troops keeps the state. With an empty fortress list the loop is skipped and the state
        // turns Hostile.
        for (int i = 0; i < RegionData.RegionFortress.Count; i++)
        {
            if (RegionData.RegionFortress[i].IsOccupied)
            {
                return false;
            }
            // Example: with a maximum garrison of 10, a fortress holding 4 units is below 5 and
            // keeps the raiders afraid, while 5 or more lets the check go on.
            if (RegionData.RegionFortress[i].CurrentUnitSlot < (RegionData.RegionFortress[i].MaximumNumberOfUnitsInGarrison * 0.5f))
            {
                return false;
            }
        }

        nextStateName = RaiderState_Hostile.ReadonlyName;
        return true;
    }

    #endregion
}
