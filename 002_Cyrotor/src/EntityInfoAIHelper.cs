/*
 * Answers AI queries about cities, camps, regions, armies and minor factions, and keeps per-city
 * economic statistics in the AI data repository. Initialize resolves the game, the pathfinding and
 * world positioning services and, through the session's game server, the AI scheduler. It then
 * binds the personality and AI data repository helpers, runs UpdateCityInfo, and registers the
 * helper last. RunAIThread repeats UpdateCityInfo on each AI pass, and the development ratio
 * queries read the AIData_City values it writes, so their answers are only as fresh as the last
 * pass. Release drops the scheduler and game references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class EntityInfoAIHelper : AIHelper, IEntityInfoAIHelper
{
    /// <summary>
    /// Prefix for personality registry keys; GetNumberOfTurnInBesiege appends NumberOfTurnInBesiege
    /// to it, giving AI/MajorEmpire/NumberOfTurnInBesiege.
    /// </summary>
    public static string RegistryPath = "AI/MajorEmpire/";

    // Fields
    private IAIDataRepositoryAIHelper aiDataRepositoryHelper;

    /// <summary>
    /// Taken from the session's game server in Initialize. It stays null when there is no session
    /// or game server, and it backs the minor faction permission checks.
    /// </summary>
    private AIScheduler aiScheduler;

    private IDatabase<ConstructibleElement> constructibleElementDatabase;

    private Game game;
    
    private IPathfindingService pathfindingService;

    private IPersonalityAIHelper personalityAIHelper;

    private IWorldPositionningService worldPositionningService;

    public bool CanHeroBeInterrupted(Army army)
    {
        // Fetches the repository from the scheduler's services rather than using the field bound
        // in Initialize.
        IAIDataRepositoryAIHelper iaidataRepositoryAIHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
        Diagnostics.Assert(iaidataRepositoryAIHelper != null);
        AIData_Army aidata;
        // An army with no AI data, no commander mission or no commander is always interruptible.
        if (iaidataRepositoryAIHelper.TryGetAIData<AIData_Army>(army.GUID, out aidata) && aidata.CommanderMission != null && aidata.CommanderMission.Commander != null)
        {
            // A Regroup mission can be interrupted only once it has been cancelled, has failed or
            // was interrupted. Unlike other missions, a successful Regroup still holds the hero.
            if (aidata.CommanderMission.Commander.Category == AICommanderMissionDefinition.AICommanderCategory.Regroup)
            {
                return aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Cancelled || aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Fail || aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Interrupted;
            }
            // Categories that the recruitment layer reports as not interesting release the hero at
            // any completion state.
            if (AILayer_ArmyRecruitment.IsCommanderMissionNotInteresting(aidata.CommanderMission.Commander.Category))
            {
                return true;
            }
            return aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Cancelled || aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Fail || aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Interrupted || aidata.CommanderMission.Completion == AICommanderMission.AICommanderMissionCompletion.Success;
        }
        else
        {
            return true;
        }
    }

    public bool CheckResourcePolicyPrerequisites(ItemDefinition itemDefinition, List<AIScoring> referenceResourceList, List<AIScoring> remainingResourceList)
    {
        // An item with no costs passes. Each cost resource must be named in the reference list and
        // must still have a remaining value above zero, so a remaining value of exactly 0 fails.
        for (int i = 0; i < itemDefinition.Costs.Length; i++)
        {
            AIScoring referenceResource = referenceResourceList.Find((AIScoring match) => match.Name == itemDefinition.Costs[i].ResourceName);
            if (referenceResource == null)
            {
                return false;
            }
            AIScoring remainingResource = remainingResourceList.Find((AIScoring match) => match.Name == itemDefinition.Costs[i].ResourceName);
            if (remainingResource.Value <= 0f)
            {
                return false;
            }
        }
        return true;
    }

    public float GetDevelopmentRatioOfCity(City city)
    {
        AIData_City aiData;
        // Returns the CountRatioOfBuiltCityImprovement that UpdateCityInfo stored, or 0 when the
        // city has no AI data yet.
        if (this.aiDataRepositoryHelper.TryGetAIData<AIData_City>(city.GUID, out aiData))
        {
            return aiData.CountRatioOfBuiltCityImprovement;
        }
        return 0f;
    }

    public float GetDevelopmentRatioOfCamp(Camp camp)
    {
        AIData_Camp aiData;
        // UpdateCityInfo writes only city data, so the camp value is whatever the repository holds
        // for the camp, or 0 when there is none.
        if (this.aiDataRepositoryHelper.TryGetAIData<AIData_Camp>(camp.GUID, out aiData))
        {
            return aiData.CountRatioOfBuiltCityImprovement;
        }
        return 0f;
    }

    public float GetDevelopmentRatioOfRegion(Empire empire, Region region)
    {
        // Only major empires have a development ratio; any other empire gets 0.
        if (empire is MajorEmpire)
        {
            MajorEmpire me = empire as MajorEmpire;

            float res = 0f;
            if (region.City != null && region.City.Empire == empire)
            {
                res = GetDevelopmentRatioOfCity(region.City);
            }
            
            // Compute the influence of converted village
            float ratioOfConv = 0f;
            // The village ratio is computed only when the empire has converted a village
            // somewhere, not necessarily in this region.
            if (me.ConvertedVillages.Count > 0)
            {
                ratioOfConv = GetEconomicBonusRatioOfConvertedVillage(empire, region);
            }

            // The city's own ratio wins unless it is exactly 0, in which case the
            // converted-village ratio is used. An owned city with ratio 0.4 returns 0.4, while a
            // region without an owned city where 2 of 4 villages are converted returns 0.5. An
            // owned city with nothing built also falls back to the village ratio.
            return res == 0 ? ratioOfConv : res;
        }
        return 0f;
    }

    public District GetDistrictToAttackFrom(Army army, City target)
    {
        if (army == null || target == null)
        {
            return null;
        }
        // An army standing on water gets no district, and water neighbours are skipped below.
        if (worldPositionningService.IsWaterTile(army.WorldPosition))
        {
            return null;
        }
        // Tries the six neighbouring tiles in orientation order 0 to 5. It returns the first tile
        // that is a city tile of the target and is passable from the army's position with attack
        // flags, so that order decides the answer when several tiles qualify.
        for (int i = 0; i < 6; i++)
        {
            WorldPosition position = this.worldPositionningService.GetNeighbourTile(army.WorldPosition, (WorldOrientation)i, 1);
            if (!this.worldPositionningService.IsWaterTile(position))
            {
                District district = this.worldPositionningService.GetDistrict(position);
                if (district != null && district.City == target && District.IsACityTile(district) && pathfindingService.IsTransitionPassable(army.WorldPosition, position, army, OrderAttack.AttackFlags, null))
                {
                    return district;
                }
            }
        }
        return null;
    }

    public float GetEconomicBonusRatioOfConvertedVillage(Empire empire, Region region)
    {
        // A region without a minor empire has no villages to count.
        if (region.MinorEmpire == null)
        {
            return 0f;
        }
        BarbarianCouncil barbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
        float curNumberOfVils = barbarianCouncil.Villages.Count;
        float curNumberOfConvertedVils = 0;
        for (int j = 0; j < barbarianCouncil.Villages.Count; j++)
        {
            if (barbarianCouncil.Villages[j].Converter == empire)
            {
                curNumberOfConvertedVils++;
            }
        }
        // Divides the villages whose converter is this empire by all villages of the region: 1
        // converted out of 3 gives about 0.33. A council with no villages gives 0 instead of
        // dividing by zero.
        return curNumberOfVils == 0 ? 0 : curNumberOfConvertedVils / curNumberOfVils;
    }

    public bool GetListOfDistrictToInteractWith(WorldPosition position, City city, out List<GameEntityGUID> districtGUIDs)
    {
        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldPositionningService worldpositionningService = this.game.Services.GetService<IWorldPositionningService>();

        // The list is created even when nothing matches, so the out value is never null. Only
        // non-exploitation districts exactly one tile away from the position are added.
        districtGUIDs = new List<GameEntityGUID>();
        for (int i = 0; i < city.Districts.Count; i++)
        {
            if (city.Districts[i].Type != DistrictType.Exploitation && worldpositionningService.GetDistance(position, city.Districts[i].WorldPosition) == 1)
            {
                districtGUIDs.Add(city.Districts[i].GUID);
            }
        }
        if (districtGUIDs.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the largest standard-unit count among the region's minor empire armies and villages,
    /// or 0 when it has none. The region must have a minor empire, since it is dereferenced
    /// directly.
    /// </summary>
    public int GetMaxSizeOfMinorFactionArmy(Region region)
    {
        int maxArmySize = 0;
        // Get value of all regular armies in the region
        DepartmentOfDefense minorDefenseDepartment = region.MinorEmpire.GetAgency<DepartmentOfDefense>();
        for (int i = 0; i < minorDefenseDepartment.Armies.Count; ++i)
        {
            int armySize = minorDefenseDepartment.Armies[i].StandardUnits.Count;
            if (armySize > maxArmySize)
            {
                maxArmySize = armySize;
            }
        }

        // Get value of all village armies in the region
        BarbarianCouncil bc = region.MinorEmpire.GetAgency<BarbarianCouncil>();
        for (int i = 0; i < bc.Villages.Count; ++i)
        {
            int armySize = bc.Villages[i].StandardUnits.Count;
            if (armySize > maxArmySize)
            {
                maxArmySize = armySize;
            }
        }

        return maxArmySize;
    }

    public int GetNumberOfTurnInBesiege(Empire empire)
    {
        // Reads the registry value for this empire, defaulting to 0 turns.
        return this.personalityAIHelper.GetRegistryValue<int>(empire, $"{EntityInfoAIHelper.RegistryPath}NumberOfTurnInBesiege", 0);
    }

    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Diagnostics.Assert(gameService != null);
        this.game = gameService.Game as Game;
        this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        Cyrotor.Unity.Session.ISessionService sessionService = Services.GetService<Cyrotor.Unity.Session.ISessionService>();
        Diagnostics.Assert(sessionService != null);
        Session session = sessionService.Session as Session;
        if (session != null)
        {
            GameServer gameServer = session.GameServer as GameServer;
            if (gameServer != null)
            {
                this.aiScheduler = gameServer.AIScheduler;
            }
        }
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        yield return this.BindService<IPersonalityAIHelper>(serviceContainer, delegate (IPersonalityAIHelper service)
        {
            this.personalityAIHelper = service;
        });
        Diagnostics.Assert(this.personalityAIHelper != null);
        yield return this.BindService<IAIDataRepositoryAIHelper>(serviceContainer, delegate (IAIDataRepositoryAIHelper service)
        {
            this.aiDataRepositoryHelper = service;
        });
        Diagnostics.Assert(this.aiDataRepositoryHelper != null);
        this.constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
        // Runs only after both helpers are bound, because UpdateCityInfo reads and writes the AI
        // data repository.
        this.UpdateCityInfo();
        serviceContainer.AddService<IEntityInfoAIHelper>(this);
    }

    public bool IsCityInApprovalStatus(Empire empire, City city, Cyrotor.StaticString status)
    {
        DepartmentOfHealth departmentOfHealth = empire.GetAgency<DepartmentOfHealth>();
        Diagnostics.Assert(departmentOfHealth != null);
        ApprovalStatus approvalStatusFor = departmentOfHealth.GetApprovalStatusFor(city);
        Diagnostics.Assert(approvalStatusFor != null);

        // Matches by name against the simulation descriptors referenced by the city's current
        // approval status.
        for (int j = 0; j < approvalStatusFor.SimulationDescriptorReferences.Length; j++)
        {
            if (approvalStatusFor.SimulationDescriptorReferences[j].Name == status)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsCityMature(City city)
    {
        AIData_City aiData;
        // A city without AI data counts as not mature.
        return aiDataRepositoryHelper.TryGetAIData<AIData_City>(city.GUID, out aiData) && aiData.IsMature;
    }

    public bool IsEmpireInApprovalStatus(Empire empire, Cyrotor.StaticString status)
    {
        
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        Diagnostics.Assert(departmentOfTheInterior != null);
        // True as soon as any city of the empire carries the status; an empire with no cities
        // gives false.
        for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
        {
            if (this.IsCityInApprovalStatus(empire, departmentOfTheInterior.Cities[i], status))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsMinorFactionAllowedToAttackArmy(int regionIndex)
    {
        // The index must be valid for the world's region array.
        return IsMinorFactionAllowedToAttackArmy(game.World.Regions[regionIndex]);
    }

    // Conditions to attack an army are internal values
    public bool IsMinorFactionAllowedToAttackArmy(Region region)
    {
        AIEntity_MinorEmpire entity;
        // No AI entity for the region, or no current deployment step, denies every kind of attack.
        if (!this.aiScheduler.TryGetMinorEmpireAIEntity(region, out entity))
        {
            return false;
        }
        if (entity == null)
        {
            return false;
        }
        AIMinorEmpireDeploymentStep deploymentStep = entity.GetDeploymentStep();
        if (deploymentStep == null)
        {
            return false;
        }
        // The personality value under this key overrides the deployment step's own flag, which
        // serves only as the default.
        return personalityAIHelper.GetValue<bool>(entity.Empire, "DeploymentStepDefinition/ArmyAttackAllowed", deploymentStep.ArmyAttackAllowed);
    }

    // Conditions to attack a city (siege or assault) are internal values
    public bool IsMinorFactionAllowedToAttackCity(Region region)
    {
        AIEntity_MinorEmpire entity;
        if (!this.aiScheduler.TryGetMinorEmpireAIEntity(region, out entity))
        {
            return false;
        }
        if (entity == null)
        {
            return false;
        }
        AIMinorEmpireDeploymentStep deploymentStep = entity.GetDeploymentStep();
        if (deploymentStep == null)
        {
            return false;
        }
        bool isCityAssaultAllowed = personalityAIHelper.GetValue<bool>(entity.Empire, "DeploymentStepDefinition/CityAttackAllowed", deploymentStep.CityAttackAllowed);
        bool isCitySiegeAllowed = personalityAIHelper.GetValue<bool>(entity.Empire, "DeploymentStepDefinition/CitySiegeAllowed", deploymentStep.CitySiegeAllowed);
        // Either an assault or a siege being allowed is enough.
        return isCityAssaultAllowed || isCitySiegeAllowed;
    }

    // Conditions to attack a village is internal values
    public bool IsMinorFactionAllowedToAttackVillage(Region region)
    {
        AIEntity_MinorEmpire entity;
        if (!this.aiScheduler.TryGetMinorEmpireAIEntity(region, out entity))
        {
            return false;
        }
        if (entity == null)
        {
            return false;
        }
        AIMinorEmpireDeploymentStep deploymentStep = entity.GetDeploymentStep();
        if (deploymentStep == null)
        {
            return false;
        }
        bool isVillageAttackAllowed = personalityAIHelper.GetValue<bool>(entity.Empire, "DeploymentStepDefinition/VillageAttackAllowed", deploymentStep.VillageAttackAllowed);
        return isVillageAttackAllowed;
    }

    public bool IsNeigbourgCityBesieged(City city)
    {
        // Looks only at bordering regions whose city belongs to the same empire, compared by
        // index, and has a besieging empire. The city's own siege state is not checked.
        for (int i = 0; i < city.Region.Borders.Length; i++)
        {
            Region region = this.game.World.Regions[city.Region.Borders[i].NeighbourRegionIndex];
            if (region.City != null && region.City.Empire.Index == city.Empire.Index && region.City.BesiegingEmpire != null)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRegionInfluencingEmpireDevelopmentRatio(Empire empire, Region region)
    {
        if (empire is MajorEmpire)
        {
            MajorEmpire me = empire as MajorEmpire;
            if (region.City != null && region.City.Empire == empire)
            {
                return true;
            }
            // Any converted village anywhere makes every region count, matching the fallback in
            // GetDevelopmentRatioOfRegion.
            if (me.ConvertedVillages.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    public override void Release()
    {
        this.aiScheduler = null;
        this.game = null;
        base.Release();
    }
    
    public override void RunAIThread()
    {
        base.RunAIThread();

        // Recomputes the per-city statistics on every AI pass.
        this.UpdateCityInfo();
    }

    public bool TryGetCommanderMissionPriority(Army army, ref float priority)
    {
        IAIDataRepositoryAIHelper iaidataRepositoryAIHelper = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
        Diagnostics.Assert(iaidataRepositoryAIHelper != null);
        AIData_Army aidata;
        if (iaidataRepositoryAIHelper.TryGetAIData<AIData_Army>(army.GUID, out aidata) && aidata.CommanderMission != null && aidata.CommanderMission.Commander != null)
        {
            // The priority comes from the mission's commander; on failure it is reset to 0 and
            // false is returned.
            priority = aidata.CommanderMission.Commander.GetPriority(aidata.CommanderMission);
            return true;
        }
        priority = 0f;
        return false;
    }

    /// <summary>
    /// For each major empire, flags cities that border a city of an empire it is at war with. It
    /// then compares each city's built improvements with the set of eligible improvements and
    /// stores four figures in the city's AI data. Example: eligible improvements costing 10, 20, 30
    /// and 40 give countOfCity 4 and a total of 100. A city holding the 10 and 30 ones gets a count
    /// ratio of 0.5, a cost ratio of 0.4, an average cost of 20 and a highest cost of 40.
    /// </summary>
    private void UpdateCityInfo()
    {
        int countOfCity = 0;
        int[] numberOfBuild = new int[1];
        float economicCostBuildingPerTurn = 0f;
        float[] economicCostBuildingForACity = new float[1];
        float[] econonicHigherCostBuildingForACity = new float[1];
        for (int i = 0; i < this.game.Empires.Length; ++i)
        {
            if (this.game.Empires[i] is MajorEmpire)
            {
                DepartmentOfTheInterior interior = this.game.Empires[i].GetAgency<DepartmentOfTheInterior>();
                DepartmentOfForeignAffairs foreignAffairs = this.game.Empires[i].GetAgency<DepartmentOfForeignAffairs>();
                // The three per-city buffers are shared across empires and only grow; each city's
                // slots are reset to zero below before use.
                if (numberOfBuild.Length < interior.Cities.Count)
                {
                    numberOfBuild = new int[interior.Cities.Count];
                    economicCostBuildingForACity = new float[interior.Cities.Count];
                    econonicHigherCostBuildingForACity = new float[interior.Cities.Count];
                }
                for (int j = 0; j < interior.Cities.Count; j++)
                {
                    numberOfBuild[j] = 0;
                    economicCostBuildingForACity[j] = 0f;
                    econonicHigherCostBuildingForACity[j] = 0f;
                    
                    AIData_City aiData;
                    if (aiDataRepositoryHelper.TryGetAIData(interior.Cities[j].GUID, out aiData))
                    {
                        aiData.IsAtWarBorder = false;
                        // The search stops at the first bordering region whose foreign city's
                        // empire is at war with this one.
                        for (int k = 0; k < interior.Cities[j].Region.Borders.Length; k++)
                        {
                            Region region = worldPositionningService.GetRegion(interior.Cities[j].Region.Borders[k].NeighbourRegionIndex);
                            // Bordering regions with no city, or whose city has the empire index
                            // being processed, are skipped.
                            if (region != null && region.City != null && region.City.Empire.Index != i)
                            {
                                DiplomaticRelation relation = foreignAffairs.GetDiplomaticRelation(region.City.Empire);
                                if (relation.State.Name == DiplomaticRelationState.Names.War)
                                {
                                    aiData.IsAtWarBorder = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // countOfCity counts eligible improvement definitions, not cities, and is reset
                // for each empire.
                countOfCity = 0;
                economicCostBuildingPerTurn = 0f;
                foreach (ConstructibleElement constructibleElement in this.constructibleElementDatabase)
                {
                    if (constructibleElement is CityImprovementDefinition)
                    {
                        // Only improvements whose AIEconomicRatio prerequisites the empire meets
                        // count as eligible.
                        if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(this.game.Empires[i], constructibleElement, new string[]
                        {
                        ConstructionFlags.AIEconomicRatio
                        }))
                        {
                            continue;
                        }
                        float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.game.Empires[i], constructibleElement, DepartmentOfTheTreasury.Resources.Production);
                        bool recordHighestCost = true;
                        // Improvements limited to one per empire are left out of every total.
                        if (constructibleElement.Descriptors.Any((SimulationDescriptor match) => match.Name == "OnlyOneConstructionPerEmpire" || match.Name == "OnlyOnePerEmpire"))
                        {
                            continue;
                        }

                        for (int j = 0; j < interior.Cities.Count; j++)
                        {
                            // The highest cost covers every eligible improvement, built or not.
                            if (recordHighestCost && cost > econonicHigherCostBuildingForACity[j])
                            {
                                econonicHigherCostBuildingForACity[j] = cost;
                            }
                            for (int k = 0; k < interior.Cities[j].CityImprovements.Count; k++)
                            {
                                // Because of the break, a city counts an improvement only once
                                // even if several of its improvements match.
                                if (interior.Cities[j].CityImprovements[k].CityImprovementDefinition.Name == constructibleElement.Name)
                                {
                                    numberOfBuild[j]++;
                                    economicCostBuildingForACity[j] += cost;
                                    break;
                                }
                            }
                        }
                        countOfCity++;
                        economicCostBuildingPerTurn += cost;
                    }
                }
                for (int j = 0; j < interior.Cities.Count; j++)
                {
                    AIData_City aiData;
                    if (aiDataRepositoryHelper.TryGetAIData(interior.Cities[j].GUID, out aiData))
                    {
                        // With no eligible improvements, both ratios default to 1, treating the
                        // city as fully developed; the average stays 0 when nothing is built.
                        aiData.CountRatioOfBuiltCityImprovement = ((countOfCity <= 0) ? 1f : (numberOfBuild[j] / (float)countOfCity));
                        aiData.CostRatioOfBuiltCityImprovement = ((economicCostBuildingPerTurn > 0f) ? (economicCostBuildingForACity[j] / economicCostBuildingPerTurn) : 1f);
                        aiData.AverageOfBuildingCost = 0f;
                        if (numberOfBuild[j] > 0)
                        {
                            aiData.AverageOfBuildingCost = economicCostBuildingForACity[j] / numberOfBuild[j];
                        }
                        aiData.HigherOfBuildingCost = econonicHigherCostBuildingForACity[j];
                    }
                }
            }
        }
    }
}
