/*
 * Carries out the server's start-of-turn work and then moves to GameServerState_Autosave. Begin
 * starts RunAsync as a coroutine; Run advances it on each call and posts the change once it has
 * finished, and End drops the reference. RunAsync loads the game into the AI scheduler if needed,
 * records user presence in the save descriptor and syncs the EndlessDay global tag. It then calls
 * the begin-turn hooks of the trade, season, orb, pillar, terraform, weather, quest and diplomacy
 * services, and in multiplayer sessions it replicates newly placed marketplace units. Finally it
 * runs each empire's passes and waits until orders are processed and clients are in sync.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class GameServerState_Turn_Begin : GameServerState
{
    private Coroutine coroutine;

    public GameServerState_Turn_Begin(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("GameServerState_Turn_Begin.");
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
    }

    public override void End(bool abort)
    {
        // Run calls into this field without a null check, so Begin must run again before the next
        // Run call after End.
        this.coroutine = null;
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();
        // The coroutine is stepped before IsFinished is read, so the change is posted on the same
        // call that runs its last step.
        this.coroutine.Run();
        bool isFinished = this.coroutine.IsFinished;
        if (isFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Autosave), new object[0]);
        }
    }

    /// <summary>
    /// Sends marketplace units that were first placed this turn to clients through orders posted on
    /// the 'server' player controller. Example: at turn 5, a tradable placed on turn 5 is
    /// replicated and one placed on turn 4 is skipped. Nothing is posted when the repository
    /// control or the server controller is missing.
    /// </summary>
    private void SendUpdatedTradablesCollection(ITradeManagementService tradeManagementService)
    {
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = this.GameServer.Game.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        bool hasRepositoryControl = playerControllerRepositoryControl != null;
        if (hasRepositoryControl)
        {
            PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
            bool hasServerPlayerController = playerControllerById != null;
            if (hasServerPlayerController)
            {
                List<ITradable> tradables = new List<ITradable>();
                // Tradables are gathered from every category in TradableUnitCategoriesToReplicate;
                // categories that return nothing are skipped.
                for (int i = 0; i < Marketplace.TradableUnitCategoriesToReplicate.Length; i++)
                {
                    StaticString category = Marketplace.TradableUnitCategoriesToReplicate[i];
                    List<ITradable> categoryTradables;
                    bool foundTradables = tradeManagementService.TryGetTradables(category, out categoryTradables);
                    if (foundTradables)
                    {
                        tradables.AddRange(categoryTradables);
                    }
                }
                bool hasTradables = tradables.Count > 0;
                if (hasTradables)
                {
                    List<Unit> units = new List<Unit>();
                    List<UnitDesign> unitDesigns = new List<UnitDesign>();
                    for (int j = 0; j < tradables.Count; j++)
                    {
                        TradableUnit tradableUnit = tradables[j] as TradableUnit;
                        Diagnostics.Assert(tradableUnit != null);
                        // A TurnWhenFirstPlacedOnMarket value that is not below the current turn
                        // marks a unit that went on the market this turn.
                        bool placedOnEarlierTurn = tradableUnit.TurnWhenFirstPlacedOnMarket < this.GameServer.Game.Turn;
                        if (!placedOnEarlierTurn)
                        {
                            Diagnostics.Assert(tradableUnit.LastKnownOrigin == UnitOrigin.SpecialEventMarius || tradableUnit.LastKnownOrigin == UnitOrigin.SpecialTitanPirate);
                            Unit unit;
                            // Tradables whose unit cannot be retrieved are left out without a log
                            // line.
                            bool unitRetrieved = tradeManagementService.TryRetrieveUnit(tradableUnit.GameEntityGUID, out unit);
                            if (unitRetrieved)
                            {
                                units.Add(unit);
                                // Designs are de-duplicated, so each design is replicated once
                                // however many units share it.
                                bool isNewDesign = !unitDesigns.Contains(unit.UnitDesign);
                                if (isNewDesign)
                                {
                                    unitDesigns.Add(unit.UnitDesign);
                                }
                            }
                        }
                    }
                    bool hasUnits = units.Count > 0;
                    if (hasUnits)
                    {
                        bool hasUnitDesigns = unitDesigns.Count > 0;
                        if (hasUnitDesigns)
                        {
                            // Design orders are posted before the units order. UnitProfile designs
                            // get their own order type, and every other design gets the generic
                            // design order.
                            for (int k = 0; k < unitDesigns.Count; k++)
                            {
                                bool isUnitProfile = unitDesigns[k] is UnitProfile;
                                if (isUnitProfile)
                                {
                                    OrderReplicateMarketplaceUnitProfile profileOrder = new OrderReplicateMarketplaceUnitProfile(unitDesigns[k] as UnitProfile);
                                    playerControllerById.PostOrder(profileOrder);
                                }
                                else
                                {
                                    OrderReplicateMarketplaceUnitDesign designOrder = new OrderReplicateMarketplaceUnitDesign(unitDesigns[k]);
                                    playerControllerById.PostOrder(designOrder);
                                }
                            }
                        }
                        OrderReplicateMarketplaceUnits unitsOrder = new OrderReplicateMarketplaceUnits(units);
                        playerControllerById.PostOrder(unitsOrder);
                    }
                }
                // The refresh order is posted whenever the server controller exists, even when no
                // units were replicated.
                OrderRefreshMarketplace refreshOrder = new OrderRefreshMarketplace();
                playerControllerById.PostOrder(refreshOrder);
            }
        }
    }

    private IEnumerator RunAsync()
    {
        // A scheduler that has not yet loaded the game loads it here, before the autosave state
        // that follows this one.
        bool mustLoadAIScheduler = this.GameServer.AIScheduler != null && !this.GameServer.AIScheduler.Initialized;
        if (mustLoadAIScheduler)
        {
            Diagnostics.LogWarning("Forcing the AI scheduler to load the game because we're about to save another one...");
            yield return this.GameServer.AIScheduler.LoadGame(this.GameServer.Game);
        }
        IGameSerializationService gameSerialisationService = Services.GetService<IGameSerializationService>();
        bool hasSessionDescriptor = gameSerialisationService != null && gameSerialisationService.GameSaveDescriptor != null && gameSerialisationService.GameSaveDescriptor.GameSaveSessionDescriptor != null;
        if (hasSessionDescriptor)
        {
            Diagnostics.Assert(this.GameServer.Session != null);
            gameSerialisationService.GameSaveDescriptor.GameSaveSessionDescriptor.TrackUserPresence(this.GameServer.Game, this.GameServer.Session, this.GameServer.Game.Turn);
        }
        // toggleEndlessDay is set only when the global tag has to be added or removed to match
        // DownloadableContent8.EndlessDay.IsActive. Example: active with the tag absent adds the
        // tag and posts OrderToggleEndlessDay(true), while active with the tag present does
        // nothing.
        bool toggleEndlessDay = false;
        bool endlessDay = DownloadableContent8.EndlessDay.IsActive;
        if (endlessDay)
        {
            bool lacksEndlessDayTag = !SimulationGlobal.GlobalTagsContains(DownloadableContent8.EndlessDay.ReadOnlyTag);
            if (lacksEndlessDayTag)
            {
                SimulationGlobal.AddGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
                toggleEndlessDay = true;
            }
        }
        else
        {
            bool hasEndlessDayTag = SimulationGlobal.GlobalTagsContains(DownloadableContent8.EndlessDay.ReadOnlyTag);
            if (hasEndlessDayTag)
            {
                SimulationGlobal.RemoveGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
                toggleEndlessDay = true;
            }
        }
        if (toggleEndlessDay)
        {
            IPlayerControllerRepositoryService serverPlayerControllerRepository = this.GameServer.Game.Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl serverPlayerControllerRepositoryControl = serverPlayerControllerRepository as IPlayerControllerRepositoryControl;
            bool hasRepositoryControl = serverPlayerControllerRepositoryControl != null;
            if (hasRepositoryControl)
            {
                PlayerController serverPlayerController = serverPlayerControllerRepositoryControl.GetPlayerControllerById("server");
                bool hasServerPlayerController = serverPlayerController != null;
                if (hasServerPlayerController)
                {
                    OrderToggleEndlessDay order = new OrderToggleEndlessDay(endlessDay);
                    serverPlayerController.PostOrder(order);
                }
            }
        }
        // Trade collection runs before the trade service's begin-turn hook; both are skipped when
        // the game has no trade service.
        ITradeManagementService tradeManagementService = this.GameServer.Game.GetService<ITradeManagementService>();
        bool hasTradeManagementService = tradeManagementService != null;
        if (hasTradeManagementService)
        {
            tradeManagementService.Collect();
            tradeManagementService.OnBeginTurn();
        }
        // Each manager is fetched by its service interface and cast to its concrete type; a
        // missing service, or one of another type, is skipped.
        SeasonManager seasonManager = this.GameServer.Game.GetService<ISeasonService>() as SeasonManager;
        bool hasSeasonManager = seasonManager != null;
        if (hasSeasonManager)
        {
            seasonManager.GameServer_Turn_Begin();
        }
        OrbManager orbManager = this.GameServer.Game.GetService<IOrbService>() as OrbManager;
        bool hasOrbManager = orbManager != null;
        if (hasOrbManager)
        {
            orbManager.OnBeginTurn();
        }
        PillarManager pillarManager = this.GameServer.Game.GetService<IPillarService>() as PillarManager;
        if (pillarManager != null)
        {
            pillarManager.OnBeginTurn();
        }
        TerraformDeviceManager terraformDeviceManager = this.GameServer.Game.GetService<ITerraformDeviceService>() as TerraformDeviceManager;
        if (terraformDeviceManager != null)
        {
            terraformDeviceManager.OnBeginTurn();
        }
        WeatherManager weatherManager = this.GameServer.Game.GetService<IWeatherService>() as WeatherManager;
        bool hasWeatherManager = weatherManager != null;
        if (hasWeatherManager)
        {
            weatherManager.GameServer_Turn_Begin();
        }
        QuestManager questManager = this.GameServer.Game.GetService<IQuestManagementService>() as QuestManager;
        bool hasQuestManager = questManager != null;
        if (hasQuestManager)
        {
            questManager.OnBeginTurn();
        }
        IDiplomacyControl diplomacyControl = this.GameServer.Game.GetService<IDiplomacyService>() as IDiplomacyControl;
        bool hasDiplomacyControl = diplomacyControl != null;
        if (hasDiplomacyControl)
        {
            diplomacyControl.OnServerBeginTurn();
        }
        // Tradable replication runs only for Private, Protected and Public sessions; Single and
        // any other mode skip it.
        switch (this.GameServer.Session.SessionMode)
        {
        case global::Cyrotor.Unity.Session.SessionMode.Single:
            break;
        case global::Cyrotor.Unity.Session.SessionMode.Private:
        case global::Cyrotor.Unity.Session.SessionMode.Protected:
        case global::Cyrotor.Unity.Session.SessionMode.Public:
        {
            bool canReplicateTradables = tradeManagementService != null;
            if (canReplicateTradables)
            {
                this.SendUpdatedTradablesCollection(tradeManagementService);
            }
            break;
        }
        }
        // Empire passes are yielded one empire at a time, in the order of Game.Empires.
        foreach (Empire empire in this.GameServer.Game.Empires)
        {
            yield return empire.DoPasses("GameServerState_Turn_Begin");
        }
        // After a four-frame wait, the coroutine keeps yielding until the server has no pending
        // orders and VerifyGameClientOrderProcessingSynchronization(true) returns true; until then
        // Run does not post the autosave state.
        yield return Coroutine.WaitForNumberOfFrames(4U);
        while (this.GameServer.HasPendingOrders)
        {
            yield return null;
        }
        while (!this.VerifyGameClientOrderProcessingSynchronization(true))
        {
            yield return null;
        }
        yield break;
    }
}
