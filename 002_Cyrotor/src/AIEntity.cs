/*
 * Runs an AI as an ordered set of layers that register named actions, called passes, under context
 * names, and saves and restores those layers as XML. A subclass adds layers through RegisterLayers
 * and AddLayer, and Initialize then drives each layer's own setup coroutine. RunAI steps through
 * the eight Passes values in enum order. For each value, the passes registered under that name are
 * sorted by their dependencies and run if their layer is active. Commander-controller layers are
 * also kept in a second list, so the lookup and kill methods can walk their commanders and
 * missions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Utilities;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

[Diagnostics.Tag("AI")]
public abstract class AIEntity : IXmlSerializable
{
    // Methods
    public AIEntity(Empire empire)
    {
        this.Empire = empire;
        // Context is built from the Empire assigned on the line above, so these two assignments
        // must stay in this order.
        this.Context = new AIEntityContext(this.Empire);
    }

    ~AIEntity()
    {
    }

    public virtual void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        // After the entity's own start element is consumed, the reader sits on the Layers element,
        // so this reads the Count that WriteXml writes there.
        int layerCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Layers");
        int readCount = 0;
        // Runs once per saved element. Each element goes to the first existing layer whose full
        // type name matches, and unmatched elements are skipped. Layers not registered before
        // reading therefore lose their saved data, and layers with no saved element keep their
        // current state.
        while (readCount < layerCount)
        {
            bool layerFound = false;
            int index = 0;
            while ((index < this.layers.Count))
            {
                AILayer layer = this.layers[index];
                if ((((layer != null) && reader.IsStartElement(layer.GetType().ToString())) && (reader.IsStartElement() && (reader.LocalName == layer.GetType().ToString()))))
                {
                    layerFound = true;
                    // Deserializes into the existing layer instance rather than creating a new
                    // one.
                    reader.ReadElementSerializable<AILayer>(ref layer);
                    break;
                }
                index += 1;
            }
            if (!layerFound)
            {
                reader.Skip();
            }
            readCount += 1;
        }
        reader.ReadEndElement();
        this.HasBeenDeserialized = true;
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // This attribute is written before the Layers child element, because XML attributes must
        // come before child content.
        writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
        writer.WriteStartElement("Layers");
        // ReadXml relies on this count to know how many layer elements to read.
        writer.WriteAttributeString<int>("Count", this.layers.Count);
        int index = 0;
        while ((index < this.layers.Count))
        {
            IXmlSerializable layer = this.layers[index];
            writer.WriteElementSerializable<IXmlSerializable>(ref layer);
            index += 1;
        }
        writer.WriteEndElement();
    }

    protected int PassCount
    {
        get
        {
            // Matches the eight Passes values before Count.
            return 8;
        }
    }
    /// <summary>
    /// Runs the pass context for passIndex and reports whether it ran. For example, 7 runs
    /// ExecuteNeeds and returns true, while 8 returns false without running anything.
    /// </summary>
    public bool NextPass(int passIndex)
    {
        if ((passIndex >= this.PassCount))
        {
            return false;
        }
        this.DoPasses(this.GetPassTitle(passIndex));
        return (passIndex < this.PassCount);
    }
 
    public void RegisterPass(StaticString context, StaticString name, AIAction action, AILayer layer, params StaticString[] dependencies)
    {
        // Each context's pass list is created on first registration.
        TopologicalSortedList<Pass, StaticString> passes = null;
        if (!this.passesByContext.TryGetValue(context, out passes))
        {
            passes = new TopologicalSortedList<Pass, StaticString>();
            this.passesByContext.Add(context, passes);
        }
        // Dependencies name other passes in the same context list, and the sort uses those names
        // as edges.
        passes.Add(new Pass((string)name, action, layer, dependencies));
    }

    protected StaticString GetPassTitle(int index)
    {
        if ((index < this.PassCount))
        {
            // Turns the index into the enum name, so 2 becomes "RefreshObjectives". Only passes
            // registered under these exact names are reached through RunAI.
            return new StaticString(((Passes) index).ToString());
        }
        return StaticString.Empty;
    }

    protected virtual void DoPasses(StaticString context)
    {
        try
        {
            if (this.passesByContext.ContainsKey(context))
            {
                TopologicalSortedList<Pass, StaticString> passes = this.passesByContext[context];
                // The list is re-sorted on every call. The mapper keys each pass by its Name and
                // orders it after the names listed in its Dependencies.
                passes.Sort<Pass.TopologicalMapper>();
                for (int index = 0; (index < passes.Count); index++)
                {
                    // Passes whose layer is inactive are skipped, but they still take part in the
                    // sort.
                    if (passes[index].Layer.IsActive())
                    {
                        // This inner catch keeps one failing action from stopping the rest. The
                        // outer catch covers failures in the lookup or the sort, which abandon the
                        // whole context.
                        try
                        {
                            passes[index].Action(context, passes[index].Name);
                        }
                        catch (Exception exception)
                        {
                             Diagnostics.LogError("AIEntity error. {0}", new object[] { exception.ToString() });
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Diagnostics.LogError("AIEntity error. {0}", new object[] { exception.ToString() });
        }
    }

    // Properties
    public ReadOnlyCollection<AILayer> AILayers
    {
        get
        {
            // Returns a read-only view over the live list, so later AddLayer calls show through
            // it.
            return this.layers.AsReadOnly();
        }
    }
    public AIPlayer AIPlayer { get; set; }
    public AIEntityContext Context { get; set; }
    public Empire Empire { get; set; }
    public bool HasBeenDeserialized { get; private set; }
    public bool HasBeenInitialized { get; private set; }
    /// <summary>
    /// Returns true only if every layer agrees, and an entity with no layers returns true.
    /// </summary>
    public virtual bool CanEndTurn()
    {
        int index = 0;
        while ((index < this.layers.Count))
        {
            if (!this.layers[index].CanEndTurn())
            {
                return false;
            }
            index++;
        }
        return true;
    }

    /// <summary>
    /// Searches every controller, then every commander, then every mission, and returns the first
    /// mission that sent this request message, or null.
    /// </summary>
    public AICommanderMissionWithRequestArmy GetCommanderMissionBasedOnItsArmyRequestArmy(ulong requestMessageID)
    {
        for (int index = 0; (index < this.commanderControllers.Count); index++)
        {
            AILayerCommanderController controller = this.commanderControllers[index];
            for (int j = 0; (j < controller.AICommanders.Count); j++)
            {
                AICommander commander = controller.AICommanders[j];
                for (int i = 0; (i < commander.Missions.Count); i++)
                {
                    AICommanderMissionWithRequestArmy mission = commander.Missions[i] as AICommanderMissionWithRequestArmy;
                    if ((mission != null) && mission.HasSentArmyRequestMessage(requestMessageID))
                    {
                        return mission;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Uses the same nested search order, matching on the mission's GUID.
    /// </summary>
    public AICommanderMission GetCommanderMissionWithGUID(GameEntityGUID inputGUID)
    {
        for (int index = 0; (index < this.commanderControllers.Count); index++)
        {
            AILayerCommanderController controller = this.commanderControllers[index];
            for (int j = 0; (j < controller.AICommanders.Count); j++)
            {
                AICommander commander = controller.AICommanders[j];
                for (int i = 0; (i < commander.Missions.Count); i++)
                {
                    AICommanderMission mission = commander.Missions[i];
                    if (mission.InternalGUID == inputGUID)
                    {
                        return mission;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the first objective-bearing commander with this global objective id, or null.
    /// </summary>
    public AICommanderWithObjective GetCommanderProcessingTheNeededGlobalObjective(ulong globalObjectiveID)
    {
        for (int index = 0; (index < this.commanderControllers.Count); index++)
        {
            AILayerCommanderController controller = this.commanderControllers[index];
            for (int j = 0; (j < controller.AICommanders.Count); j++)
            {
                AICommanderWithObjective commander = controller.AICommanders[j] as AICommanderWithObjective;
                if ((commander != null) && (commander.GlobalObjectiveID == globalObjectiveID))
                {
                    return commander;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Matches subclasses of T as well, returning the first in layer order, and null when none is
    /// found.
    /// </summary>
    public T GetLayer<T>() where T: AILayer
    {
        for (int index = 0; index < this.AILayers.Count; index++)
        {
            if (this.AILayers[index] is T)
            {
                return (this.AILayers[index] as T);
            }
        }
        return default(T);
    }
    /// <summary>
    /// The caller must drive this enumerator to the end. Each layer's Initialize enumerator is
    /// yielded in registration order, and HasBeenInitialized is set only after the last one
    /// resumes.
    /// </summary>
    public virtual IEnumerator Initialize()
    {
        // Layers must exist before the context is registered and before the loop below runs.
        this.RegisterLayers();
        this.RegisterContext();
        int layerIndex = 0;
        while (layerIndex < this.layers.Count)
        {
            yield return this.layers[layerIndex].Initialize(this);
            layerIndex++;
        }
        this.HasBeenInitialized = true;
        yield break;
    }
    public void KillAllCommanders(string commanderType)
    {
        for (int index = 0; (index < this.commanderControllers.Count); index++)
        {
            AILayerCommanderController controller = this.commanderControllers[index];
            for (int j = 0; (j < controller.AICommanders.Count); j++)
            {
                AICommanderWithObjective commander = controller.AICommanders[j] as AICommanderWithObjective;
                // Matches on the full type name, so commanderType must be namespace-qualified.
                if ((commander != null) && (commander.GetType().ToString() == commanderType))
                {
                    commander.Release();
                }
            }
        }
    }
     
    /// <summary>
    /// Same as KillAllCommanders, but also restricted to commanders whose RegionIndex equals
    /// regionIndex.
    /// </summary>
    public void KillCommanders(string commanderType, int regionIndex)
    {
        for (int index = 0; (index < this.commanderControllers.Count); index++)
        {
            AILayerCommanderController controller = this.commanderControllers[index];
            for (int j = 0; (j < controller.AICommanders.Count); j++)
            {
                AICommanderWithObjective commander = controller.AICommanders[j] as AICommanderWithObjective;
                if (((commander != null) && (commander.GetType().ToString() == commanderType)) && (commander.RegionIndex == regionIndex))
                {
                    commander.Release();
                }
            }
        }
    }

    /// <summary>
    /// Yields each layer's Load enumerator in registration order for the caller to run.
    /// </summary>
    public virtual IEnumerator Load()
    {
        int layerIndex = 0;
        while (layerIndex < this.layers.Count)
        {
            yield return this.layers[layerIndex].Load();
            layerIndex++;
        }
        yield break;
    }

    public virtual void Release()
    {
        // Each layer is released before the lists are cleared. HasBeenDeserialized, Context and
        // Empire are left as they are.
        for (int index = 0; (index < this.layers.Count); index++)
        {
            this.layers[index].Release();
        }
        this.commanderControllers.Clear();
        this.layers.Clear();
        this.passesByContext.Clear();
        this.AIPlayer = null;
        this.HasBeenInitialized = false;
    }

    public virtual void RunAI()
    {
        // The loop condition does the work, running passes 0 through 7 and stopping when NextPass
        // returns false at 8.
        for (int passIndex = 0; this.NextPass(passIndex); passIndex++)
        {
        }
    }
    public virtual void TurnUpdate()
    {
        this.Context.TurnUpdate();
    }

    protected virtual void AddLayer(AILayer layer)
    {
        // The order of addition sets the order used by Initialize, Load, WriteXml, CanEndTurn and
        // GetLayer.
        this.layers.Add(layer);
        if (layer is AILayerCommanderController)
        {
            // Controllers sit in both lists, so releasing through layers also reaches them.
            this.commanderControllers.Add(layer as AILayerCommanderController);
        }
    }
    protected virtual void RegisterContext()
    {
    }

    protected virtual void RegisterLayers()
    {
    }

    // Fields
    private Dictionary<StaticString, TopologicalSortedList<Pass, StaticString>> passesByContext = new Dictionary<StaticString, TopologicalSortedList<Pass, StaticString>>();
    /// <summary>
    /// Filled only by AddLayer, and walked by the commander lookup and kill methods.
    /// </summary>
    private List<AILayerCommanderController> commanderControllers = new List<AILayerCommanderController>();
    private List<AILayer> layers = new List<AILayer>();

    // Nested Types
    [Serializable]
    public delegate void AIAction(StaticString context, StaticString pass);
    /// <summary>
    /// Declaration order is the run order used by RunAI. Count is not a pass; it marks the number
    /// of real values.
    /// </summary>
    public enum Passes
    {
        AmasUpdate, 
        ComputeInfos, 
        RefreshObjectives, 
        CheckCommanders, 
        RefreshCommanders, 
        CreateLocalNeeds, 
        EvaluateNeeds, 
        ExecuteNeeds, 
        Count
    }
    /// <summary>
    /// Ties a named action to its owning layer and to the names of the passes it must run after.
    /// </summary>
    private struct Pass
    {
        // Methods
        public Pass(string name, AIAction action, AILayer layer, params StaticString[] dependencies) : this()
        {
            this.Name = new StaticString(name);
            this.Action = action;
            this.Layer = layer;
            this.Dependencies = dependencies;
        }

        // Properties
        public AIAction Action { get; private set; }
        public StaticString[] Dependencies { get; private set; }
        public AILayer Layer { get; private set; }
        public StaticString Name { get; private set; }
        public class TopologicalMapper : TopologicalMapper<Pass, StaticString>
        {
            // Methods
            public TopologicalMapper()
            {
            }

            /// <summary>
            /// A pass with null Dependencies yields no edges and can be placed anywhere the sort
            /// allows.
            /// </summary>
            public override IEnumerable<StaticString> GetDependencies(Pass pass)
            {
                if (pass.Dependencies != null)
                {
                    for (int index = 0; (index < pass.Dependencies.Length); index++)
                    {
                        yield return pass.Dependencies[index];
                    }
                }
            }

            /// <summary>
            /// A pass's Name is the key that other passes list as a dependency.
            /// </summary>
            public override StaticString GetIndex(Pass t)
            {
                return t.Name;
            }
        }

    }

}
