/*
 * Keeps one AI data object per game entity whose runtime type has a registered AI data type, keyed
 * by the entity's GUID. Initialize subscribes to the entity repository's change event, registers
 * the Army, Unit and City mappings and creates data for entities already present. After that, the
 * event handler creates data for added entities, releases it for removed ones and drops everything
 * on a clear. Load and RunAIThread forward to each stored object, and ReadXml/WriteXml persist
 * them inside an "AIData" element. ReadXml, ApplyAIDataType and the handler all use the repository
 * service fetched in Initialize, so they must run between Initialize and Release.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;

/// <remarks>
/// Contains the AIData of the current player. This AI helper is resposible for handling the creation, loading, deletion and resets of the AIData instances.
/// </remarks>
public class AIDataRepositoryAIHelper : AIHelper, IAIDataRepositoryAIHelper
{
    #region Fields
    public const string RegistryPath = "AI/AIHelpers/AIDataRepository";

    private IGameEntityRepositoryService gameEntityRepositoryService;

    /// <summary>
    /// Maps an exact game entity runtime type to the AI data type created for it; lookups use
    /// GetType(), so a subclass of a registered entity type gets no data unless it is registered
    /// itself.
    /// </summary>
    private Dictionary<Type, Type> aiDataTypeByGameEntityType = new Dictionary<Type, Type>();
    /// <summary>
    /// One AI data object per entity GUID, filled by ApplyAIDataType, ReadXml and the Add event,
    /// and emptied on Remove, Clear and Release; stored values are never null because only
    /// successful instantiations are added.
    /// </summary>
    private Dictionary<GameEntityGUID, AIData_GameEntity> gameEntityData = new Dictionary<GameEntityGUID, AIData_GameEntity>();

    #endregion Fields

    #region Properties

    /// <summary>
    /// Yields the registered AI data types, that is the mapping's values, not the per-entity data
    /// instances.
    /// </summary>
    public IEnumerable AIDataGameEntities
    {
        get
        {
            return this.aiDataTypeByGameEntityType.Values;
        }
    }

    #endregion Properties

    #region Instance Methods

    /// <summary>
    /// Returns null rather than throwing when the GUID has no entry.
    /// </summary>
    public AIData_GameEntity GetAIData(GameEntityGUID gameEntityGuid)
    {
        if (!this.gameEntityData.ContainsKey(gameEntityGuid))
        {
            return null;
        }

        return this.gameEntityData[gameEntityGuid];
    }

    /// <summary>
    /// The as cast also yields null when an entry exists but is another AI data type, e.g. asking
    /// for AIData_City with an army's GUID.
    /// </summary>
    public T GetAIData<T>(GameEntityGUID gameEntityGuid) where T: AIData_GameEntity
    {
        if (!this.gameEntityData.ContainsKey(gameEntityGuid))
        {
            return null;
        }

        return this.gameEntityData[gameEntityGuid] as T;
    }

    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);

        this.gameEntityRepositoryService = game.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(this.gameEntityRepositoryService != null);

        // Subscribing first lets the handler cover entities added later, while ApplyAIDataType
        // below covers those already in the repository.
        this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;

        this.RegisterAIDataTypeInternal(typeof(Army), typeof(AIData_Army));
        this.RegisterAIDataTypeInternal(typeof(Unit), typeof(AIData_Unit));
        this.RegisterAIDataTypeInternal(typeof(City), typeof(AIData_City));

        // Creates data for every existing entity whose type was just registered.
        this.ApplyAIDataType();

        // The helper is only published once its mappings and initial data exist.
        serviceContainer.AddService<IAIDataRepositoryAIHelper>(this);
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
        // Entries created later by the Add event are loaded by the handler instead.
        foreach (AIData_GameEntity gameEntityData in this.gameEntityData.Values)
        {
            gameEntityData.Load();
        }
    }

    public bool IsGUIDValid(GameEntityGUID gameEntityGuid)
    {
        // GameEntityGUID.Zero is rejected up front; any other GUID counts as valid only while it
        // has an entry.
        if (gameEntityGuid == GameEntityGUID.Zero)
        {
            return false;
        }

        return this.gameEntityData.ContainsKey(gameEntityGuid);
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // An empty AIData element holds nothing, so it is skipped whole.
        if (reader.IsStartElement("AIData") && reader.IsEmptyElement())
        {
            reader.Skip();
        }
        else
        {
            reader.ReadStartElement("AIData");
            while (reader.IsStartElement())
            {
                // Each child carries its entity GUID as an attribute; children whose entity is no
                // longer in the repository are skipped.
                GameEntityGUID gameEntityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("Guid");
                if (this.gameEntityRepositoryService.Contains(gameEntityGuid))
                {
                    AIData_GameEntity aiData = this.GetAIData(gameEntityGuid);
                    // Data usually exists already from Initialize; it is created and added here
                    // only when missing.
                    if (aiData == null && this.TryInstanciateAIData(this.gameEntityRepositoryService[gameEntityGuid], out aiData))
                    {
                        this.gameEntityData.Add(gameEntityGuid, aiData);
                    }
                    // For unit data this method reads no end element, leaving the whole element to
                    // that data's ReadXml; other types get the AIDataElement end tag read below.
                    if (aiData is AIData_Unit)
                    {
                        aiData.ReadXml(reader);
                    }
                    else if (aiData != null && !reader.IsEmptyElement())
                    {
                        // The base ReadXml reads only the start element, so a subclass reads its
                        // content before this method reads the end tag.
                        aiData.ReadXml(reader);
                        reader.ReadEndElement("AIDataElement");
                    }
                    else
                    {
                        // Either the entity's type has no registered data type or the element is
                        // empty; skipping keeps the reader on the next sibling.
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement("AIData");
        }
    }

    /// <summary>
    /// ApplyAIDataType skips GUIDs that already have data, so re-registering an entity type only
    /// affects entities without data; existing instances keep their old type.
    /// </summary>
    public void RegisterAIDataType(Type gameEntityType, Type aiDataType)
    {
        this.RegisterAIDataTypeInternal(gameEntityType, aiDataType);
        this.ApplyAIDataType();
    }

    public override void Release()
    {
        base.Release();

        // The maps are cleared without calling Release on each stored object.
        this.aiDataTypeByGameEntityType.Clear();
        this.gameEntityData.Clear();
        // The null check covers Release being called before Initialize set the service.
        if (this.gameEntityRepositoryService != null)
        {
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
            this.gameEntityRepositoryService = null;
        }
    }

    public override void RunAIThread()
    {
        base.RunAIThread();
        foreach (KeyValuePair<GameEntityGUID, AIData_GameEntity> keyPair in this.gameEntityData)
        {
            keyPair.Value.RunAIThread();
        }
    }

    public bool TryGetAIData(GameEntityGUID gameEntityGuid, out AIData_GameEntity aiData)
    {
        return this.gameEntityData.TryGetValue(gameEntityGuid, out aiData);
    }

    /// <summary>
    /// Returns false both when no entry exists and when the entry is not a T; aiData is null in
    /// both cases.
    /// </summary>
    public bool TryGetAIData<T>(GameEntityGUID gameEntityGuid, out T aiData) where T: AIData_GameEntity
    {
        aiData = null;
        if (!this.gameEntityData.ContainsKey(gameEntityGuid))
        {
            return false;
        }

        aiData = this.gameEntityData[gameEntityGuid] as T;
        return aiData != null;
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteStartElement("AIData");
        foreach (KeyValuePair<GameEntityGUID, AIData_GameEntity> keyPair in this.gameEntityData)
        {
            // Entries with an invalid key or a released entity (GameEntity null) are left out; the
            // data's own WriteXml must run on a live entity because it writes the Guid attribute
            // that ReadXml matches on.
            if (!keyPair.Key.IsValid
                || keyPair.Value.GameEntity == null)
            {
            }
            else
            {
                writer.WriteStartElement("AIDataElement");
                keyPair.Value.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        writer.WriteEndElement();
    }

    private void ApplyAIDataType()
    {
        IRepositoryService<IGameEntity> gameEntityRepository = this.gameEntityRepositoryService;
        foreach (IGameEntity gameEntity in gameEntityRepository)
        {
            // GUIDs that already have data are kept, so this can run again after each registration
            // without duplicating entries.
            if (this.gameEntityData.ContainsKey(gameEntity.GUID))
            {
                continue;
            }
            AIData_GameEntity aiData;
            if (this.TryInstanciateAIData(gameEntity, out aiData))
            {
                this.gameEntityData.Add(gameEntity.GUID, aiData);
            }
        }
    }

    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameEntityRepositoryChangeAction.Add:
                // The entity is looked up by the event's GUID, so it is expected to be in the
                // repository already when Add is raised.
                IGameEntity gameEntity = this.gameEntityRepositoryService[(GameEntityGUID)e.GameEntityGuid];
                AIData_GameEntity aiData;
                if (this.TryInstanciateAIData(gameEntity, out aiData))
                {
                    // Dictionary.Add throws if this GUID already has data.
                    this.gameEntityData.Add(gameEntity.GUID, aiData);
                    // New data is loaded at once, as Load did for entries created earlier.
                    aiData.Load();
                }
                break;
            case GameEntityRepositoryChangeAction.Remove:
                if (this.gameEntityData.ContainsKey((GameEntityGUID)e.GameEntityGuid))
                {
                    // Release clears the data's GameEntity before the entry is removed.
                    this.gameEntityData[(GameEntityGUID)e.GameEntityGuid].Release();
                    this.gameEntityData.Remove((GameEntityGUID)e.GameEntityGuid);
                }
                break;
            case GameEntityRepositoryChangeAction.Clear:
                foreach (KeyValuePair<GameEntityGUID, AIData_GameEntity> keyPair in this.gameEntityData)
                {
                    // Every entry is released before the map is emptied, unlike the helper's own
                    // Release.
                    keyPair.Value.Release();
                }
                this.gameEntityData.Clear();
                break;
        }
    }

    private void RegisterAIDataTypeInternal(Type gameEntityType, Type aiDataType)
    {
        // A later registration for the same entity type overwrites the earlier one.
        if (this.aiDataTypeByGameEntityType.ContainsKey(gameEntityType))
        {
            this.aiDataTypeByGameEntityType[gameEntityType] = aiDataType;
        }
        else
        {
            this.aiDataTypeByGameEntityType.Add(gameEntityType, aiDataType);
        }
    }

    private bool TryInstanciateAIData(IGameEntity gameEntity, out AIData_GameEntity aiData)
    {
        aiData = null;
        // The exact runtime type is the key, so base or interface types never match.
        Type type = gameEntity.GetType();
        if (this.aiDataTypeByGameEntityType.ContainsKey(type))
        {
            try
            {
                // Activator needs a public parameterless constructor on the registered type.
                aiData = Activator.CreateInstance(this.aiDataTypeByGameEntityType[type]) as AIData_GameEntity;
                // If the created object is not an AIData_GameEntity, as yields null and this call
                // throws; the catch logs it and the method returns false.
                aiData.Initialize(gameEntity);
            }
            catch (Exception exception)
            {
                aiData = null;
                Diagnostics.LogError("Cannot instanciate AIData of type {0}.\nException = {1}", this.aiDataTypeByGameEntityType[type].ToString(), exception.ToString());
            }
        }
        return aiData != null;
    }
    #endregion Instance Methods
}
