#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Localization.Translation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

using Thread = Cyrotor.Threading.Thread;

#endregion

#region AIPlayer class

/// <summary>
/// This class models the initialization and updating of an individual AI player/faction.
/// </summary>
[Diagnostics.Tag("AI")]
public class AIPlayer : IXmlSerializable
{
    #region Constructors and Destructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public AIPlayer()
    {
        #region Members

        this.AIEntities = new List<AIEntity>();
        this.AIState = PlayerState.Deactivated;

        #endregion
    }

    ~AIPlayer()
    {
    }

    #endregion

    #region Public Enums

    /// <remarks>Members order needs to be preserved on O.L.O.S.F.</remarks>
    public enum PlayerState
    {
        undefined,
        EmpireControlledByAI,
        EmpireControlledByHuman,
        WaitingForDeconexionConfirmation,
        Deactivated,
        Dead,
    }

    #endregion

    #region Public Properties and Indexers

    /// <summary>
    /// Gets the list of all the entities owned by this player.
    /// </summary>
    public List<AIEntity> AIEntities { get; private set; }

    /// <summary>
    /// Gets the current state of this AI.
    /// </summary>
    public PlayerState AIState { get; private set; }

    /// <summary>
    /// Gets the blackboard of this AI player.
    /// </summary>
    public Blackboard Blackboard { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the AI has been initialized after having been freed.
    /// </summary>
    public bool HasBeenInitialized { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this player is processing a turn.
    /// </summary>
    public bool IsProcessing { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Call this from the same thread that started the AI will stop it.
    /// </summary>
    public void Cancel()
    {
        if (this.thread != null && this.thread.IsAlive)
        {
            this.thread.Abort();
        }
    }

    /// <summary>
    /// AIEntities tell this player if they are waiting on something and cannot end the turn and, if any do, this player 
    /// will enter idle mode.
    /// </summary>
    public virtual bool CanEndTurn()
    {
        // Only an AI-controlled empire waits on its entities. In any other state, or with no
        // entities, the turn can always end.
        if (this.AIState == PlayerState.EmpireControlledByAI)
        {
            for (int i = 0; i < this.AIEntities.Count; i++)
            {
                if (this.AIEntities[i].CanEndTurn() == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Set the AI player state.
    /// </summary>
    /// <param name="newState">
    /// The new state.
    /// </param>
    public void ChangeAIState(PlayerState newState)
    {
        Diagnostics.Log("AIMaster {2} change its state from {0} to {1}.", this.AIState, newState, this.ToString());
        // The state is assigned before the event is raised, so handlers see the new value.
        this.AIState = newState;
        this.OnAIPlayerStateChange();
    }

    /// <summary>
    /// Gets an AIEntity.
    /// </summary>
    /// <typeparam name="T">The requested type. A derivative of <see cref="AIEntity"/>.</typeparam>
    /// <returns>The first encountered AI entity of that type.</returns>
    public T GetEntity<T>() where T : AIEntity
    {
        Diagnostics.Assert(this.AIEntities != null);
        for (int i = 0; i < this.AIEntities.Count; i++)
        {
            // The test uses "is", so subclasses of T also match. The first one in list order is
            // returned, or null if none matches.
            if (this.AIEntities[i] is T)
            {
                return this.AIEntities[i] as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets an AIEntity.
    /// </summary>
    /// <typeparam name="T">The requested type. A derivative of <see cref="AIEntity"/>.</typeparam>
    /// <returns>The first encountered AI entity of that type.</returns>
    public T GetEntity<T>(Predicate<T> predicate) where T : AIEntity
    {
        Diagnostics.Assert(this.AIEntities != null);
        for (int i = 0; i < this.AIEntities.Count; i++)
        {
            T match = this.AIEntities[i] as T;
            if (match == null)
            {
                continue;
            }

            // The predicate is only called on entities that are already of type T.
            if (predicate(match) == false)
            {
                continue;
            }

            return this.AIEntities[i] as T;
        }

        return null;
    }

    /// <summary>
    /// Initializes this AI player.
    /// </summary>
    /// <param name="isThreaded">
    /// Specifies if this AI must run on its own thread.
    /// </param>
    /// <returns>
    /// A co-routine.
    /// </returns>
    public IEnumerator Initialize(bool isThreaded)
    {
        // Protection against duplicated initialization.
        if (this.HasBeenInitialized)
        {
            // A second call does nothing until Release clears HasBeenInitialized.
            yield break;
        }

        // The blackboard is created before OnInitialize, so overrides can already use it.
        this.Blackboard = new Blackboard();

        yield return this.OnInitialize();

        if (isThreaded)
        {
            // The thread is only created here. Load starts it once every entity has loaded.
            this.thread = new Thread(this.ToString(), Run);
            this.aiEventWaitHandler = new EventWaitHandle(false, EventResetMode.ManualReset);
        }
        else
        {
            this.thread = null;
            this.aiEventWaitHandler = null;
        }

        this.HasBeenInitialized = true;
    }

    /// <summary>
    /// Processes and loads the routines required for initialization.
    /// </summary>
    public IEnumerator Load()
    {
        for (int i = 0; i < this.AIEntities.Count; i++)
        {
            yield return this.AIEntities[i].Load();
        }

        if (this.thread != null)
        {
            Diagnostics.Log("Run thread {0}.", this.thread.Name);
            this.thread.Start();
        }
    }

    /// <summary>
    /// Tear down this AI and cancel the current process.
    /// </summary>
    public void Release()
    {
        // Releasing a player that was never initialized does nothing. This also keeps OnRelease
        // away from a null Blackboard.
        if (this.HasBeenInitialized == false)
        {
            return;
        }

        this.OnRelease();

        this.HasBeenInitialized = false;
    }

    /// <summary>
    /// Takes a turn for the player.
    /// </summary>
    public void Start()
    {
        // A turn requested while one is still running is dropped, not queued.
        if (this.IsProcessing)
        {
            return;
        }

        this.IsProcessing = true;

        if (this.thread != null)
        {
            // In threaded mode this returns at once. Callers learn that the turn has ended by
            // polling IsProcessing.
            this.aiEventWaitHandler.Set();
        }
        else
        {
            // Without a thread, the whole turn runs on the caller's thread before Start returns.
            this.OnRun();
            this.IsProcessing = false;
        }
    }

    #endregion

    #region Events

    public event EventHandler AIPlayerStateChange;

    #endregion

    #region Methods

    protected virtual IEnumerator OnInitialize()
    {
        yield break;
    }

    protected virtual void OnRelease()
    {
        for (int i = 0; i < this.AIEntities.Count; i++)
        {
            this.AIEntities[i].Release();
        }

        this.AIEntities.Clear();

        if (this.thread != null)
        {
            this.thread.Abort();
            this.thread.Dispose();
            this.thread = null;
            this.IsProcessing = false;
        }

        this.Blackboard.Clear();
        // The blackboard is dropped so that a later Initialize builds a fresh one.
        this.Blackboard = null;
    }

    /// <summary>
    /// Updates the AI Entities contained in this player.
    /// </summary>
    protected virtual void OnRun()
    {
        try
        {
            // Refresh the global blackboard.
            this.Blackboard.Tick();

            for (int i = 0; i < this.AIEntities.Count; i++)
            {
                this.AIEntities[i].TurnUpdate();
            }

            // TurnUpdate has already run for every entity, whatever the state. Only the pass loop
            // is skipped for deactivated or dead players.
            if (this.AIState != PlayerState.Deactivated && this.AIState != PlayerState.Dead)
            {
                bool mustContinue = true;
                int passId = 0;

                // Passes repeat until no entity asks for another one. The loop ends only when
                // every entity's NextPass returns false within the same pass, and passId counts up
                // from 0 so entities can tell which pass they are in.
                while (mustContinue)
                {
                    mustContinue = false;
                    for (int i = 0; i < this.AIEntities.Count; i++)
                    {
                        // Note that no short-circuit optimization must take place, we need all NextPass method to be called.
                        mustContinue = this.AIEntities[i].NextPass(passId) || mustContinue;
                    }

                    passId++;
                }
            }
        }
        catch (Exception exception)
        {
            // The exception is logged and not rethrown, so the loop in Run keeps waiting for the
            // next turn and IsProcessing is still cleared after OnRun returns.
            Diagnostics.LogError("Exception raised during AI run. AI = {0}.\n Exception: {1}", this.ToString(), exception.ToString());
        }
    }

    /// <summary>
    /// Apply the personalities
    /// </summary>
    protected void ApplyPersonalities(Game game, IEnumerable<Empire> empires)
    {
        // With no empires there is nothing to apply, so the database is not queried.
        if (!empires.Any())
        {
            return;
        }

        IDatabase<GameModifierDefinition> gameModifierDefinitiondatabase = Databases.GetDatabase<GameModifierDefinition>(false);
        Diagnostics.Assert(gameModifierDefinitiondatabase != null);

        GameModifierDefinition gameDifficultyGameModifierDefinition;
        // A setting that has no definition in the database is stored as null and skipped below.
        if (gameModifierDefinitiondatabase.TryGetValue(GameModifierDefinition.GetGameDifficultyReference(game.GameDifficulty), out gameDifficultyGameModifierDefinition) == false)
        {
            gameDifficultyGameModifierDefinition = null;
        }

        GameModifierDefinition gameSpeedGameModifierDefinition;
        if (gameModifierDefinitiondatabase.TryGetValue(GameModifierDefinition.GetGameSpeedReference(game.GameSpeed), out gameSpeedGameModifierDefinition) == false)
        {
            gameSpeedGameModifierDefinition = null;
        }

        GameModifierDefinition minorFactionGameModifierDefinition;
        if (gameModifierDefinitiondatabase.TryGetValue(GameModifierDefinition.GetMinorFactionDifficultyReference(game.MinorFactionDifficulty), out minorFactionGameModifierDefinition) == false)
        {
            minorFactionGameModifierDefinition = null;
        }

        // Per empire, the order is difficulty, speed, minor faction, faction affinity, then random
        // personalities. Each one adds to what is already there.
        foreach (Empire empire in empires)
        {
            if (gameDifficultyGameModifierDefinition != null)
            {
                this.ApplyPersonalitiesFromGameModifier(gameDifficultyGameModifierDefinition, empire);
            }

            if (gameSpeedGameModifierDefinition != null)
            {
                this.ApplyPersonalitiesFromGameModifier(gameSpeedGameModifierDefinition, empire);
            }

            if (minorFactionGameModifierDefinition != null)
            {
                this.ApplyPersonalitiesFromGameModifier(minorFactionGameModifierDefinition, empire);
            }

            GameModifierDefinition factionAffinityGameModifierDefinition;
            // This lookup does not depend on the empire, yet it is repeated for each one.
            if (gameModifierDefinitiondatabase.TryGetValue(GameModifierDefinition.GetFactionAffinityReference(), out factionAffinityGameModifierDefinition))
            {
                this.ApplyPersonalitiesFromGameModifier(factionAffinityGameModifierDefinition, empire);
            }

            this.ApplyRandomPersonalities(empire);
        }
    }

    #endregion

    #region Methods

    private void ApplyPersonalitiesFromGameModifier(GameModifierDefinition gameModifierDefinition, Empire empire)
    {
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();

        for (int i = 0; i < gameModifierDefinition.EffectsList.Length; ++i)
        {
            var effect = gameModifierDefinition.EffectsList[i];
            var checkPrerequisites = true;
            if (effect.Prerequisites != null)
            {
                for (int j = 0; j < effect.Prerequisites.Length; ++j)
                {
                    // The &= evaluates every prerequisite even after one fails. The effect applies
                    // only when all of them pass. Null or empty prerequisites always pass.
                    checkPrerequisites &= effect.Prerequisites[j].Check(empire.SimulationObject);
                }
            }

            if (checkPrerequisites == false)
            {
                continue;
            }

            if (effect.PersonalityReferences != null)
            {
                for (int j = 0; j < effect.PersonalityReferences.Length; ++j)
                {
                    XmlNamedReference reference = effect.PersonalityReferences[j];
                    Diagnostics.Assert(reference != null);
                    personalityAIHelper.AddPersonality(empire, reference);
                }
            }
        }
    }

    private void ApplyRandomPersonalities(Empire empire)
    {
        IPersonalityAIHelper personalityAIHelper = AIScheduler.Services.GetService<IPersonalityAIHelper>();
        // The registry value defaults to 1. Zero or a negative value adds no random personality.
        var nbPersonalities = personalityAIHelper.GetRegistryValue<int>(empire, "AI/AIHelpers/PersonalityAIHelper/NumberOfRandomPersonalities", 1);
        for (int i = 0; i < nbPersonalities; ++i)
        {
            personalityAIHelper.AddRandomPersonality(empire);
        }
    }

    /// <summary>
    /// Raises the AIPlayerStateChange event.
    /// </summary>
    private void OnAIPlayerStateChange()
    {
        if (this.AIPlayerStateChange != null)
        {
            this.AIPlayerStateChange(this, new EventArgs());
        }
    }

    /// <summary>
    /// The thread procedure, always active until this AI is destroyed.
    /// <remarks>
    /// Always wait for a notification coming from outside and then process a complete AI turn.
    /// </remarks>
    /// </summary>
    private void Run()
    {
        while (true)
        {
            // Wait for the SignalEvent to be set.
            if (this.aiEventWaitHandler.WaitOne())
            {
                // Request the reset.
                this.aiEventWaitHandler.Reset();

                this.OnRun();
                // This is cleared only after the whole turn has finished. Until then Start ignores
                // further requests.
                this.IsProcessing = false;
            }
            else
            {
                this.aiEventWaitHandler.Reset();
            }
        }
    }

    #endregion

    /// <param name="reader">
    /// An <see cref="XmlReader"/> instance.
    /// </param>
    public virtual void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        {
            // read blackboard.
            IXmlSerializable blackboard = new Blackboard();
            // The blackboard is read first, matching the order WriteXml writes it.
            reader.ReadElementSerializable(ref blackboard);
            this.Blackboard = blackboard as Blackboard;

            // read child nodes.
            int numberOfNodes = reader.GetAttribute<int>("Count");
            reader.ReadStartElement("AIs");
            {
                for (int i = 0; i < numberOfNodes; i++)
                {
                    string assemblyQualifiedName = reader.GetAttribute("AssemblyQualifiedName");
                    // Skipped nodes still count toward numberOfNodes, so the loop stays aligned
                    // with the written count.
                    if (string.IsNullOrEmpty(assemblyQualifiedName))
                    {
                        reader.Skip();
                        continue;
                    }

                    Type assemblyQualifiedType = Type.GetType(assemblyQualifiedName);
                    if (assemblyQualifiedType == null)
                    {
                        reader.Skip();
                        continue;
                    }

                    // Types must match exactly, and entities already restored are excluded.
                    // Several entities of one type are therefore filled in list order. The
                    // entities must already exist in AIEntities before reading.
                    AIEntity aiEntity = this.AIEntities.Find(match => !match.HasBeenDeserialized && match.GetType() == assemblyQualifiedType);
                    if (aiEntity == null)
                    {
                        reader.Skip();
                        Diagnostics.LogWarning("No AI entity found for the requested type {0}, the xml node has been skipped.", assemblyQualifiedType);
                        continue;
                    }

                    reader.ReadElementSerializable(ref aiEntity);
                }
            }
            reader.ReadEndElement();
        }
        reader.ReadEndElement();
    }

    /// <summary>
    /// Writes
    /// </summary>
    /// <param name="writer">
    /// An <see cref="XmlWriter"/> instance.
    /// </param>
    public virtual void WriteXml(XmlWriter writer)
    {
        {
            // write blackboard.
            IXmlSerializable blackboard = this.Blackboard;
            writer.WriteElementSerializable(ref blackboard);

            // write child nodes.
            writer.WriteStartElement("AIs");
            // ReadXml reads exactly this many child nodes.
            writer.WriteAttributeString("Count", this.AIEntities.Count);

            for (int i = 0; i < this.AIEntities.Count; i++)
            {
                IXmlSerializable aiEntity = this.AIEntities[i];
                writer.WriteElementSerializable(ref aiEntity);
            }
            writer.WriteEndElement();
        }
    }

    private EventWaitHandle aiEventWaitHandler;

    private Thread thread;
}

#endregion
