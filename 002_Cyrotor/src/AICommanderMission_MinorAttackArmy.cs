/*
 * Drives one minor-empire army in pursuit of a single target army. The target and the StayInRegion
 * flag come from SetParameters or from a saved game. TryGetArmyData fails the mission when there
 * is no target, and TryComputeArmyMissionParameter creates an "AttackArmy" army mission from the
 * target. On each tick, Running first checks that the target still exists, is not naval and, if
 * camouflaged, is still within detection range; only then does it react to the army mission's
 * completion. CheckTarget runs the same target checks but only returns a verdict.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

#region AICommanderMission_MinorAttackArmy

public class AICommanderMission_MinorAttackArmy : AICommanderMission_MinorEmpire, Cyrotor.Xml.Serialization.IXmlSerializable
{
    #region Fields

    /// <summary>
    /// Looked up in Initialize; a missing service is only logged, not asserted.
    /// </summary>
    private IEndTurnService endTurnService;

    /// <summary>
    /// Game-scope entity repository that CheckTarget and Running use to confirm the target still
    /// exists. It is set in Initialize, so both of them must run after it.
    /// </summary>
    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Used for distance checks against camouflaged targets. TryComputeArmyMissionParameter fetches
    /// its own instance instead of this field.
    /// </summary>
    private IWorldPositionningService worldPositionningService;

    #endregion Fields

    #region Constructors and Finalizer

    public AICommanderMission_MinorAttackArmy()
    {
        this.TargetArmy = null;
    }

    #endregion Constructors and Finalizer

    #region Properties

    /// <summary>
    /// When true, the army mission receives the target's region index at creation; when false it
    /// receives -1.
    /// </summary>
    public bool StayInRegion { get; set; }

    /// <summary>
    /// Stays null until SetParameters or ReadXml assigns it; TryGetArmyData fails the mission if it
    /// is still null.
    /// </summary>
    public Army TargetArmy { get; set; }

    /// <summary>
    /// Read live, so it follows the target army as it moves; it is WorldPosition.Invalid when there
    /// is no target.
    /// </summary>
    public override WorldPosition TargetPosition
    {
        get
        {
            if (this.TargetArmy == null)
            {
                return WorldPosition.Invalid;
            }

            return this.TargetArmy.WorldPosition;
        }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Rebuilds the target by looking its GUID up in the game's entity repository, so the game and
    /// its entities must already be loaded. An invalid GUID leaves TargetArmy unchanged. A failed
    /// lookup or a non-Army entity sets it to null and trips the assertion. Own attributes are read
    /// before base.ReadXml.
    /// </summary>
    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
        if (targetGUID.IsValid)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);

            IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            Diagnostics.Assert(gameEntityRepositoryService != null);

            IGameEntity targetGameEntity;
            gameEntityRepositoryService.TryGetValue(targetGUID, out targetGameEntity);
            this.TargetArmy = targetGameEntity as Army;
            Diagnostics.Assert(this.TargetArmy != null);
        }

        this.StayInRegion = reader.GetAttribute<bool>("StayInRegion");

        base.ReadXml(reader);
    }

    /// <summary>
    /// Mirrors ReadXml's attribute names; when there is no target, GameEntityGUID.Zero is written.
    /// </summary>
    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetArmy != null) ? this.TargetArmy.GUID : GameEntityGUID.Zero));
        writer.WriteAttributeString<bool>("StayInRegion", this.StayInRegion);

        base.WriteXml(writer);
    }

    /// <summary>
    /// Calls base.Initialize first, then caches the services that the target checks rely on.
    /// </summary>
    public override void Initialize(AICommander commander)
    {
        base.Initialize(commander);

        this.endTurnService = Services.GetService<IEndTurnService>();
        if (this.endTurnService == null)
        {
            Diagnostics.Log("Failed to retrieve the end turn service.");
        }

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    public override void Release()
    {
        base.Release();

        this.TargetArmy = null;
    }

    /// <summary>
    /// Returns false when there is no army data or army mission, when the target is gone from the
    /// repository, or when the target is camouflaged and beyond detection range. A naval target
    /// also returns false, and additionally clears the commander's target and marks this mission
    /// Success. TargetArmy must be set, because its GUID is read directly.
    /// </summary>
    public bool CheckTarget()
    {
        AIData_Army armyAIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (armyAIData == null || armyAIData.ArmyMission == null)
        {
            return false;
        }

        Diagnostics.Assert(this.gameEntityRepositoryService != null);
        IGameEntity tempGameEntity;
        if (this.gameEntityRepositoryService.TryGetValue(this.TargetArmy.GUID, out tempGameEntity) == false)
        {
            return false;
        }

        if (this.TargetArmy.IsNaval == true)
        {
            AICommander_Roaming commander = this.Commander as AICommander_Roaming;
            // The commander is cast to AICommander_Roaming; zeroing CurrentTargetGUID drops this
            // target from it.
            commander.CurrentTargetGUID = GameEntityGUID.Zero;
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return false;
        }

        if (this.TargetArmy.IsCamouflaged)
        {
            // Uses the pursuer's DetectionRange. For example, a distance of 4 against a range
            // of 3 means the target is lost.
            int distance = this.worldPositionningService.GetDistance(this.TargetArmy.WorldPosition, armyAIData.Army.WorldPosition);
            float armyDetectionRange = armyAIData.Army.GetPropertyValue(SimulationProperties.DetectionRange);
            if (distance > armyDetectionRange)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// parameters[0] is the target (anything that is not an Army becomes null). parameters[1] must
    /// be a boxed bool, otherwise the cast throws.
    /// </summary>
    public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
    {
        base.SetParameters(missionDefinition, parameters);

        this.TargetArmy = parameters[0] as Army;
        this.StayInRegion = (bool)parameters[1];
    }

    protected override void Pending()
    {
        this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
        this.State = TickableState.NoTick;
    }

    /// <summary>
    /// The three target checks run before the army mission is looked at, and each one sets
    /// Completion and returns. The army mission is therefore only ticked or reset while the target
    /// is still worth pursuing. Losing the target counts as Success, not Fail.
    /// </summary>
    protected override void Running()
    {
        AIData_Army armyAIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (armyAIData == null || armyAIData.ArmyMission == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
            return;
        }

        Diagnostics.Assert(this.gameEntityRepositoryService != null);
        IGameEntity tempGameEntity;
        if (gameEntityRepositoryService.TryGetValue(this.TargetArmy.GUID, out tempGameEntity) == false)
        {
            // A target that is no longer in the repository ends the mission as Success.
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return;
        }

        if (this.TargetArmy.IsNaval == true)
        {
            AICommander_Roaming commander = this.Commander as AICommander_Roaming;
            commander.CurrentTargetGUID = GameEntityGUID.Zero;
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
            return;
        }

        if (this.TargetArmy.IsCamouflaged)
        {
            int distance = this.worldPositionningService.GetDistance(this.TargetArmy.WorldPosition, armyAIData.Army.WorldPosition);
            float armyDetectionRange = armyAIData.Army.GetPropertyValue(SimulationProperties.DetectionRange);
            if (distance > armyDetectionRange)
            {
                AICommander_Roaming commander = this.Commander as AICommander_Roaming;
                commander.CurrentTargetGUID = GameEntityGUID.Zero;
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
                return;
            }
        }

        switch (armyAIData.ArmyMission.Completion)
        {
            case AIArmyMission.AIArmyMissionCompletion.Fail:
                switch (armyAIData.ArmyMission.ErrorCode)
                {
                    // These error codes are treated as recoverable. The army mission is reset and
                    // ticking is stopped, while Completion is left as it was. Any other error code
                    // fails the whole commander mission.
                    case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
                    case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
                    case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
                    case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
                    case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
                        this.State = TickableState.NoTick;
                        armyAIData.ArmyMission.Reset();
                        break;

                    default:
                        this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
                        break;
                }

                break;

            case AIArmyMission.AIArmyMissionCompletion.Running:
                // Updates the current army mission.
                armyAIData.ArmyMission.Tick();
                break;

            case AIArmyMission.AIArmyMissionCompletion.Success:
                // A finished army mission puts the commander mission back to Initializing instead
                // of ending it.
                armyAIData.ArmyMission.Reset();
                this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
                break;
        }
    }

    /// <summary>
    /// Clears previous parameters and fails when the army data or its army is missing. It then
    /// builds a two-element list: the target, and either the target's region index or -1. For
    /// example, with StayInRegion true and the target in region 12, the list is [target, 12]. The
    /// result of TryCreateArmyMission decides the return value.
    /// </summary>
    protected override bool TryComputeArmyMissionParameter()
    {
        this.ArmyMissionParameters.Clear();

        AIData_Army armyAIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
        if (armyAIData == null || armyAIData.Army == null)
        {
            return false;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        List<object> parameters = new List<object>();
        parameters.Add(this.TargetArmy);
        parameters.Add(this.StayInRegion ? worldPositionningService.GetRegionIndex(this.TargetArmy.WorldPosition) : -1);

        if (this.TryCreateArmyMission("AttackArmy", parameters))
        {
            return true;
        }

        return false;
    }

    protected override bool TryGetArmyData()
    {
        // Checked before base.TryGetArmyData, so a mission without a target fails immediately.
        if (this.TargetArmy == null)
        {
            this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
            return false;
        }

        return base.TryGetArmyData();
    }

    #endregion Methods
}

#endregion AICommanderMission_MinorAttackArmy
