/*
 * Drives the AI for one city: a named city state is advanced by per-state transition functions
 * that look at siege, war border and maturity. The current state's modifiers are pushed into the
 * entity's context and into the city's AMAS agent group. Initialize must run before Load, because
 * Load registers the transition functions and updates the state machine that InitializeCityInfos
 * creates. The state machine is updated each turn, at the AmasUpdate pass and whenever the city's
 * administration speciality changes. A speciality read from a save, or asked for through
 * TryToChangeAdministrationSpeciality, waits in a field until a synchronous job turns it into a
 * change order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AIEntity_City : AIEntity, IXmlSerializable
{
    #region Fields

    /// <summary>
    /// Maps a state name to the function that returns the state following it. It is filled once by
    /// RegisterCityStateDelegate and read by ComputeNextCityState.
    /// </summary>
    private readonly Dictionary<StaticString, Func<StaticString>> delegateByCityStateName;

    private IDatabase<AICityState> aiCityStateDatabase;
    
    private AIData_City aiDataCity;
    private IAIDataRepositoryAIHelper aiDataRepositoryHelper;

    private IEntityInfoAIHelper entityInfoHelper;
    private AILayer_Strategy strategicLayer;

    /// <summary>
    /// Speciality name waiting to be sent as a change order. ReadXml or
    /// TryToChangeAdministrationSpeciality sets it, and AskForAdministrationSpecialityChange resets
    /// it to empty when its job runs.
    /// </summary>
    private string newAdministrationSpeciality;

    /// <summary>
    /// Created in InitializeCityInfos, so AICityState, Load and the speciality handler need
    /// Initialize to have run first.
    /// </summary>
    private AICityState_Main mainStateMachine;

    #endregion

    #region Constructors and Destructors
    public AIEntity_City(Empire empire) : base(empire)
    {
        newAdministrationSpeciality = string.Empty;
        this.delegateByCityStateName = new Dictionary<StaticString, Func<StaticString>>();
    }

    #endregion

    #region Public Properties

    public AICityState AICityState
    {
        get
        {
            return this.mainStateMachine.GetStateDefinition();
        }
    }

    public IDatabase<AICityState> AiCityStateDatabase
    {
        get
        {
            return this.aiCityStateDatabase;
        }
    }

    public Blackboard Blackboard
    {
        get
        {
            return this.AIPlayer.Blackboard;
        }
    }

    public AIData_City AIDataCity
    {
        get
        {
            return this.aiDataCity;
        }
    }
    
    public City City { get; set; }

    #endregion

    #region Public Methods and Operators
    /// <summary>
    /// These names are the keys of delegateByCityStateName. GUICompliantBalanced has no registered
    /// transition, so ComputeNextCityState returns it unchanged.
    /// </summary>
    public static StaticString Balanced = "Balance";

    public static StaticString Besieged = "Besieged";

    public static StaticString FirstStep = "FirstSteps";

    public static StaticString Forge = "Forge";

    public static StaticString GUICompliantBalanced = "AdministrationSpecialization_Balanced";

    public static StaticString GUICompliantResearch = "AdministrationSpecialization_Research";

    public static StaticString WarBorder = "WarBorder";

    /// <summary>
    /// A null or empty name is treated as FirstStep, and a name with no registered transition comes
    /// back as given. Example: for a city that is neither besieged nor at a war border, an empty
    /// name becomes FirstStep and then Balanced if the city is mature; otherwise it stays
    /// FirstStep.
    /// </summary>
    public StaticString ComputeNextCityState(StaticString currentState)
    {
        if (StaticString.IsNullOrEmpty(currentState))
        {
            currentState = FirstStep;
        }

        if (this.delegateByCityStateName.ContainsKey(currentState))
        {
            currentState = this.delegateByCityStateName[currentState].Invoke();
        }

        return currentState;
    }
    #endregion

    protected virtual void InitializeCityInfos()
    {
        this.entityInfoHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
        this.aiDataRepositoryHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
        
        // The transition functions, ReadXml and ChangeAICityState dereference aiDataCity, so they
        // rely on this lookup having found the city's data.
        this.aiDataRepositoryHelper.TryGetAIData(this.City.GUID, out this.aiDataCity);

        AIEntity_Empire entity = this.AIPlayer.GetEntity<AIEntity_Empire>();
        this.strategicLayer = entity.GetLayer<AILayer_Strategy>();

        this.mainStateMachine = new AICityState_Main ();
        this.mainStateMachine.Initialize(this);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so this must run only once per entity; Load is the
    /// caller.
    /// </summary>
    protected virtual void RegisterCityStateDelegate()
    {
        this.delegateByCityStateName.Add(AIEntity_City.FirstStep, new Func<StaticString>(this.UpdateCityState_FirstStep));
        this.delegateByCityStateName.Add(AIEntity_City.Balanced, new Func<StaticString>(this.UpdateCityState_Balanced));
        this.delegateByCityStateName.Add(AIEntity_City.Besieged, new Func<StaticString>(this.UpdateCityState_Besieged));
        this.delegateByCityStateName.Add(AIEntity_City.WarBorder, new Func<StaticString>(this.UpdateCityState_WarBorder));
        this.delegateByCityStateName.Add(AIEntity_City.Forge, new Func<StaticString>(this.UpdateCityState_Forge));
        this.delegateByCityStateName.Add(AIEntity_City.GUICompliantResearch, new Func<StaticString>(this.UpdateCityState_GUICompliant_Research));
    
    }

    /// <summary>
    /// Returns early while InitializeCityInfos has not yet created the state machine. After the
    /// update, the strategic layer's city boost scorings, when there are any, are registered in the
    /// context under GlobalStrategic with a factor of 1.
    /// </summary>
    private void UpdateCityState()
    {
        if (this.mainStateMachine == null)
        {
            return;
        }

        this.mainStateMachine.Update();

        AIScoring[] scorings = this.strategicLayer.GetScoringByName(AILayer_Strategy.CityBoostParameterModifier);
        if (scorings != null)
        {
            this.Context.RegisterBoosts("GlobalStrategic", scorings, 1);
        }
    }

    /// <summary>
    /// Siege takes priority over war border, so a besieged city at a war border goes to Besieged.
    /// </summary>
    private StaticString UpdateCityState_Balanced()
    {
        if (this.City.BesiegingEmpire != null)
        {
            return AIEntity_City.Besieged;
        }

        if (this.aiDataCity.IsAtWarBorder)
        {
            return AIEntity_City.WarBorder;
        }
        return AIEntity_City.Balanced;

    }

    /// <summary>
    /// Leaves Besieged only once no empire besieges the city, and then prefers WarBorder over
    /// Balanced.
    /// </summary>
    private StaticString UpdateCityState_Besieged()
    {
        if (this.City.BesiegingEmpire == null)
        {
            if (this.aiDataCity.IsAtWarBorder)
            {
                return AIEntity_City.WarBorder;
            }

            return AIEntity_City.Balanced;
        }

        return AIEntity_City.Besieged;

    }

    /// <summary>
    /// Checks siege, then war border, then maturity, in that order; a city matching none of them
    /// stays in FirstStep.
    /// </summary>
    private StaticString UpdateCityState_FirstStep()
    {
        if (this.City.BesiegingEmpire != null)
        {
            return AIEntity_City.Besieged;
        }

        if (this.aiDataCity.IsAtWarBorder)
        {
            return AIEntity_City.WarBorder;
        }

        if (this.entityInfoHelper.IsCityMature(this.City))
        {
            return AIEntity_City.Balanced;
        }

        return AIEntity_City.FirstStep;

    }

    /// <summary>
    /// Ignores the war border. A mature city that is not besieged stays in Forge, and an immature
    /// one falls back to Balanced.
    /// </summary>
    private StaticString UpdateCityState_Forge()
    {
        if (this.City.BesiegingEmpire != null)
        {
            return AIEntity_City.Besieged;
        }

        if (!this.entityInfoHelper.IsCityMature(this.City))
        {
            return AIEntity_City.Balanced;
        }

        return AIEntity_City.Forge;
    }

    /// <summary>
    /// Stays in the research specialization until the science department reports all research done,
    /// then moves to GUICompliantBalanced. A missing department keeps the research state.
    /// </summary>
    private StaticString UpdateCityState_GUICompliant_Research()
    {
        DepartmentOfScience agency = this.Empire.GetAgency<DepartmentOfScience>();
        if (agency != null && agency.AllResearchCompleted)
        {
            return GUICompliantBalanced;
        }

        return GUICompliantResearch;

    }

    /// <summary>
    /// Siege is checked first. Otherwise the city returns to Balanced once it is no longer at a war
    /// border.
    /// </summary>
    private StaticString UpdateCityState_WarBorder()
    {
        if (this.City.BesiegingEmpire != null)
        {
            return AIEntity_City.Besieged;
        }

        if (!this.aiDataCity.IsAtWarBorder)
        {
            return AIEntity_City.Balanced;
        }

        return AIEntity_City.WarBorder;

    }

    #region IXmlSerializable

    /// <summary>
    /// aiDataCity must already be set by Initialize, because the saved AI state is written straight
    /// into it. PlayerCityState is only stored here; Load turns a non-empty value into a change
    /// job.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        newAdministrationSpeciality = reader.GetAttribute("PlayerCityState");

        aiDataCity.CurrentCityState = reader.GetAttribute("AICityState");

        base.ReadXml(reader);
    }

    /// <summary>
    /// A missing data object or state is written as an empty string, so the attribute is always
    /// present.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
    {
        if (this.aiDataCity == null || this.aiDataCity.CurrentCityState == null)
        {
            writer.WriteAttributeString("AICityState", string.Empty);
        }
        else
        {
            writer.WriteAttributeString("AICityState", this.aiDataCity.CurrentCityState);
        }

        base.WriteXml(writer);
    }

    #endregion

    #region AIEntity

    /// <summary>
    /// Changes the AICityState.
    /// </summary>
    public void ChangeAICityState(AICityState cityState)
    {
        // A null state is ignored. Each modifier group is registered in the context under its own
        // name before the AMAS modifiers are applied.
        if (cityState == null)
        {
            return;
        }

        for (int index = 0; index < cityState.ParameterModifierGroups.Length; index++)
        {
            this.Context.RegisterModifiers(cityState.ParameterModifierGroups[index].Name, cityState.ParameterModifierGroups[index].ParameterModifiers);
        }

        // AMAS modifiers are applied only when both the AMAS layer and the city's agent group
        // exist; otherwise this step does nothing beyond the asserts.
        if (cityState.IsAmasRequired)
        {
            AIEntity amasEntity = this.AIPlayer.GetEntity<AIEntity_Amas>();
            Diagnostics.Assert(amasEntity != null);
            var aiLayerResourceAmas = amasEntity.GetLayer<AILayer_ResourceAmas>();
            if (aiLayerResourceAmas != null)
            {
                City city = this.City;
                Diagnostics.Assert(city != null);
                var cityGroup = aiLayerResourceAmas.GetCityAgentGroup(city);
                if (cityGroup != null)
                {
                    aiLayerResourceAmas.ApplyAgentModifier(cityGroup, this.AICityState.AgentModifiers);
                }
            }
        }

        // A GUI-compliant state is expected to match the city's administration speciality and is
        // not stored. Only other states are recorded as the city's current AI state.
        if (cityState.IsGuiCompliant)
        {
            Diagnostics.Assert(cityState.Name == this.City.AdministrationSpeciality);
        }
        else
        {
            this.aiDataCity.CurrentCityState = cityState.Name;
        }
    }

    /// <summary>
    /// Both paths update the state machine. Only a speciality found in the state database, on a
    /// human-controlled empire, also reruns the AMAS entity and then this entity.
    /// </summary>
    public void City_AdministrationSpecialityChange(object sender, EventArgs e)
    {
        if(!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality)
            && aiCityStateDatabase.ContainsKey(this.City.AdministrationSpeciality))
        {
            this.mainStateMachine.Update();
            if (this.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByHuman)
            {
                AIEntity amasEntity = this.AIPlayer.GetEntity<AIEntity_Amas>();
                if (amasEntity != null)
                {
                   amasEntity.RunAI();
                }

                this.RunAI();
            }
            return;
        }
        
        this.mainStateMachine.Update();

    }
    
    /// <summary>
    /// The change is not posted here; it is queued as a synchronous job. Each call overwrites the
    /// pending name and queues another job.
    /// </summary>
    public void TryToChangeAdministrationSpeciality(StaticString state)
    {
        newAdministrationSpeciality = (string)state;

        ISynchronousJobRepositoryAIHelper synchronousJobHelper = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
        synchronousJobHelper.RegisterSynchronousJob(new SynchronousJob(this.AskForAdministrationSpecialityChange));
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public override IEnumerator Initialize()
    {
        yield return base.Initialize();
        // The assert requires the state database to exist, because InitializeCityInfos and the
        // speciality checks rely on it.
        this.aiCityStateDatabase = Databases.GetDatabase<AICityState>(false);
        Diagnostics.Assert(this.aiCityStateDatabase != null);
        this.InitializeCityInfos();
    }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    public override IEnumerator Load()
    {
        // Transitions are registered and the state machine updated before the city and
        // construction-queue events are hooked, so those handlers find a ready state machine.
        this.RegisterCityStateDelegate();
        this.mainStateMachine.Update();

        this.City.AdministrationSpecialityChange += this.City_AdministrationSpecialityChange;

        DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
        ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
        constructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;

        yield return base.Load();

        // A speciality read from the save is queued only after base.Load has finished. The job
        // itself checks the name against the state database.
        if (!string.IsNullOrEmpty(newAdministrationSpeciality))
        {
            ISynchronousJobRepositoryAIHelper synchronousJobHelper = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
            synchronousJobHelper.RegisterSynchronousJob(new SynchronousJob(this.AskForAdministrationSpecialityChange));
        }
    }

    /// <summary>
    /// Releases this instance.
    /// </summary>
    public override void Release()
    {
        // Unhooks the two events subscribed in Load and drops the city reference, so a second
        // Release skips this block.
        base.Release();
        if (this.City != null)
        {
            DepartmentOfIndustry departmentOfIndustry = this.City.Empire.GetAgency<DepartmentOfIndustry>();
            ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.City);
            // A city destroyed has lost its construction queue already.
            if (constructionQueue != null)
            {
                constructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
            }

            this.City.AdministrationSpecialityChange -= this.City_AdministrationSpecialityChange;
            this.City = null;
        }

        this.aiCityStateDatabase = null;
    }

    public override void RunAI()
    {
        base.RunAI();

    }

    public override void TurnUpdate()
    {
        base.TurnUpdate();
        this.UpdateCityState();
    }

    #endregion

    #region AIEntity_City overrides

    protected override void RegisterContext()
    {
        base.RegisterContext();
        this.Context.RegistryPath = "AI/MajorEmpire/AIEntity_City/AIContext/MaximalValueForAIParameters/";
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();
        this.AddLayer(new AILayer_AmasCity());
        this.AddLayer(new AILayer_Population());
        this.AddLayer(new AILayer_Production());
        this.AddLayer(new AILayer_Booster());
        this.AddLayer(new AILayer_Pillar());
        this.AddLayer(new AILayer_CityAntiSpy());
        this.AddLayer(new AILayer_GolemCamp());
    }

    /// <summary>
    /// At the AmasUpdate pass the city state is advanced before the base handling of the pass.
    /// </summary>
    protected override void DoPasses(StaticString context)
    {
        if (context == AIEntity.Passes.AmasUpdate.ToString())
        {
            this.UpdateCityState();
        }

        base.DoPasses(context);

    }

    #endregion

    #region Private Methods and Operators

    /// <summary>
    /// Posts a change order only when the pending name is a GUI-compliant state in the database.
    /// The pending name is cleared and Success returned either way, so a failed lookup is not
    /// retried.
    /// </summary>
    private SynchronousJobState AskForAdministrationSpecialityChange()
    {
        AICityState value;
        if (aiCityStateDatabase.TryGetValue(newAdministrationSpeciality, out value) && value.IsGuiCompliant)
        {
            OrderChangeAdministrationSpeciality regime = new OrderChangeAdministrationSpeciality(City.GUID, newAdministrationSpeciality);
            Empire.PlayerControllers.AI.PostOrder(regime);
        }

        this.newAdministrationSpeciality = (string)StaticString.Empty;
        return SynchronousJobState.Success;
    }

    /// <summary>
    /// Conctructions the queue_ collection changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.CollectionChangeEventArgs"/> instance containing the event data.</param>
    private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Reruns happen only when the preference allows them and only for AI-controlled empires,
        // the opposite case from the speciality handler, which reruns for human-controlled ones.
        // The AMAS entity runs before this entity.
        if (!Application.FantasyPreferences.EnableAIEntityCityReRun)
        {
            return;
        }

        if (this.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI)
        {
            Diagnostics.Log("Re-run the AIEntity for city {0}.", this.City.GUID);
            AIEntity amasEntity = this.AIPlayer.GetEntity<AIEntity_Amas>();
            if (amasEntity != null)
            {
                amasEntity.RunAI();
            }

            this.RunAI();
        }
    }

    #endregion
}
