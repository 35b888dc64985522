/*
 * Base class for raider navy tasks, adding the commander responsible for the task and the region
 * data reached through that commander.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using New.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public abstract class RaidersTask : BaseNavyTask
{
    #region Constructors
    protected RaidersTask()
    {

    }

    /// <summary>
    /// Read through ResponsibleCommander, so that commander must be set first; if it is null, this
    /// throws a NullReferenceException.
    /// </summary>
    public BaseNavyRegionData ResponsibleRegionData
    {
        get { return this.ResponsibleCommander.RegionData; }
    }

    public BaseNavyCommander ResponsibleCommander
    {
        get;
        set;
    }
    #endregion

    #region Methods

    #endregion
}
