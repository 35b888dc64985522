/*
 * Tracks active leeches, each of which drains a percentage of a property from a leeched game
 * entity into a leecher empire, for a limited or unlimited number of turns. Creation goes through
 * InternalCreateLeech and InitializeLeech, which attach one simulation object under the leeched
 * context and one under the leecher empire's simulation object; RefreshLeech then writes their
 * values. RefreshLeech runs at every turn begin and end, on a leech's NeedRefresh event and after
 * initialization, and destroys leeches whose target is gone or whose time has run out. ReadXml
 * stores plain records that LoadGame turns back into leeches once services are bound and databases
 * fetched.
 */
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;

public class LeechManager : GameAncillary, ILeechService, IXmlSerializable, IService
{
    /// <summary>
    /// Plain record read from XML and held until LoadGame can resolve the definition name, leeched
    /// entity GUID and empire index into live objects.
    /// </summary>
    private struct SerializedLeech
    {
        public GameEntityGUID LeechGuid;

        public int LeecherEmpireIndex;

        public GameEntityGUID LeechedContext;

        public StaticString LeechDefinitionName;

        /// <summary>
        /// Remaining turns at save time, or -1 when absent, which InternalCreateLeech replaces with
        /// the definition's duration.
        /// </summary>
        public int Duration;
    }

    /// <summary>
    /// Live leeches; the turn handlers walk it backwards because RefreshLeech can remove entries
    /// through DestroyLeech.
    /// </summary>
    private List<Leech> activeLeeches = new List<Leech>();

    /// <summary>
    /// Filled by ReadXml and consumed by LoadGame; stays null when nothing was read.
    /// </summary>
    private SerializedLeech[] serializedLeeches;

    private IEndTurnService endTurnService;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    private IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

    private IDatabase<LeechDefinition> leechDefinitionDatabase;

    public virtual void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        reader.IsStartElement("Leeches");
        int attribute = reader.GetAttribute<int>("Count");
        this.serializedLeeches = new SerializedLeech[attribute];
        reader.ReadStartElement();
        for (int i = 0; i < attribute; i++)
        {
            reader.IsStartElement("Leech");
            this.serializedLeeches[i].LeechGuid = (GameEntityGUID)reader.GetAttribute<ulong>("LeechGuid");
            this.serializedLeeches[i].LeechedContext = (GameEntityGUID)reader.GetAttribute<ulong>("LeechedContext");
            this.serializedLeeches[i].LeecherEmpireIndex = reader.GetAttribute<int>("LeecherEmpireIndex");
            this.serializedLeeches[i].LeechDefinitionName = reader.GetAttribute("LeechDefinitionName");
            // Defaults to -1 so a missing attribute falls back to the definition's duration on
            // load.
            this.serializedLeeches[i].Duration = reader.GetAttribute<int>("Duration", -1);
            reader.Skip();
        }
        reader.ReadEndElement();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
        writer.WriteStartElement("Leeches");
        int leechCount = this.activeLeeches.Count;
        writer.WriteAttributeString<int>("Count", leechCount);
        for (ushort i = 0; i < this.activeLeeches.Count; ++i)
        {
            writer.WriteStartElement("Road");
            writer.WriteAttributeString<ulong>("LeechGuid", this.activeLeeches[i].GUID);
            writer.WriteAttributeString<ulong>("LeechedContext", this.activeLeeches[i].LeechedEntity.GUID);
            writer.WriteAttributeString<int>("LeecherEmpireIndex", this.activeLeeches[i].LeecherEmpire.Index);
            writer.WriteAttributeString<StaticString>("LeechDefinitionName", this.activeLeeches[i].LeechDefinition.Name);
            // Stores turns left rather than the original duration: with Duration 5 started on turn
            // 10 and saved on turn 13, it writes 2, and on load StartingTurn becomes the load
            // turn, so the same two turns remain.
            writer.WriteAttributeString<int>("Duration", this.activeLeeches[i].Duration - (this.endTurnService.Turn - this.activeLeeches[i].StartingTurn));
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public Leech GetLeech(GameEntityGUID leechGuid)
    {
        for (int i = 0; i < this.activeLeeches.Count; i++)
        {
            if (this.activeLeeches[i].GUID == leechGuid)
            {
                return this.activeLeeches[i];
            }
        }
        return null;
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate (IGameEntityRepositoryService match)
        {
            this.gameEntityRepositoryService = match;
        });
        // Taken from the global Services rather than the container; its Turn is read when leeches
        // are created, refreshed and saved.
        this.endTurnService = Services.GetService<IEndTurnService>();
        serviceContainer.AddService<ILeechService>(this);
        yield return base.BindServices(serviceContainer);
        yield break;
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        // Fetched after the base ignition and before LoadGame, which needs the definition database
        // to rebuild saved leeches.
        this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        this.leechDefinitionDatabase = Databases.GetDatabase<LeechDefinition>(false);
        yield break;
    }

    public void CreateLeech<T>(GameEntityGUID leechGuid, LeechDefinition leechDefinition, Empire leecher, T leechedContext, int duration) where T : SimulationObjectWrapper, IGameEntity
    {
        this.InternalCreateLeech(leechGuid, leechDefinition, leecher, leechedContext, duration);
    }

    public void DestroyLeech(GameEntityGUID leechGuid)
    {
        for (int i = 0; i < this.activeLeeches.Count; i++)
        {
            if (this.activeLeeches[i].GUID == leechGuid)
            {
                this.DestroyLeech(this.activeLeeches[i]);
                return;
            }
        }
    }

    /// <summary>
    /// Stops event-driven refreshes first, then releases and unregisters the leech, removes it from
    /// the list and disposes both attached simulation objects; null is ignored.
    /// </summary>
    public void DestroyLeech(Leech leech)
    {
        if (leech == null)
        {
            return;
        }
        leech.NeedRefresh -= this.Leech_NeedRefresh;
        leech.Release();
        this.gameEntityRepositoryService.Unregister(leech);
        this.activeLeeches.Remove(leech);
        if (leech.LeechedSimulationObject != null)
        {
            leech.LeechedSimulationObject.Dispose();
            leech.LeechedSimulationObject = null;
        }
        if (leech.LeecherSimulationObject != null)
        {
            leech.LeecherSimulationObject.Dispose();
            leech.LeecherSimulationObject = null;
        }
    }

    /// <summary>
    /// Adds to the stored duration without touching StartingTurn, so the expiry turn moves by the
    /// same amount; a negative value shortens it, and an unknown GUID is ignored.
    /// </summary>
    public void ExtendLeechDuration(GameEntityGUID leechGuid, int duration)
    {
        Leech leech = this.GetLeech(leechGuid);
        if (leech != null)
        {
            leech.Duration += duration;
        }
    }

    /// <summary>
    /// Evaluated lazily by index, so it reads the live list at each step of the enumeration.
    /// </summary>
    public IEnumerable<Leech> GetLeechesOn(IGameEntity leechedContext)
    {
        for (int index = 0; index < this.activeLeeches.Count; index++)
        {
            if (this.activeLeeches[index].LeechedEntity.GUID == leechedContext.GUID)
            {
                yield return this.activeLeeches[index];
            }
        }
        yield break;
    }

    public IEnumerable<Leech> GetLeechesFrom(Empire leecher)
    {
        for (int index = 0; index < this.activeLeeches.Count; index++)
        {
            if (this.activeLeeches[index].LeecherEmpire.Index == leecher.Index)
            {
                yield return this.activeLeeches[index];
            }
        }
        yield break;
    }

    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        if (this.serializedLeeches != null)
        {
            int index = 0;
            while (index < this.serializedLeeches.Length)
            {
                LeechDefinition leechDefinition;
                IGameEntity leechedContext;
                // Records whose definition name or leeched entity cannot be resolved are dropped
                // without a leech being created.
                if (this.leechDefinitionDatabase.TryGetValue(this.serializedLeeches[index].LeechDefinitionName, out leechDefinition) && this.gameEntityRepositoryService.TryGetValue(this.serializedLeeches[index].LeechedContext, out leechedContext))
                {
                    // The saved remaining duration is passed through, and InternalCreateLeech sets
                    // StartingTurn to the current turn.
                    this.InternalCreateLeech(this.serializedLeeches[index].LeechGuid, leechDefinition, base.Game.Empires[this.serializedLeeches[index].LeecherEmpireIndex], leechedContext, this.serializedLeeches[index].Duration);
                }
                index++;
            }
        }
        yield break;
    }

    public void OnBeginTurn()
    {
        // Iterates from the end so a leech removed during its own refresh does not shift the
        // indices still to be visited.
        for (int index = this.activeLeeches.Count - 1; index >= 0; index--)
        {
            this.RefreshLeech(this.activeLeeches[index]);
        }
    }

    public void OnEndTurn()
    {
        for (int index = this.activeLeeches.Count - 1; index >= 0; index--)
        {
            this.RefreshLeech(this.activeLeeches[index]);
        }
    }

    /// <summary>
    /// Disposes both simulation objects and builds fresh ones for the new definition; StartingTurn
    /// is kept, so the new duration counts from the leech's original start turn.
    /// </summary>
    public void ReplaceLeechDefinition(GameEntityGUID leechGuid, LeechDefinition leechDefinition, int duration)
    {
        Leech leech = this.GetLeech(leechGuid);
        if (leech == null)
        {
            return;
        }
        if (leech.LeechedSimulationObject != null)
        {
            leech.LeechedSimulationObject.Dispose();
            leech.LeechedSimulationObject = null;
        }
        if (leech.LeecherSimulationObject != null)
        {
            leech.LeecherSimulationObject.Dispose();
            leech.LeecherSimulationObject = null;
        }
        leech.LeechDefinition = leechDefinition;
        leech.Duration = duration;
        this.InitializeLeech(leech, leechDefinition, leech.LeecherEmpire, leech.LeechedEntity);
    }

    private void RefreshLeech(Leech leech)
    {
        // A leech whose leeched entity has an invalid GUID or is no longer in the repository is
        // destroyed.
        if (!leech.LeechedEntity.GUID.IsValid || !this.gameEntityRepositoryService.Contains(leech.LeechedEntity.GUID))
        {
            this.DestroyLeech(leech);
            return;
        }
        // Stays -1 when the definition has no positive duration, so such leeches never expire by
        // time.
        int remainingTurns = -1;
        if (leech.LeechDefinition.Duration > 0)
        {
            int elapsedTurns = this.endTurnService.Turn - leech.StartingTurn;
            // Expiry is strict: with Duration 3 started on turn 10, turn 13 gives 0 remaining
            // turns and the leech survives, and turn 14 destroys it.
            if (elapsedTurns > leech.Duration)
            {
                this.DestroyLeech(leech);
                return;
            }
            remainingTurns = leech.Duration - elapsedTurns;
        }
        if (leech.LeechedSimulationObject != null)
        {
            // The leeched side receives the percentage itself as the value of its configured
            // property.
            leech.LeechedSimulationObject.SetPropertyBaseValue(leech.LeechDefinition.LeechedObjectDefinition.PropertyName, leech.LeechDefinition.LeechPercentage);
            leech.LeechedSimulationObject.SetPropertyBaseValue(SimulationProperties.RemainingTime, remainingTurns);
        }
        if (leech.LeecherSimulationObject != null)
        {
            leech.LeechedContext.Refresh();
            float leechedPropertyValue = leech.LeechedContext.GetPropertyValue(leech.LeechDefinition.LeechedPropertyName);
            // The leecher side receives the share of the leeched context's property, for example
            // 200 times 0.25 gives 50.
            float leechedAmount = leechedPropertyValue * leech.LeechDefinition.LeechPercentage;
            leech.LeecherSimulationObject.SetPropertyBaseValue(leech.LeechDefinition.LeecherObjectDefinition.PropertyName, leechedAmount);
            leech.LeecherSimulationObject.SetPropertyBaseValue(SimulationProperties.RemainingTime, remainingTurns);
        }
        leech.LeechedContext.Refresh();
        leech.LeecherEmpire.Refresh(false);
    }

    /// <summary>
    /// Adds the leech to the active list, initializes it, which also refreshes it once, and only
    /// then registers it with the repository so it can be found by GUID.
    /// </summary>
    private void InternalCreateLeech(GameEntityGUID leechGuid, LeechDefinition leechDefinition, Empire leecher, IGameEntity leechedEntity, int duration)
    {
        Leech leech = new Leech(leechGuid);
        leech.LeechDefinition = leechDefinition;
        leech.LeechedEntity = leechedEntity;
        leech.LeecherEmpire = leecher;
        leech.StartingTurn = this.endTurnService.Turn;
        // -1 means "use the definition's duration", as written by ReadXml for missing values.
        if (duration == -1)
        {
            duration = leechDefinition.Duration;
        }
        leech.Duration = duration;
        leech.Initialize();
        leech.NeedRefresh += this.Leech_NeedRefresh;
        this.activeLeeches.Add(leech);
        this.InitializeLeech(leech, leechDefinition, leecher, leechedEntity);
        this.gameEntityRepositoryService.Register(leech);
    }

    private void InitializeLeech(Leech leech, LeechDefinition leechDefinition, Empire leecher, IGameEntity leechedEntity)
    {
        // Attaches to the first object the definition's validation path accepts, starting from the
        // leeched entity as a simulation wrapper.
        leech.LeechedContext = leechDefinition.ValidationPath.GetFirstValidatedObject(leechedEntity as SimulationObjectWrapper);
        SimulationDescriptor descriptor;
        // The shared timed-bonus descriptor is optional; when missing, only the object-specific
        // descriptors are added.
        this.simulationDescriptorDatabase.TryGetValue("ClassTimedBonus", out descriptor);
        // Object names combine the leecher empire index or leeched GUID with the leech GUID, so
        // each leech gets distinct names.
        leech.LeechedSimulationObject = new SimulationObject("LeechedBy" + leecher.Index + "#" + leech.GUID);
        SimulationDescriptor objectDescriptor;
        if (this.simulationDescriptorDatabase.TryGetValue(leechDefinition.LeechedObjectDefinition.DescriptorName, out objectDescriptor))
        {
            leech.LeechedSimulationObject.AddDescriptor(objectDescriptor);
        }
        if (descriptor != null)
        {
            leech.LeechedSimulationObject.AddDescriptor(descriptor);
        }
        leech.LeechedContext.AddChild(leech.LeechedSimulationObject);
        leech.LeecherSimulationObject = new SimulationObject("LeechedFrom" + leechedEntity.GUID + "#" + leech.GUID);
        if (this.simulationDescriptorDatabase.TryGetValue(leechDefinition.LeecherObjectDefinition.DescriptorName, out objectDescriptor))
        {
            leech.LeecherSimulationObject.AddDescriptor(objectDescriptor);
        }
        if (descriptor != null)
        {
            leech.LeecherSimulationObject.AddDescriptor(descriptor);
        }
        // The leecher-side object hangs under the empire's simulation object, while the
        // leeched-side object hangs under the validated context.
        leech.LeecherEmpire.SimulationObject.AddChild(leech.LeecherSimulationObject);
        leech.Initialize();
        this.RefreshLeech(leech);
    }

    private void Leech_NeedRefresh(object sender, EventArgs e)
    {
        // The sender is expected to be a leech subscribed in InternalCreateLeech.
        this.RefreshLeech(sender as Leech);
    }
}
