using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using UnityEngine;

public interface IOrbService : IService
{
  event EventHandler<OrbChangeEventArgs> OrbChange;

  event EventHandler<OrbsCollectedEventArgs> OrbsCollected;

  ReadOnlyCollection<WorldPosition> OrbSpawns { get; }

  /// <summary>
  /// The seed is passed in explicitly, so the same seed can be given again when the spawn choice
  /// must be reproduced.
  /// </summary>
  void PreselectOrbSpawns(int seed);

  void DistributeOrbs();

  /// <summary>
  /// The two arrays are parallel: orbsQuantity[i] is the orb count for worldPositions[i], so both
  /// should have the same length and order.
  /// </summary>
  void ApplyOrbsChange(WorldPosition[] worldPositions, int[] orbsQuantity);

  void CollectOrbsAtPosition(WorldPosition worldPosition, Army army, Empire empire);

  int GetOrbValueAtPosition(WorldPosition worldPosition);

  void RemoveSpawnTileAtWorldPosition(WorldPosition worldPosition);

  void CheckArmiesOverOrbsAfterDistribution();
}


public interface IOrderByInfiltration
{
  GameEntityGUID InfiltratedCityGUID { get; set; }

  string InfiltrationActionName { get; set; }

  ConstructionCost[] InfiltrationCosts { get; set; }

  DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }

  float AntiSpyParameter { get; set; }
}

public interface IParentDescriptorProvider
{
  StaticString DefaultClass { get; }

  IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors();
}

public interface IPathPointProvider
{
  Color GetCurrentTurnPathPointColor();

  Color GetInvalidPathPointColor();

  Color GetNextTurnsPathPointColor();

  PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex = 0);

  void ReleasePathPointInstance(PathPointInstance pathPointInstance);
}

public interface IPathRendererService : IService
{
  void RenderPath(WorldPath worldPath, WorldPosition currentPosition);

  void RefreshCurrentPosition(WorldPath worldPath, WorldPosition newCurrentPosition);

  void RemovePath(WorldPath worldPath);

  void Clear();
}

public interface IPersonalityAIHelper : IService
{
  void AddPersonality(Empire empire, StaticString personalityDefinitionReference);

  void AddRandomPersonality(Empire empire);

  Personality GetPersonality(Empire empire);

  /// <summary>
  /// This non-generic form takes the value type at runtime, for callers that do not know T at
  /// compile time. defaultValue defaults to null.
  /// </summary>
  object GetRegistryValue(Type valueType, Empire empire, string regitryPath, object defaultValue = null);

  /// <summary>
  /// Because the parameter is marked [Optional] and has no explicit default, C# passes default(T)
  /// when the caller leaves it out. That is 0, false or null, depending on T.
  /// </summary>
  T GetRegistryValue<T>(Empire empire, string regitryPath, [Optional] T defaultValue);

  T GetValue<T>(Empire empire, string path, T baseValue);

  void RemovePersonality(Empire empire, StaticString personalityDefinitionReference);
}

/// <summary>
/// The repository enumerates both bare pillars and KeyValuePair&lt;ulong, Pillar&gt; entries, so
/// foreach over it needs an explicit element type.
/// </summary>
public interface IPillarRepositoryService : IService, IEnumerable, IEnumerable<Pillar>, IRepositoryService<Pillar>, IEnumerable<KeyValuePair<ulong, Pillar>>
{
  event EventHandler<PillarRepositoryChangeEventArgs> PillarRepositoryChange;

  int Count { get; }

  /// <summary>
  /// The indexer returns IGameEntity, not Pillar. Use TryGetValue for a typed lookup.
  /// </summary>
  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<Pillar> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  bool TryGetValue(GameEntityGUID guid, out Pillar gameEntity);

  /// <summary>
  /// Together with the inherited Unregister(Pillar), an entity can be removed by instance, by
  /// IGameEntity or by GUID.
  /// </summary>
  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}

public interface IPillarService : IService
{
  void AddPillar(GameEntityGUID guid, PillarDefinition pillarDefinition, WorldPosition position, Empire empire);

  ICollection<WorldPosition> GetPositionsOccupiedByPillars();

  bool IsPositionOccupiedByAPillar(WorldPosition position);

  bool IsPositionValidForPillar(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  int GetActiveRange(StaticString pillarDefinitionName, Empire empire);

  IEnumerable<WorldEffectDefinition> GetActiveWorldEffectDefinitions(StaticString pillarDefinitionName, Empire empire);
}

public interface IPingService : IService
{
  event EventHandler<LatencyRefreshedEventArgs> OnLatencyRefreshed;

  PingResponse LastPingResponse { get; }

  /// <summary>
  /// The client to ping and a float delta are passed in. Stop with StopPingServer, and read results
  /// through LastPingResponse or OnLatencyRefreshed.
  /// </summary>
  void StartPingServer(GameClient gameClient, float delta);

  void StopPingServer();
}

public interface IPingServiceManager : IService
{
  void ProcessPingResponse(GameServerPingMessage message);
}

internal interface IPlayerControllerRepositoryControl
{
  PlayerController GetPlayerControllerById(StaticString id);
}

public interface IPlayerControllerRepositoryService : IService, IEnumerable, IRepositoryService<PlayerController>, IEnumerable<PlayerController>
{
  event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

  PlayerController ActivePlayerController { get; }

  void SetActivePlayerController(PlayerController playerController);
}

public interface IPlayerRepositoryService : IService, IEnumerable, IEnumerable<Player>, IRepositoryService<Player>
{
  event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

  int Count { get; }

  void NotifyChange(PlayerRepositoryChangeAction action, Player player);

  /// <summary>
  /// Looks a player up by the Steamworks SteamID of the user.
  /// </summary>
  Player GetPlayerBySteamID(Cyrotor.Interop.Steamworks.SteamID steamIDUser);

  /// <summary>
  /// Returns an array because more than one player can share an empire index.
  /// </summary>
  Player[] GetPlayersByEmpireIndex(int empireIndex);

  IList<Player> AsReadOnlyList();
}

public interface IPropertyEffectFeatureProvider
{
  SimulationObject GetSimulationObject();
}

public interface IQuestRepositoryService : IService, IEnumerable, IEnumerable<Quest>, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>
{
  event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

  int Count { get; }

  /// <summary>
  /// As with the other repositories, the indexer is typed as IGameEntity. TryGetValue returns a
  /// Quest.
  /// </summary>
  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<Quest> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  Empire GetEmpireForQuest(GameEntityGUID questGuid);

  QuestBehaviour GetQuestBehaviour(StaticString questName, int empireIndex);

  bool TryGetValue(GameEntityGUID guid, out Quest gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}


public interface IQuestRewardRepositoryService : IService
{
  Dictionary<ulong, Droplist> ArmiesKillRewards { get; }

  Dictionary<ulong, IDroppableWithRewardAllocation> ArmiesKilledRewards { get; }

  void AddRewardForArmyKill(GameEntityGUID armyGUID, StaticString droplistName);
}

public interface IRandomNumberGeneratorAIHelper : IService
{
  /// <summary>
  /// Integer and float overloads of Range. Which bounds are inclusive is left to the
  /// implementation.
  /// </summary>
  float Range(float min, float max);

  int Range(int min, int max);
}

public interface IRelationScoreProvider
{
  IEnumerable<DiplomaticRelationScore.ModifiersData> MofifiersDatas { get; }
}

public interface IReportInstruction
{
  /// <summary>
  /// Pack and Unpack operate on the same stream layout, so every field written in Pack must be read
  /// in Unpack in the same order.
  /// </summary>
  void Pack(System.IO.BinaryWriter writer);

  void Unpack(System.IO.BinaryReader reader);
}

public interface IReportSimulationInstruction : IReportInstruction, IUnitReportInstruction
{
  bool SilentInstruction { get; }
}

/// <summary>
/// Base contract shared by the typed repositories: register and unregister by instance, and
/// enumerate the registered items.
/// </summary>
public interface IRepositoryService<T> : IEnumerable, IEnumerable<T>
{
  void Register(T instance);

  void Unregister(T instance);
}

public interface IResourceRendererService : IService
{
  void Add(WorldPosition worldPosition);

  void Add(IEnumerable<WorldPosition> collection);

  void Clear();

  WorldArea FromPositionsToWorldArea();

  void Remove(WorldPosition worldPosition);

  void Remove(IEnumerable<WorldPosition> collection);

  void SetHighlightRegion(int regionIndex);

  void SetSelectedRegion(int regionIndex);
}

public interface IRuntimeModulePlaylistService : IService
{
  ModulePlaylist CurrentModulePlaylist { get; set; }
}

public interface IRuntimeModulePublicationService : IService
{
  event EventHandler<RuntimeModulePublicationProgressEventArgs> RuntimeModulePublicationProgress;

  event EventHandler<RuntimeModulePublicationSubmitedEventArgs> RuntimeModulePublicationSubmited;

  event EventHandler<RuntimeModulePublicationSubmitionFailedEventArgs> RuntimeModulePublicationSubmitionFailed;

  IRuntimeModulePublicationTask CurrentRuntimeModulePublicationTask { get; }

  /// <summary>
  /// The callback is optional. The bool result reports whether publishing was started, and
  /// progress, submission and failure are raised through the events above.
  /// </summary>
  bool Publish(RuntimeModuleEx runtimeModule, string changeNotes, RuntimeModulePublicationEventHandler callback = null);
}


public interface IRuntimeModulePublicationTask : IRuntimeModuleTask
{
  /// <summary>
  /// BytesProcessed and BytesTotal together give upload progress. With BytesTotal at zero, a ratio
  /// cannot be formed, so check for it before dividing.
  /// </summary>
  ulong BytesProcessed { get; }

  ulong BytesTotal { get; }

  string ChangeNotes { get; }

  Cyrotor.Interop.Steamworks.SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; }

  RuntimeModuleEx RuntimeModule { get; }
}

public interface IRuntimeModuleSubscriptionService : IService
{
  event EventHandler<ItemDownloadProgressEventArgs> ItemDownloadProgress;

  ReadOnlyCollection<ulong> Downloads { get; }

  /// <summary>
  /// Both out arrays list the requested ids that were not found, split into workshop and
  /// non-workshop items.
  /// </summary>
  RuntimeModuleConfigurationState GetRuntimeModuleListState(IEnumerable<string> runtimeModuleIds, out string[] missingWorkshopItems, out string[] missingNonWorkshopItems);

  bool IsInstalled(ulong publishedFileId);

  bool IsSubscribed(ulong publishedFileId);

  bool IsDownloading(ulong publishedFileId);

  void Subscribe(ulong publishedFileId);

  void Unsubscribe(ulong publishedFileId);
}

public interface ISeasonService : IService
{
  event EventHandler<SeasonChangeEventArgs> SeasonChange;

  event EventHandler IncomingMadSeason;

  int[] ImmunityBids { get; }

  void ForceCurrentSeason(StaticString seasonType);

  bool ForcePickSeasonEffect(StaticString seasonEffectName);

  bool ForceRemoveSeasonEffect(StaticString seasonEffectName);

  Season GetCurrentSeason();

  int GetEstimatedSeasonMinimumStartTurn(Season season, Empire empire);

  int GetEstimatedSeasonMaximumStartTurn(Season season, Empire empire);

  int GetExactSeasonEndTurn(Season season);

  int GetExactSeasonStartTurn(Season season);

  int GetExactInitialSummerStartTurn();

  /// <summary>
  /// season defaults to null, so the call can be made with no argument.
  /// </summary>
  Season GetNextSeason(Season season = null);

  Season GetNextPredictedSeason(Empire empire);

  Season GetSeasonByName(string seasonName);

  string GetSeasonIntensityName();

  Season GetWinterSeason();

  int[] GetSeasonEffectDisplayedScoresByEmpireIndex(SeasonEffect seasonEffect);

  int GetSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect);

  int GetLastSeasonEffectDisplayedScoreForEmpire(Empire referenceEmpire, SeasonEffect seasonEffect);

  int GetSeasonEffectScore(SeasonEffect seasonEffect);

  List<SeasonEffect> GetAvailableSeasonEffects();

  List<SeasonEffect> GetCandidateEffectsForSeasonType(string seasonType);

  IEnumerable<SeasonEffect> GetLastEffectCandidates(StaticString seasonType);

  int GetImmunityBid(int empireIndex);

  bool HasBeenInitialized();

  bool IsCurrentSeason(Season season);

  void RefreshDescriptorForImmuneEmpire(Empire empire);

  void UpdateWinterImmunityBids(bool startWinter);

  void WinterImmunityBid(int index, int value);

  float ComputePrayerOrbCost(Empire referenceEmpire);
}

public interface ISimulationContextProvider
{
  SimulationObject SimulationContext { get; }
}

public interface IStrategicAgent
{
  float InitialValue { get; }

  StaticString Name { get; }

  float Value { get; }

  void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition);

  void Load();
}

public interface ISynchronizationService : IService
{
  event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

  void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e);
}

public interface ISynchronousJobRepositoryAIHelper : IService
{
  bool IsEmpty { get; }

  void RegisterSynchronousJob(SynchronousJob job);
}

public interface ITag
{
  Tag Tag { get; set; }
}

/// <summary>
/// Enumerates both devices and KeyValuePair&lt;ulong, TerraformDevice&gt; entries, so foreach needs
/// an explicit element type.
/// </summary>
public interface ITerraformDeviceRepositoryService : IService, IEnumerable, IRepositoryService<TerraformDevice>, IEnumerable<TerraformDevice>, IEnumerable<KeyValuePair<ulong, TerraformDevice>>
{
  event EventHandler<TerraformDeviceRepositoryChangeEventArgs> TerraformDeviceRepositoryChange;

  int Count { get; }

  /// <summary>
  /// The indexer is typed as IGameEntity. Use TryGetValue to get a TerraformDevice.
  /// </summary>
  IGameEntity this[GameEntityGUID guid] { get; }

  IEnumerable<TerraformDevice> AsEnumerable(int empireIndex);

  bool Contains(GameEntityGUID guid);

  bool TryGetValue(GameEntityGUID guid, out TerraformDevice gameEntity);

  void Unregister(IGameEntity gameEntity);

  void Unregister(GameEntityGUID guid);
}

public interface ITerraformDeviceService : IService
{
  TerraformDevice AddDevice(GameEntityGUID guid, TerraformDeviceDefinition terraformDeviceDefinition, WorldPosition position, Empire empire);

  bool CanExecuteDeviceDismantling(Army army, TerraformDevice devie);

  /// <summary>
  /// Three overloads: by device alone, by device with an army, or by position with an army.
  /// </summary>
  void DestroyDevice(TerraformDevice device);

  void DestroyDevice(TerraformDevice device, Army army);

  void DestroyDevice(WorldPosition position, Army army);

  TerraformDevice GetDeviceAtPosition(WorldPosition position);

  ICollection<WorldPosition> GetDevicesPositions();

  int GetRangeForDeviceDefinition(StaticString deviceDefinitionName);

  bool HasDeviceInPosition(WorldPosition position);

  bool IsPositionValidForDevice(Cyrotor.Unity.Game.Empire empire, WorldPosition position);

  bool IsPositionNextToDevice(WorldPosition position);
}

public interface ITickable
{
  TickableState State { get; set; }

  /// <summary>
  /// Tick is driven by whoever registered the object. State is settable from outside, so the caller
  /// may change it between ticks.
  /// </summary>
  void Tick();
}

public interface ITickableRepositoryAIHelper : IService
{
  void Register(ITickable tickable);

  void Unregister(ITickable tickable);
}

public interface ITitleFeatureProvider
{
  string Title { get; }
}

public interface ITradable : IBinarySerializable
{
  int EmpireExclusionBits { get; }

  float Quantity { get; }

  TradableCategoryDefinition TradableCategoryDefinition { get; }

  int TurnWhenFirstPlacedOnMarket { get; }

  int TurnWhenLastExchangedOnMarket { get; }

  int TurnWhenLastHitOnMarket { get; }

  ulong UID { get; }

  bool IsTradableValid(Empire empire);

  float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire);

  /// <summary>
  /// This overload prices an explicit quantity. The one above takes no quantity argument.
  /// </summary>
  float GetPriceWithSalesTaxes(TradableTransactionType transactionType, Empire empire, float quantity);

  bool TryGetReferenceName(Empire empire, out string referenceName);
}

public interface ITradableWithOrigin
{
  TradableOrigin LastKnownOrigin { get; }
}

public interface ITradableWithStacking
{
  bool TryStack(ITradableWithStacking tradable);
}

public interface ITradeDataRepository : IService
{
  AIData_Tradable GetAIData(GameEntityGUID tradabelGuid);

  /// <summary>
  /// The generic forms are constrained to AIData_Tradable, so T must derive from it.
  /// </summary>
  T GetAIData<T>(GameEntityGUID tradabelGuid) where T : AIData_Tradable;

  bool TryGetAIData(GameEntityGUID tradabelGuid, out AIData_Tradable aiData);

  bool TryGetAIData<T>(GameEntityGUID tradabelGuid, out T aiData) where T : AIData_Tradable;
}

public interface ITradeManagementService : IService, IDumpable
{
  event EventHandler<TradableCollectionChangeEventArgs> CollectionChange;

  event EventHandler<TradableTransactionCompleteEventArgs> TransactionComplete;

  void Clear();

  Tradable CreateNewTradableBooster(StaticString boosterDefinitionName, float quantity, params GameEntityGUID[] gameEntityGUIDs);

  Tradable CreateNewTradableHero(Unit unit);

  Tradable CreateNewTradableUnit(Unit unit);

  Tradable CreateNewTradableResources(StaticString resourceName, float quantity);

  void Collect();

  bool CollectTradableBooster(TradableBooster tradableBooster);

  bool CollectTradableUnit(TradableUnit tradableUnit, Unit unit, int empireIndex);

  bool CollectTradableResource(TradableResource tradableResource);

  ReadOnlyCollection<TradableTransaction> GetPastTransactions();

  void NotifyTradableTransactionComplete(TradableTransactionType transactionType, Empire empire, ITradable tradable, float quantity, float price);

  void OnBeginTurn();

  void RefreshEmpireExclusionBits(Tradable tradable, int bits);

  void ReplicateUnit(Unit unit);

  void ReplicateUnitDesign(UnitDesign unitDesign);

  void SetTendency(StaticString tradableCategoryName, float tendency);

  bool TryConsumeTradable(ulong uid, float quantity);

  /// <summary>
  /// The params array lets callers pass extra allocation arguments without a new overload. An empty
  /// array is a valid call.
  /// </summary>
  bool TryConsumeTradableAndAllocateTo(ulong uid, float quantity, Empire empire, params object[] parameters);

  bool TryGetTradableByUID(ulong uid, out ITradable tradable);

  bool TryGetTradableCategories(out List<TradableCategoryDefinition> tradableCategoryDefinitions);

  bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency state);

  /// <summary>
  /// Same lookup as the overload above, but it also returns the stock factor.
  /// </summary>
  bool TryGetTradableCategoryState(StaticString tradableCategoryName, out TradableCategoryTendency tendency, out TradableCategoryStockFactor stockFactor);

  bool TryGetTradables(StaticString tradableCategoryName, out List<ITradable> tradables);

  bool TryGetTradablesByCategory(StaticString tradableCategoryCategory, out List<ITradable> tradables);

  bool TryRetrieveUnit(GameEntityGUID gameEntityGUID, out Unit unit);

  bool TryRetrieveUnitDesign(ulong barcode, out UnitDesign unitDesign);

  /// <summary>
  /// The reserved tradable comes back through the out parameter. Check the bool result before using
  /// it.
  /// </summary>
  bool TryReserveTradable(ulong uid, float quantity, out ITradable tradable);

  float UpdateTendency(TradableCategoryDefinition tradableCategoryDefinition, float amount);
}

public interface ITutorialService : IService
{
  bool IsActive { get; set; }

  string GetValue(StaticString key);

  T GetValue<T>(StaticString key);

  /// <summary>
  /// Takes a fallback value for when the key has no stored value. Prefer TryGetValue when absence
  /// must be told apart from a stored default.
  /// </summary>
  T GetValue<T>(StaticString key, T defaultValue);

  void SetValue<T>(StaticString key, T value);

  void SetValue(StaticString key, string value);

  bool TryGetValue(StaticString key, out string value);

  bool TryGetValue<T>(StaticString key, out T value);
}

public interface IUnitAbilityController
{
    bool CheckUnitAbility(StaticString unitAbilityName, int level = -1);

    UnitAbilityReference[] GetAbilities();

    StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName);
}

public interface IUnitDesignAIHelper : IAIEvaluationHelper<ConstructibleElement, InterpreterContext>, IService, ISimulationAIEvaluationHelper<ConstructibleElement>
{
    float ComputeResourceAvailabilityByUnit(Empire empire, ResourceDefinition resourceDefinition);
}

public interface IUnitDesignDatabase
{
  ReadOnlyCollection<UnitDesign> DatabaseCompatibleUnitDesigns { get; }

  ReadOnlyCollection<UnitDesign> UserDefinedUnitDesigns { get; }

  ReadOnlyCollection<UnitBodyDefinition> AvailableUnitBodyDefinitions { get; }

  /// <summary>
  /// The parameter is a UnitBodyDefinition despite its name.
  /// </summary>
  bool CheckWhetherUnitBodyDefinitionIsValid(UnitBodyDefinition unitDesign);

  bool CheckWhetherUnitDesignIsValid(UnitDesign unitDesign);

  IEnumerable<UnitBodyDefinition> GetAvailableUnitBodyDefinitionsAsEnumerable();

  IEnumerable<UnitDesign> GetAvailableUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetDatabaseCompatibleUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetUserDefinedUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetOutdatedUnitDesignsAsEnumerable();

  IEnumerable<UnitDesign> GetRegisteredUnitDesignsAsEnumerable();

  /// <summary>
  /// Lookups by model, by model and revision, or by name. searchAlsoInOutdated defaults to false,
  /// so outdated designs are searched only when true is passed.
  /// </summary>
  bool TryGetValue(uint model, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

  bool TryGetValue(uint model, uint modelRevision, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);

  bool TryGetValue(StaticString unitDesignName, out UnitDesign unitDesign, bool searchAlsoInOutdated = false);
}
