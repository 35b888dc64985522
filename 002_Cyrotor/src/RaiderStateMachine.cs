/*
 * Builds the raider state machine for one region: it registers four raider states that all share
 * the same RaidersRegionData, and reports the production definition of whichever state is current.
 */
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;


public class RaiderStateMachine : StateMachine
{
    #region Constructors

    RaidersRegionData regionData;
 
    public RaiderStateMachine(RaidersRegionData regionData)
    {
        this.regionData = regionData;
    }

    #endregion

    #region Methods
    /// <summary>
    /// Returns null when no state is current or when the current state is not a RaiderState.
    /// </summary>
    public RaiderProductionDefinition GetCurrentDefinition()
    {
        RaiderState currentState = this.CurrentState as RaiderState;
        return currentState != null ? currentState.CurrentDefinition : null;
    }

    protected override void FillStateList()
    {
        this.RegisterState(new RaiderState_Curious(regionData));
        this.RegisterState(new RaiderState_Hostile(regionData));
        this.RegisterState(new RaiderState_Ambitious(regionData));
        this.RegisterState(new RaiderState_Afraid(regionData));
    }



    #endregion
}
