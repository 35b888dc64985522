/*
 * Keeps a minor empire's threat level. Initialize loads every threat definition, sorts them by
 * ascending Gravity and starts at the lowest one. Each CreateLocalNeeds pass fills a DefConContext
 * with facts about the empire's region and its neighbours. It then picks the highest-gravity
 * definition whose conditions all pass, and raises CurrentThreatLevel only if that definition is
 * graver, so the level never goes down.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;

#region AILayer_Defcon

public class AILayer_Defcon : AILayer
{
    #region DefConContext

    /// <summary>
    /// Snapshot of region facts that ICondition.Check evaluates. The counts are floats so they
    /// compare directly with SimpleCondition's float limits.
    /// </summary>
    public struct DefConContext
    {
        #region Fields

        public bool IsPlayerArmyPresent;

        public bool IsPlayerCityPresent;

        public bool IsRegionExplored;

        public float NumberOfColonizedNeighbours;

        public float NumberOfDestroyedVillages;

        #endregion Fields
    }

    #endregion DefConContext

    #region Fields

    /// <summary>
    /// A struct field updated in place each pass; CurrentContext hands out a copy.
    /// </summary>
    private DefConContext currentContext = new DefConContext();

    /// <summary>
    /// Reused across passes and cleared before the helper fills it.
    /// </summary>
    private List<Region> neighbourRegions = new List<Region>();

    /// <summary>
    /// Sorted by ascending Gravity, so index 0 is the lowest and default level.
    /// </summary>
    private List<AIMinorEmpireDefConDefinition> threatDefCon = new List<AIMinorEmpireDefConDefinition>();

    #endregion Fields

    #region Properties

    public DefConContext CurrentContext
    {
        get
        {
            return this.currentContext;
        }
    }

    public AIMinorEmpireDefConDefinition CurrentThreatLevel { get; private set; }

    public MinorEmpire MinorEmpire
    {
        get
        {
            return this.AIEntity.Empire as MinorEmpire;
        }
    }

    #endregion Properties

    #region Methods

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        // Retrieve all of the threat levels.
        IDatabase<AIMinorEmpireDefConDefinition> minorEmpireDefConDatabase = Databases.GetDatabase<AIMinorEmpireDefConDefinition>(false);
        this.threatDefCon.AddRange(minorEmpireDefConDatabase);
        // The database must be non-empty, or index 0 throws. For example, gravities 3, 1, 2 sort
        // to 1, 2, 3, and the level starts at gravity 1.
        this.threatDefCon.Sort((AIMinorEmpireDefConDefinition left, AIMinorEmpireDefConDefinition right) => left.Gravity.CompareTo(right.Gravity));
        this.CurrentThreatLevel = this.threatDefCon[0];
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Defcon_CreateLocalNeedsPass", this.CreateLocalNeeds, this);
    }

    public override bool IsActive()
    {
        // The layer only works while the AI controls the empire.
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    public override void Release()
    {
        base.Release();

        this.threatDefCon.Clear();
        this.CurrentThreatLevel = null;
    }

    protected override void CreateLocalNeeds(StaticString context, StaticString pass)
    {
        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldAtlasAIHelper worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        Diagnostics.Assert(worldAtlasHelper != null);

        // Compute the number of colonized neighbour regions.
        int numberOfColonizedNeighbours = 0;
        this.neighbourRegions.Clear();
        worldAtlasHelper.ComputeNeighbourRegions(this.MinorEmpire.Region, ref this.neighbourRegions);
        for (int i = 0; i < this.neighbourRegions.Count; i++)
        {
            Region region = this.neighbourRegions[i];
            numberOfColonizedNeighbours += worldAtlasHelper.IsRegionColonizedBySomeone(region) ? 1 : 0;
        }

        // Compute the number of villages destroyer in region.
        BarbarianCouncil barbarianCouncil = this.MinorEmpire.GetAgency<BarbarianCouncil>();

        // Update the context.
        this.currentContext.NumberOfColonizedNeighbours = numberOfColonizedNeighbours;
        this.currentContext.IsRegionExplored = worldAtlasHelper.IsRegionExploredBySomeone(this.MinorEmpire.Region, 0.01f);
        this.currentContext.IsPlayerCityPresent = worldAtlasHelper.IsRegionColonizedBySomeone(this.MinorEmpire.Region);
        this.currentContext.NumberOfDestroyedVillages = barbarianCouncil.NumberOfDestroyedVillages();
        // Always false here, so an IsPlayerArmyInRegion condition passes only when its IsTrue is
        // false.
        this.currentContext.IsPlayerArmyPresent = false;

        AIMinorEmpireDefConDefinition currentDefinition = null;

        Diagnostics.Assert(this.threatDefCon != null);
        // Scans from the highest gravity downwards, and the first definition whose conditions all
        // pass wins. A definition with no Conditions always passes. Every condition is evaluated
        // because &= does not short-circuit. For example, with gravities 1, 2, 3, if level 3 fails
        // and level 2 passes, level 2 is chosen.
        for (int i = this.threatDefCon.Count - 1; i >= 0; i--)
        {
            AIMinorEmpireDefConDefinition definition = this.threatDefCon[i];
            Diagnostics.Assert(definition != null);

            bool isValid = true;
            if (definition.Conditions != null)
            {
                for (int j = 0; j < definition.Conditions.Length; j++)
                {
                    isValid &= definition.Conditions[j].Check(this.currentContext);
                }
            }

            if (isValid)
            {
                currentDefinition = definition;
                break;
            }
        }

        // Check the current threat level.
        if (currentDefinition == null)
        {
            AILayer.LogWarning("There is no valid threat level, set the current threat level to default ({0}).", this.threatDefCon[0].Name);
            currentDefinition = this.threatDefCon[0];
        }

        Diagnostics.Assert(this.CurrentThreatLevel != null);
        // Only an increase is applied. For example, if the current gravity is 2 and this pass
        // finds 1, the level stays at 2.
        if (currentDefinition.Gravity > this.CurrentThreatLevel.Gravity)
        {
            this.CurrentThreatLevel = currentDefinition;
        }
    }

    #endregion Methods
}

#endregion AILayer_Defcon
