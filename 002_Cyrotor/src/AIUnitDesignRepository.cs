/*
 * Keeps an AI record for every unit design each empire's defense agency has registered, one table
 * per empire keyed by design model, and on each AI pass turns unit counts and production costs
 * into score modifiers. Initialize fills the tables from each defense database and subscribes to
 * its change event, so later additions and deletions stay in sync. Release unsubscribes from those
 * events. RunAIThread resets every record and tallies units from armies, cities, converted
 * villages and owned villages and fortresses through UpdateUnitDesignRatio. It then normalizes the
 * tallies and applies the modifiers, which other AI code reads through TryGetUnitDesignData and
 * FillUnitDesignByTags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AIUnitDesignRepository : AIHelper, IAIUnitDesignDataRepository, IService
{
    /// <summary>
    /// One dictionary per slot of Game.Empires, keyed by UnitDesign.Model; the array is created in
    /// Initialize, so lookups before it finishes fail.
    /// </summary>
    private Dictionary<uint, AIUnitDesignData>[] unitDesignDataRepositoryByEmpireIndex;
    
    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        this.unitDesignDataRepositoryByEmpireIndex = new Dictionary<uint, AIUnitDesignData>[base.Game.Empires.Length];
        for (int index = 0; index < base.Game.Empires.Length; index++)
        {
            DepartmentOfDefense agency = base.Game.Empires[index].GetAgency<DepartmentOfDefense>();
            // Subscribed before the current designs are added; AddUnitDesign skips models already
            // present, so a design reported both ways is stored once.
            agency.UnitDesignDatabaseChanged += this.Defense_UnitDesignDatabaseChanged;
            this.unitDesignDataRepositoryByEmpireIndex[index] = new Dictionary<uint, AIUnitDesignData>();
            foreach (UnitDesign unitDesign in agency.UnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable())
            {
                this.AddUnitDesign(index, unitDesign);
            }
        }
        // Registered only after every empire's table exists, so lookups through the service
        // container reach a fully built repository.
        serviceContainer.AddService<IAIUnitDesignDataRepository>(this);
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
    }

    public override void Release()
    {
        for (int index = 0; index < base.Game.Empires.Length; index++)
        {
            DepartmentOfDefense agency = base.Game.Empires[index].GetAgency<DepartmentOfDefense>();
            // Removes each handler added in Initialize; otherwise the agencies would keep
            // referencing this object and calling it after release.
            agency.UnitDesignDatabaseChanged -= this.Defense_UnitDesignDatabaseChanged;
        }
        base.Release();
    }

    public override void RunAIThread()
    {
        base.RunAIThread();
        for (int index = 0; index < base.Game.Empires.Length; index++)
        {
            // Baseline for every pass: ratio tallies start at 0, while unit and body counts start
            // at 1, so EmpireUnitCount ends as the model's unit count plus one. Records whose
            // design is not found further down keep these values, with cost ratio 1 and no score
            // change.
            foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[index].Values)
            {
                aiunitDesignData.EmpireWideRatio = 0f;
                aiunitDesignData.EmpireCostRatio = 1f;
                aiunitDesignData.EmpireUnitCount = 1f;
                aiunitDesignData.EmpireBodyCount = 1f;
                aiunitDesignData.ResetScoreModifier();
            }
            Empire empire = base.Game.Empires[index];
            if (!(empire == null))
            {
                // Counts every unit that is not excluded across all the garrisons below; it is the
                // divisor for EmpireWideRatio.
                int overallUnitCount = 0;
                DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
                for (int armyIndex = 0; armyIndex < departmentOfDefense.Armies.Count; armyIndex++)
                {
                    this.UpdateUnitDesignRatio(departmentOfDefense.Armies[armyIndex], ref overallUnitCount);
                }
                DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
                if (departmentOfTheInterior != null)
                {
                    for (int cityIndex = 0; cityIndex < departmentOfTheInterior.Cities.Count; cityIndex++)
                    {
                        this.UpdateUnitDesignRatio(departmentOfTheInterior.Cities[cityIndex], ref overallUnitCount);
                    }
                }
                MajorEmpire majorEmpire = base.Game.Empires[index] as MajorEmpire;
                if (majorEmpire != null)
                {
                    for (int convertedVillageIndex = 0; convertedVillageIndex < majorEmpire.ConvertedVillages.Count; convertedVillageIndex++)
                    {
                        this.UpdateUnitDesignRatio(majorEmpire.ConvertedVillages[convertedVillageIndex], ref overallUnitCount);
                    }
                }
                BarbarianCouncil barbarianCouncil = empire.GetAgency<BarbarianCouncil>();
                if (barbarianCouncil != null)
                {
                    for (int villageIndex = 0; villageIndex < barbarianCouncil.Villages.Count; villageIndex++)
                    {
                        // Only villages owned by this empire are tallied, so garrison.Empire.Index
                        // inside UpdateUnitDesignRatio selects this empire's table.
                        if (barbarianCouncil.Villages[villageIndex].Empire == empire)
                        {
                            this.UpdateUnitDesignRatio(barbarianCouncil.Villages[villageIndex], ref overallUnitCount);
                        }
                    }
                }
                PirateCouncil pirateCouncil = empire.GetAgency<PirateCouncil>();
                if (pirateCouncil != null)
                {
                    for (int fortressIndex = 0; fortressIndex < pirateCouncil.Fortresses.Count; fortressIndex++)
                    {
                        if (pirateCouncil.Fortresses[fortressIndex].Empire == empire)
                        {
                            this.UpdateUnitDesignRatio(pirateCouncil.Fortresses[fortressIndex], ref overallUnitCount);
                        }
                    }
                }
                // Only major empires get production costs; for any other empire this stays 0 and
                // each cost ratio is set to 0 below. Example: designs costing 30, 60 and 120 give
                // a maximum of 120.
                float maxProductionCost = 0f;
                if (majorEmpire != null)
                {
                    foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[index].Values)
                    {
                        UnitDesign unitDesign;
                        if (departmentOfDefense.UnitDesignDatabase.TryGetValue(aiunitDesignData.UnitDesignModel, out unitDesign, true))
                        {
                            aiunitDesignData.EmpireCostRatio = DepartmentOfTheTreasury.GetProductionCostWithBonus((SimulationObject)empire, unitDesign, DepartmentOfTheTreasury.Resources.Production);
                            if (aiunitDesignData.EmpireCostRatio > maxProductionCost)
                            {
                                maxProductionCost = aiunitDesignData.EmpireCostRatio;
                            }
                        }
                    }
                }
                foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[index].Values)
                {
                    UnitDesign unitDesign;
                    if (departmentOfDefense.UnitDesignDatabase.TryGetValue(aiunitDesignData.UnitDesignModel, out unitDesign, true))
                    {
                        // Example: 3 units of this model out of 12 counted gives EmpireWideRatio
                        // 0.25; with no counted units both ratios are zeroed instead of dividing
                        // by zero.
                        if (overallUnitCount > 0)
                        {
                            aiunitDesignData.EmpireWideRatio /= overallUnitCount;
                            aiunitDesignData.EmpireBodyCount = aiunitDesignData.EmpireBodyCount;
                            aiunitDesignData.EmpireBodyRatio /= overallUnitCount;
                        }
                        else
                        {
                            aiunitDesignData.EmpireWideRatio = 0f;
                            aiunitDesignData.EmpireBodyRatio = 0f;
                        }
                        // With the maximum of 120, costs of 30, 60 and 120 become 0.25, 0.5 and 1.
                        if (maxProductionCost > 0f)
                        {
                            aiunitDesignData.EmpireCostRatio /= maxProductionCost;
                        }
                        else
                        {
                            aiunitDesignData.EmpireCostRatio = 0f;
                        }
                        float minorFactionBodyModifier = 0f;
                        // Applies only when the empire carries the AffinityReplicants tag and the
                        // design's body has a descriptor named UnitFactionTypeMinorFaction.
                        if (empire.SimulationObject.Tags.Contains("AffinityReplicants") && Array.Exists<SimulationDescriptor>(unitDesign.UnitBodyDefinition.Descriptors, (SimulationDescriptor match) => match.Name == "UnitFactionTypeMinorFaction"))
                        {
                            minorFactionBodyModifier = -0.7f;
                        }
                        // Linear around 0.5: a wide ratio of 0 adds 0.4, 0.5 adds nothing and 1
                        // subtracts 0.4, so designs that are already common score lower; a ratio
                        // of 0.25 adds 0.4 × 0.25 / 0.5 = 0.2.
                        aiunitDesignData.ChangeScoreModifier(0.4f * (0.5f - aiunitDesignData.EmpireWideRatio) / 0.5f);
                        // Same shape with weight 0.2: a cost ratio of 0 adds 0.2 and the most
                        // expensive design, at ratio 1, subtracts 0.2.
                        aiunitDesignData.ChangeScoreModifier(0.2f * (0.5f - aiunitDesignData.EmpireCostRatio) / 0.5f);
                        aiunitDesignData.ChangeScoreModifier(minorFactionBodyModifier);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns false when the empire has no record for the model; an empire index outside the array
    /// throws instead. Values reflect the last RunAIThread pass.
    /// </summary>
    public bool TryGetUnitDesignData(int ownerEmpireIndex, uint model, out AIUnitDesignData unitDesignData)
    {
        return this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].TryGetValue(model, out unitDesignData);
    }
    
    /// <summary>
    /// Appends matching records to the caller's list without clearing it, so repeated calls
    /// accumulate entries.
    /// </summary>
    public void FillUnitDesignByTags(int ownerEmpireIndex, ref List<AIUnitDesignData> unitDesignData, Tags tags)
    {
        foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].Values)
        {
            if (aiunitDesignData.Tags.Contains(tags))
            {
                unitDesignData.Add(aiunitDesignData);
            }
        }
    }

    private void AddUnitDesign(int ownerEmpireIndex, UnitDesign unitDesign)
    {
        // Duplicate models are ignored, so the first record's tags and body name are kept.
        if (!this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].ContainsKey(unitDesign.Model))
        {
            AIUnitDesignData aiUnitDesignData = new AIUnitDesignData(unitDesign.Model);
            aiUnitDesignData.Tags = unitDesign.Tags;
            aiUnitDesignData.BodyName = unitDesign.UnitBodyDefinition.Name;
            this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].Add(unitDesign.Model, aiUnitDesignData);
        }
    }

    private void Defense_UnitDesignDatabaseChanged(object sender, UnitDesignDatabaseChangeEventArgs e)
    {
        var depMilitary = sender as DepartmentOfDefense;
        // Every action other than Destroyed is handled as an addition.
        if (e.Action != UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.Destroyed)
        {
            this.AddUnitDesign(depMilitary.Empire.Index, e.UnitDesign);
        }
        else
        {
            UnitDesign unitDesign = null;
            // A destroyed design's record is removed only if the database no longer returns a
            // design for that model; otherwise the record stays.
            if (!depMilitary.UnitDesignDatabase.TryGetValue(e.UnitDesign.Model, out unitDesign, false))
            {
                this.unitDesignDataRepositoryByEmpireIndex[depMilitary.Empire.Index].Remove(e.UnitDesign.Model);
                Diagnostics.LogWarning("Unit design has been deleted: {0} : {1}.", new object[]
                {
                    e.UnitDesign.LocalizedName,
                    e.UnitDesign.Model
                });
            }
        }
    }
    
    /// <summary>
    /// Adds this garrison's standard units to its owner's tallies and to overallUnitCount, skipping
    /// Manta, Colossus and mercenary units entirely. Each counted unit scans all of the owner's
    /// records, so the cost grows with units times designs.
    /// </summary>
    private void UpdateUnitDesignRatio(IGarrison garrison, ref int overallUnitCount)
    {
        for (int index = 0; index < garrison.StandardUnits.Count; index++)
        {
            if (!garrison.StandardUnits[index].UnitDesign.Tags.Contains(DownloadableContent13.UnitTypeManta) && !garrison.StandardUnits[index].UnitDesign.Tags.Contains(DownloadableContent9.TagColossus) && !garrison.StandardUnits[index].UnitDesign.Tags.Contains(TradableUnit.ReadOnlyMercenary))
            {
                overallUnitCount++;
                foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[garrison.Empire.Index].Values)
                {
                    // Body matches count toward every design that shares the unit's body, not only
                    // the unit's own design.
                    if (garrison.StandardUnits[index].UnitDesign.UnitBodyDefinition.Name == aiunitDesignData.BodyName)
                    {
                        aiunitDesignData.EmpireBodyCount += 1f;
                    }
                    if (garrison.StandardUnits[index].UnitDesign.Model == aiunitDesignData.UnitDesignModel)
                    {
                        aiunitDesignData.EmpireWideRatio += 1f;
                        aiunitDesignData.EmpireUnitCount += 1f;
                    }
                }
            }
        }
    }
}
