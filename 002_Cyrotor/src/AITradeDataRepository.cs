/*
 * Keeps one AI record per tradable that the trade management service lists, keyed by GUID, and
 * builds each record from the type registered for the tradable's runtime class. Initialize
 * subscribes to collection changes, maps TradableUnit and TradableHero to AIData_TradableUnit,
 * creates records for the tradables already listed and registers itself as ITradeDataRepository;
 * Release unsubscribes. Change events add records for newly listed tradables and drop records for
 * tradables that are no longer listed. RunAIThread runs each stored record's own update.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;

public class AITradeDataRepository : AIHelper, ITradeDataRepository, IService
{
	private ITradeManagementService tradeManagementService;

	/// <summary>
	/// Maps an exact runtime type to its record type; lookup uses GetType, so a subclass of a
	/// registered type gets no record.
	/// </summary>
	private Dictionary<Type, Type> aiDataTypeByGameEntityType = new Dictionary<Type, Type>();
	private Dictionary<GameEntityGUID, AIData_Tradable> tradableDataRepository = new Dictionary<GameEntityGUID, AIData_Tradable>();

	public AIData_Tradable GetAIData(GameEntityGUID tradabelGuid)
	{
		if (!this.tradableDataRepository.ContainsKey(tradabelGuid))
		{
			return null;
		}
		return this.tradableDataRepository[tradabelGuid];
	}

	/// <summary>
	/// Returns null both when no record exists and when the stored record is not a T.
	/// </summary>
	public T GetAIData<T>(GameEntityGUID tradabelGuid) where T : AIData_Tradable
	{
		if (!this.tradableDataRepository.ContainsKey(tradabelGuid))
		{
			return default(T);
		}
		return (this.tradableDataRepository[tradabelGuid] as T);
	}

	public override System.Collections.IEnumerator Initialize(Cyrotor.Unity.Framework.IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		this.tradeManagementService = gameService.Game.Services.GetService<ITradeManagementService>();
		this.tradeManagementService.CollectionChange += new EventHandler<TradableCollectionChangeEventArgs>(this.TradeManagementService_CollectionChange);
		this.RegisterAIDataTypeInternal(typeof(TradableUnit), typeof(AIData_TradableUnit));
		this.RegisterAIDataTypeInternal(typeof(TradableHero), typeof(AIData_TradableUnit));
		// Must follow the registrations: TryInstanciateAIData finds no record type for an
		// unregistered class and skips it.
		this.ApplyAIDataType();
		serviceContainer.AddService<ITradeDataRepository>(this);
		yield break;
	}
	
	public override void Release()
	{
		base.Release();
		// A new delegate over the same method and target compares equal to the subscribed one, so
		// this removes the handler added in Initialize.
		this.tradeManagementService.CollectionChange -= new EventHandler<TradableCollectionChangeEventArgs>(this.TradeManagementService_CollectionChange);
	}

	public override void RunAIThread()
	{
		base.RunAIThread();
		// A record's RunAIThread must not change tradableDataRepository, because changing a
		// Dictionary while it is enumerated throws InvalidOperationException.
		using (Dictionary<GameEntityGUID, AIData_Tradable>.ValueCollection.Enumerator enumerator = this.tradableDataRepository.Values.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				AIData_Tradable aiData = enumerator.Current;
				aiData.RunAIThread();
			}
		}
	}

	public bool TryGetAIData(GameEntityGUID tradabelGuid, out AIData_Tradable aiData)
	{
		return tradableDataRepository.TryGetValue(tradabelGuid, out aiData);
	}

	/// <summary>
	/// Returns false with a null result both when the GUID is absent and when the stored record is
	/// not a T.
	/// </summary>
	public bool TryGetAIData<T>(GameEntityGUID tradabelGuid, out T aiData) where T : AIData_Tradable
	{
		aiData = default(T);
		if (!this.tradableDataRepository.ContainsKey(tradabelGuid))
		{
			return false;
		}
		aiData = (this.tradableDataRepository[tradabelGuid] as T);
		return !(aiData == null);
	}

	private void ApplyAIDataType()
	{
		List<TradableCategoryDefinition> tradableCategories;
		List<ITradable> tradables;

		// A tradable gets a record only if it has none yet and its class is registered; tradables
		// with unregistered classes are left out without any log.
		if (!this.tradeManagementService.TryGetTradableCategories(out tradableCategories))
		{
			return;
		}
		for (int i = 0; i < tradableCategories.Count; i++)
		{
			if (this.tradeManagementService.TryGetTradables(tradableCategories[i].Name, out tradables))
			{
				AIData_Tradable aiData;
				for (int j = 0; j < tradables.Count; j++)
				{
					ITradable tradable = tradables[j];
					if (!this.tradableDataRepository.ContainsKey((GameEntityGUID)tradable.UID))
					{
						if (this.TryInstanciateAIData(tradable, out aiData))
						{
							this.tradableDataRepository.Add((GameEntityGUID)tradable.UID, aiData);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Registering the same game entity type again replaces its record type instead of throwing.
	/// </summary>
	private void RegisterAIDataTypeInternal(System.Type gameEntityType, System.Type aiDataType)
	{
		if (this.aiDataTypeByGameEntityType.ContainsKey(gameEntityType))
		{
			this.aiDataTypeByGameEntityType[gameEntityType] = aiDataType;
			return;
		}
		this.aiDataTypeByGameEntityType.Add(gameEntityType, aiDataType);
	}

	/// <summary>
	/// A null Tradables list triggers a full resync; otherwise each tradable in the list is checked
	/// on its own.
	/// </summary>
	private void TradeManagementService_CollectionChange(object sender, TradableCollectionChangeEventArgs e)
	{
		if (e.Tradables == null)
		{
			this.UpdateAllTradableStatus();
			return;
		}
		foreach (ITradable tradable in e.Tradables)
		{
			this.UpdateTradableStatus(tradable);
		}
	}

	/// <summary>
	/// Creates the record through the registered type's parameterless constructor and then
	/// initializes it. An unregistered type returns false. Any exception during creation or
	/// Initialize is logged and also returns false with null, including a registered type that is
	/// not an AIData_Tradable, whose failed cast leaves null for Initialize.
	/// </summary>
	private bool TryInstanciateAIData(ITradable tradable, out AIData_Tradable aiData)
	{
		aiData = null;
		System.Type type = tradable.GetType();
		if (this.aiDataTypeByGameEntityType.ContainsKey(type))
		{
			try
			{
				aiData = (Activator.CreateInstance(this.aiDataTypeByGameEntityType[type]) as AIData_Tradable);
				aiData.Initialize(tradable);
			}
			catch (System.Exception ex)
			{
				aiData = null;
				Diagnostics.LogError("Cannot instanciate AIData of type {0}.\nException = {1}", new object[]
				{
					this.aiDataTypeByGameEntityType[type].ToString(),
					ex.ToString()
				});
			}
		}
		return !(aiData == null);
	}

	/// <summary>
	/// First pass: every listed tradable without a record goes through UpdateTradableStatus. Second
	/// pass: records whose UID the service no longer finds are removed; unlike in
	/// UpdateTradableStatus, Release is not called on them.
	/// </summary>
	private void UpdateAllTradableStatus()
	{
		List<TradableCategoryDefinition> tradableCategories;
		List<ITradable> tradables = null;
		if (!this.tradeManagementService.TryGetTradableCategories(out tradableCategories))
		{
			return;
		}
		for (int i = 0; i < tradableCategories.Count; i++)
		{
			if (this.tradeManagementService.TryGetTradables(tradableCategories[i].Name, out tradables))
			{
				for (int j = 0; j < tradables.Count; j++)
				{
					ITradable tradable = tradables[j];
					if (!this.tradableDataRepository.ContainsKey((GameEntityGUID)tradable.UID))
					{
						this.UpdateTradableStatus(tradable);
					}
				}
			}
		}
		// tradables is reused as scratch for stale entries; it is null only when no category returned
		// a list.
		if (tradables == null)
		{
			tradables = new List<ITradable>();
		}
		tradables.Clear();
		// Stale records are only collected here and removed in the next loop, because the
		// dictionary cannot change while its values are enumerated.
		foreach (AIData_Tradable aiData in this.tradableDataRepository.Values)
		{
			ITradable listedTradable;
			if (!this.tradeManagementService.TryGetTradableByUID(aiData.Tradable.UID, out listedTradable))
			{
				tradables.Add(aiData.Tradable);
			}
		}
		for (int k = 0; k < tradables.Count; k++)
		{
			this.tradableDataRepository.Remove((GameEntityGUID)tradables[k].UID);
		}
	}
	
	/// <summary>
	/// If the service still lists the UID, a record is added when none exists and one can be built;
	/// a tradable that already has a record keeps the record initialized earlier. If the UID is no
	/// longer listed, the record is released and then removed.
	/// </summary>
	private void UpdateTradableStatus(ITradable tradable)
	{
		AIData_Tradable aIData_Tradable;
		ITradable currentTradable;
		if (this.tradeManagementService.TryGetTradableByUID(tradable.UID, out currentTradable))
		{
			// The service's current instance replaces the argument, so a new record refers to the
			// listed object.
			tradable = currentTradable;
			if (!this.TryGetAIData((GameEntityGUID)tradable.UID, out aIData_Tradable) && this.TryInstanciateAIData(tradable, out aIData_Tradable))
			{
				this.tradableDataRepository.Add((GameEntityGUID)tradable.UID, aIData_Tradable);
				return;
			}
		}
		else if (this.TryGetAIData((GameEntityGUID)tradable.UID, out aIData_Tradable))
		{
			aIData_Tradable.Release();
			this.tradableDataRepository.Remove((GameEntityGUID)tradable.UID);
		}
	}
}
