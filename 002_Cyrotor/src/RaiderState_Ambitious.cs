/*
 * Ambitious raider state, which names itself by its static name and leaves only when the base
 * RaiderState transition check asks for it.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;


public class RaiderState_Ambitious : RaiderState
{
    #region Constructors
    public RaiderState_Ambitious(RaidersRegionData regionData)
        : base(regionData)
    { }
    #endregion
    public static StaticString ReadonlyName = "RaiderState_Ambitious";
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

        // It has no condition of its own, so without a base-requested transition the state stays
        // Ambitious.
        return false;
    }


    #endregion
}
