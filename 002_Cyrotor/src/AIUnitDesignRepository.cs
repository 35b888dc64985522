using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Keeps one AI data entry per unit design model for each empire, indexed like Game.Empires, and
/// recomputes usage and cost ratios and score modifiers each AI turn.
/// </summary>
public class AIUnitDesignRepository : AIHelper, IAIUnitDesignDataRepository, IService
{
    private Dictionary<uint, AIUnitDesignData>[] unitDesignDataRepositoryByEmpireIndex;
    
    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        // One dictionary per empire slot, so an empire index reads straight into this array.
        this.unitDesignDataRepositoryByEmpireIndex = new Dictionary<uint, AIUnitDesignData>[base.Game.Empires.Length];
        for (int index = 0; index < base.Game.Empires.Length; index++)
        {
            DepartmentOfDefense agency = base.Game.Empires[index].GetAgency<DepartmentOfDefense>();
            // Subscribing before the initial fill keeps later design changes in step; Release
            // unsubscribes the same handler from every empire.
            agency.UnitDesignDatabaseChanged += this.Defense_UnitDesignDatabaseChanged;
            this.unitDesignDataRepositoryByEmpireIndex[index] = new Dictionary<uint, AIUnitDesignData>();
            foreach (UnitDesign unitDesign in agency.UnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable())
            {
                this.AddUnitDesign(index, unitDesign);
            }
        }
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
            agency.UnitDesignDatabaseChanged -= this.Defense_UnitDesignDatabaseChanged;
        }
        base.Release();
    }

    public override void RunAIThread()
    {
        base.RunAIThread();
        for (int index = 0; index < base.Game.Empires.Length; index++)
        {
            // Values are reset before counting because UpdateUnitDesignRatio only adds to them.
            // EmpireUnitCount and EmpireBodyCount start at 1, not 0.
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
                // Total counted units across all garrisons of this empire; the divisor for the
                // wide and body ratios.
                int num = 0;
                DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
                for (int index2 = 0; index2 < agency.Armies.Count; index2++)
                {
                    this.UpdateUnitDesignRatio(agency.Armies[index2], ref num);
                }
                DepartmentOfTheInterior agency2 = empire.GetAgency<DepartmentOfTheInterior>();
                if (agency2 != null)
                {
                    for (int index3 = 0; index3 < agency2.Cities.Count; index3++)
                    {
                        this.UpdateUnitDesignRatio(agency2.Cities[index3], ref num);
                    }
                }
                MajorEmpire majorEmpire = base.Game.Empires[index] as MajorEmpire;
                if (majorEmpire != null)
                {
                    for (int index4 = 0; index4 < majorEmpire.ConvertedVillages.Count; index4++)
                    {
                        this.UpdateUnitDesignRatio(majorEmpire.ConvertedVillages[index4], ref num);
                    }
                }
                BarbarianCouncil agency3 = empire.GetAgency<BarbarianCouncil>();
                if (agency3 != null)
                {
                    for (int index5 = 0; index5 < agency3.Villages.Count; index5++)
                    {
                        // Only villages and fortresses whose owner is this empire count, so units
                        // held by another empire are not credited here.
                        if (agency3.Villages[index5].Empire == empire)
                        {
                            this.UpdateUnitDesignRatio(agency3.Villages[index5], ref num);
                        }
                    }
                }
                PirateCouncil agency4 = empire.GetAgency<PirateCouncil>();
                if (agency4 != null)
                {
                    for (int index6 = 0; index6 < agency4.Fortresses.Count; index6++)
                    {
                        if (agency4.Fortresses[index6].Empire == empire)
                        {
                            this.UpdateUnitDesignRatio(agency4.Fortresses[index6], ref num);
                        }
                    }
                }
                // Highest production cost among this empire's designs. Only major empires get real
                // costs; others keep the reset cost of 1, which then becomes 0 below because this
                // stays 0.
                float num2 = 0f;
                if (majorEmpire != null)
                {
                    foreach (AIUnitDesignData aiunitDesignData2 in this.unitDesignDataRepositoryByEmpireIndex[index].Values)
                    {
                        UnitDesign unitDesign;
                        if (agency.UnitDesignDatabase.TryGetValue(aiunitDesignData2.UnitDesignModel, out unitDesign, true))
                        {
                            aiunitDesignData2.EmpireCostRatio = DepartmentOfTheTreasury.GetProductionCostWithBonus((SimulationObject)empire, (ConstructibleElement)unitDesign, DepartmentOfTheTreasury.Resources.Production);
                            if (aiunitDesignData2.EmpireCostRatio > num2)
                            {
                                num2 = aiunitDesignData2.EmpireCostRatio;
                            }
                        }
                    }
                }
                foreach (AIUnitDesignData aiunitDesignData3 in this.unitDesignDataRepositoryByEmpireIndex[index].Values)
                {
                    UnitDesign unitDesign2;
                    if (agency.UnitDesignDatabase.TryGetValue(aiunitDesignData3.UnitDesignModel, out unitDesign2, true))
                    {
                        if (num > 0)
                        {
                            // Turns raw counts into shares, e.g. 3 of 12 units gives 0.25.
                            aiunitDesignData3.EmpireWideRatio /= (float)num;
                            // EmpireBodyRatio is divided here but never reset or incremented in
                            // this class, so it carries whatever value it held before.
                            aiunitDesignData3.EmpireBodyCount = aiunitDesignData3.EmpireBodyCount;
                            aiunitDesignData3.EmpireBodyRatio /= (float)num;
                        }
                        else
                        {
                            aiunitDesignData3.EmpireWideRatio = 0f;
                            aiunitDesignData3.EmpireBodyRatio = 0f;
                        }
                        if (num2 > 0f)
                        {
                            // Cost relative to the most expensive design, so the priciest one is 1
                            // and a design costing 30 against a top of 60 is 0.5.
                            aiunitDesignData3.EmpireCostRatio /= num2;
                        }
                        else
                        {
                            aiunitDesignData3.EmpireCostRatio = 0f;
                        }
                        // Replicant-affinity empires get a flat -0.7 on minor-faction bodies.
                        float num3 = 0f;
                        if (((SimulationObjectWrapper)empire).SimulationObject.Tags.Contains("AffinityReplicants") && Array.Exists<SimulationDescriptor>(unitDesign2.UnitBodyDefinition.Descriptors, (SimulationDescriptor match) => match.Name == "UnitFactionTypeMinorFaction"))
                        {
                            num3 = -0.7f;
                        }
                        // Centred on 0.5: a share of 0 adds +0.4, 0.5 adds 0 and 1 adds -0.4,
                        // which favours designs that are fielded less.
                        aiunitDesignData3.ChangeScoreModifier(0.4f * (0.5f - aiunitDesignData3.EmpireWideRatio) / 0.5f);
                        // Same centring for cost with weight 0.2: the cheapest relative design
                        // gains up to +0.2 and the priciest loses 0.2.
                        aiunitDesignData3.ChangeScoreModifier(0.2f * (0.5f - aiunitDesignData3.EmpireCostRatio) / 0.5f);
                        aiunitDesignData3.ChangeScoreModifier(num3);
                    }
                }
            }
        }
    }
    
    public bool TryGetUnitDesignData(int ownerEmpireIndex, uint model, out AIUnitDesignData unitDesignData)
    {
        return this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].TryGetValue(model, out unitDesignData);
    }
    
    /// <summary>
    /// Appends to the caller's list without clearing it, and adds every design whose tags contain
    /// all of the given tags.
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
        // Duplicate models are ignored, so re-sending the same design keeps the existing data and
        // its scores.
        if (!this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].ContainsKey(unitDesign.Model))
        {
            AIUnitDesignData value = new AIUnitDesignData(unitDesign.Model);
            value.Tags = unitDesign.Tags;
            value.BodyName = unitDesign.UnitBodyDefinition.Name;
            this.unitDesignDataRepositoryByEmpireIndex[ownerEmpireIndex].Add(unitDesign.Model, value);
        }
    }

    private void Defense_UnitDesignDatabaseChanged(object sender, UnitDesignDatabaseChangeEventArgs e)
    {
        var depMilitary = sender as DepartmentOfDefense;
        // Any action other than Destroyed is treated as an add.
        if (e.Action != UnitDesignDatabaseChangeEventArgs.UnitDesignDatabaseChangeAction.Destroyed)
        {
            this.AddUnitDesign(depMilitary.Empire.Index, e.UnitDesign);
        }
        else
        {
            UnitDesign unitDesign = null;
            // Data is dropped only when the model can no longer be found, even with the third
            // argument false, so a model that is still registered keeps its entry.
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
    
    private void UpdateUnitDesignRatio(IGarrison garrison, ref int overallUnitCount)
    {
        for (int index = 0; index < garrison.StandardUnits.Count; index++)
        {
            // Mantas, Colossi and read-only mercenaries are left out of both the total and the
            // per-design counts.
            if (!garrison.StandardUnits[index].UnitDesign.Tags.Contains(DownloadableContent13.UnitTypeManta) && !garrison.StandardUnits[index].UnitDesign.Tags.Contains(DownloadableContent9.TagColossus) && !garrison.StandardUnits[index].UnitDesign.Tags.Contains(TradableUnit.ReadOnlyMercenary))
            {
                overallUnitCount++;
                foreach (AIUnitDesignData aiunitDesignData in this.unitDesignDataRepositoryByEmpireIndex[garrison.Empire.Index].Values)
                {
                    // Body counts go to every design sharing the body, so one unit can raise the
                    // body count of several designs.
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
