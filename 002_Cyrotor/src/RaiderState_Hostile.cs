/*
 * Hostile raider state: after the base transition check, it switches to Afraid once more than 60
 * percent of the region's fortresses are occupied.
 */
using Cyrotor;


public class RaiderState_Hostile : RaiderState
{
    #region Constructors
    public RaiderState_Hostile(RaidersRegionData regionData) : base(regionData) { }
    #endregion
    public static StaticString ReadonlyName = "RaiderState_Hostile";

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

        float ratio = 0;
        for (int i = 0; i < RegionData.RegionFortress.Count; i++)
        {
            if (RegionData.RegionFortress[i].IsOccupied)
            {
                ratio++;
            }
        }
        // Example: 2 of 3 occupied gives 0.67 and Afraid, while 3 of 5 gives exactly 0.6 and stays
        // Hostile. With no fortresses, 0 divided by 0 is NaN, the comparison is false, and the
        // state stays.
        ratio = ratio / RegionData.RegionFortress.Count;
        if (ratio > 0.6f)
        {
            nextStateName = RaiderState_Afraid.ReadonlyName;
            return true;
        }
        return false;
    }

    #endregion
}
