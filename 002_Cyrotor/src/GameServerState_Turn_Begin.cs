using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Start-of-turn upkeep on the server, run as a coroutine and followed by autosave.
/// </summary>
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
        this.coroutine = null;
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();
        this.coroutine.Run();
        bool isFinished = this.coroutine.IsFinished;
        if (isFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Autosave), new object[0]);
        }
    }

    /// <summary>
    /// Sends the server controller orders that give clients the market units first listed this
    /// turn, along with their designs, and then always a marketplace refresh.
    /// </summary>
    private void SendUpdatedTradablesCollection(ITradeManagementService tradeManagementService)
    {
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = this.GameServer.Game.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        bool flag = playerControllerRepositoryControl != null;
        if (flag)
        {
            PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
            bool flag2 = playerControllerById != null;
            if (flag2)
            {
                List<ITradable> list = new List<ITradable>();
                for (int i = 0; i < Marketplace.TradableUnitCategoriesToReplicate.Length; i++)
                {
                    StaticString category = Marketplace.TradableUnitCategoriesToReplicate[i];
                    List<ITradable> list2;
                    bool flag3 = tradeManagementService.TryGetTradables(category, out list2);
                    if (flag3)
                    {
                        list.AddRange(list2);
                    }
                }
                bool flag4 = list.Count > 0;
                if (flag4)
                {
                    List<Unit> list3 = new List<Unit>();
                    List<UnitDesign> list4 = new List<UnitDesign>();
                    for (int j = 0; j < list.Count; j++)
                    {
                        TradableUnit tradableUnit = list[j] as TradableUnit;
                        Diagnostics.Assert(tradableUnit != null);
                        // Only units placed on the market this turn are sent; older ones were sent
                        // on an earlier turn.
                        bool flag5 = tradableUnit.TurnWhenFirstPlacedOnMarket < this.GameServer.Game.Turn;
                        if (!flag5)
                        {
                            Diagnostics.Assert(tradableUnit.LastKnownOrigin == UnitOrigin.SpecialEventMarius || tradableUnit.LastKnownOrigin == UnitOrigin.SpecialTitanPirate);
                            Unit unit;
                            bool flag6 = tradeManagementService.TryRetrieveUnit(tradableUnit.GameEntityGUID, out unit);
                            if (flag6)
                            {
                                list3.Add(unit);
                                bool flag7 = !list4.Contains(unit.UnitDesign);
                                if (flag7)
                                {
                                    list4.Add(unit.UnitDesign);
                                }
                            }
                        }
                    }
                    bool flag8 = list3.Count > 0;
                    if (flag8)
                    {
                        bool flag9 = list4.Count > 0;
                        if (flag9)
                        {
                            // Designs are posted before the units that use them, so a client has
                            // each design when the units arrive.
                            for (int k = 0; k < list4.Count; k++)
                            {
                                bool flag10 = list4[k] is UnitProfile;
                                if (flag10)
                                {
                                    OrderReplicateMarketplaceUnitProfile order = new OrderReplicateMarketplaceUnitProfile(list4[k] as UnitProfile);
                                    playerControllerById.PostOrder(order);
                                }
                                else
                                {
                                    OrderReplicateMarketplaceUnitDesign order2 = new OrderReplicateMarketplaceUnitDesign(list4[k]);
                                    playerControllerById.PostOrder(order2);
                                }
                            }
                        }
                        OrderReplicateMarketplaceUnits order3 = new OrderReplicateMarketplaceUnits(list3);
                        playerControllerById.PostOrder(order3);
                    }
                }
                OrderRefreshMarketplace order4 = new OrderRefreshMarketplace();
                playerControllerById.PostOrder(order4);
            }
        }
    }

    private IEnumerator RunAsync()
    {
        bool flag = this.GameServer.AIScheduler != null && !this.GameServer.AIScheduler.Initialized;
        if (flag)
        {
            // The scheduler is loaded first because the autosave that follows this state needs it
            // initialized.
            Diagnostics.LogWarning("Forcing the AI scheduler to load the game because we're about to save another one...");
            yield return this.GameServer.AIScheduler.LoadGame(this.GameServer.Game);
        }
        IGameSerializationService gameSerialisationService = Services.GetService<IGameSerializationService>();
        bool flag2 = gameSerialisationService != null && gameSerialisationService.GameSaveDescriptor != null && gameSerialisationService.GameSaveDescriptor.GameSaveSessionDescriptor != null;
        if (flag2)
        {
            Diagnostics.Assert(this.GameServer.Session != null);
            gameSerialisationService.GameSaveDescriptor.GameSaveSessionDescriptor.TrackUserPresence(this.GameServer.Game, this.GameServer.Session, this.GameServer.Game.Turn);
        }
        // The order is posted only when the global tag actually changed, so a turn with no change
        // adds no order.
        bool toggleEndlessDay = false;
        bool endlessDay = DownloadableContent8.EndlessDay.IsActive;
        if (endlessDay)
        {
            bool flag3 = !SimulationGlobal.GlobalTagsContains(DownloadableContent8.EndlessDay.ReadOnlyTag);
            if (flag3)
            {
                SimulationGlobal.AddGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
                toggleEndlessDay = true;
            }
        }
        else
        {
            bool flag4 = SimulationGlobal.GlobalTagsContains(DownloadableContent8.EndlessDay.ReadOnlyTag);
            if (flag4)
            {
                SimulationGlobal.RemoveGlobalTag(DownloadableContent8.EndlessDay.ReadOnlyTag, false);
                toggleEndlessDay = true;
            }
        }
        bool flag5 = toggleEndlessDay;
        if (flag5)
        {
            IPlayerControllerRepositoryService serverPlayerControllerRepository = this.GameServer.Game.Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl serverPlayerControllerRepositoryControl = serverPlayerControllerRepository as IPlayerControllerRepositoryControl;
            bool flag6 = serverPlayerControllerRepositoryControl != null;
            if (flag6)
            {
                PlayerController serverPlayerController = serverPlayerControllerRepositoryControl.GetPlayerControllerById("server");
                bool flag7 = serverPlayerController != null;
                if (flag7)
                {
                    OrderToggleEndlessDay order = new OrderToggleEndlessDay(endlessDay);
                    serverPlayerController.PostOrder(order);
                }
            }
        }
        ITradeManagementService tradeManagementService = this.GameServer.Game.GetService<ITradeManagementService>();
        bool flag8 = tradeManagementService != null;
        if (flag8)
        {
            // Collect runs before OnBeginTurn, and the market pass runs before seasons, weather,
            // quests and diplomacy.
            tradeManagementService.Collect();
            tradeManagementService.OnBeginTurn();
        }
        SeasonManager seasonManager = this.GameServer.Game.GetService<ISeasonService>() as SeasonManager;
        bool flag9 = seasonManager != null;
        if (flag9)
        {
            seasonManager.GameServer_Turn_Begin();
        }
        OrbManager orbManager = this.GameServer.Game.GetService<IOrbService>() as OrbManager;
        bool flagOrb = orbManager != null;
        if (flagOrb)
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
        bool flag10 = weatherManager != null;
        if (flag10)
        {
            weatherManager.GameServer_Turn_Begin();
        }
        QuestManager questManager = this.GameServer.Game.GetService<IQuestManagementService>() as QuestManager;
        bool flag11 = questManager != null;
        if (flag11)
        {
            questManager.OnBeginTurn();
        }
        IDiplomacyControl diplomacyControl = this.GameServer.Game.GetService<IDiplomacyService>() as IDiplomacyControl;
        bool flag12 = diplomacyControl != null;
        if (flag12)
        {
            diplomacyControl.OnServerBeginTurn();
        }
        // Only multiplayer modes replicate the market, since a single-player session has no remote
        // clients.
        switch (this.GameServer.Session.SessionMode)
        {
        case global::Cyrotor.Unity.Session.SessionMode.Single:
            break;
        case global::Cyrotor.Unity.Session.SessionMode.Private:
        case global::Cyrotor.Unity.Session.SessionMode.Protected:
        case global::Cyrotor.Unity.Session.SessionMode.Public:
        {
            bool flag13 = tradeManagementService != null;
            if (flag13)
            {
                this.SendUpdatedTradablesCollection(tradeManagementService);
            }
            break;
        }
        }
        foreach (Empire empire in this.GameServer.Game.Empires)
        {
            yield return empire.DoPasses("GameServerState_Turn_Begin");
        }
        // After the empire passes, it waits a few frames and then for every order to drain and
        // every client to catch up, so that autosave captures a settled turn.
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
