/*
 * Decides, on each AI needs pass, which naval units a raider empire adds to its fortress garrisons
 * and which new armies it spawns beside them. The actual orders are posted later from synchronous
 * jobs. ExecuteNeeds first rebuilds the list of usable seafaring designs of the current era, with
 * parallel per-body lists. Then, for every navy region of AILayer_Raiders, it runs fortress and
 * warship production, each gated by a seeded random cooldown. Chosen unit names are queued in
 * unitToSpawnPerFortress and armyToSpawnPerFortress, and the two synchronous jobs drain those
 * queues by posting OrderSpawnUnit, OrderDisbandUnits and OrderSpawnArmy. Each design pick favours
 * the body type furthest below its wanted share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;


[PersonalityRegistryPath(RegistryPath)]
public class AILayer_NavalProduction : AILayer
{
    public const string RegistryPath = "AI/NavalEmpire/AILayer_NavalProduction";

    #region Fields

    /// <summary>
    /// Veterancy of every spawned unit and army is floor(maxEra * eraLevelFactor + turn *
    /// turnLevelFactor), as computed in the synchronous jobs.
    /// </summary>
    [InfluencedByPersonality]
    private float eraLevelFactor = 0.5f;

    [InfluencedByPersonality]
    private float turnLevelFactor = 0.5f;

    /// <summary>
    /// Sum of the positive body ratios of the parameters last passed to ComputeWantedRatio; it
    /// normalises wantedBodyRatio so its positive entries add up to 1.
    /// </summary>
    private float overralBodyRatio;

    /// <summary>
    /// Units counted toward the fortress or army currently being filled, counting only bodies in
    /// availableMilitaryBody; it is the denominator in GetDesignRatio.
    /// </summary>
    private float overralUnitCount;

    /// <summary>
    /// Seafaring designs of the current era; reordered in place by every ChooseUnitDesign call.
    /// </summary>
    private List<UnitDesign> availableMilitaryDesign = new List<UnitDesign>();

    /// <summary>
    /// Distinct body names of availableMilitaryDesign. Its indices are shared with bodyCount and
    /// wantedBodyRatio, so the three lists must grow together, as GatherAvailableUnitDesigns does.
    /// </summary>
    private List<StaticString> availableMilitaryBody = new List<StaticString>();

    private List<float> bodyCount = new List<float>();

    private List<float> wantedBodyRatio = new List<float>();

    /// <summary>
    /// Garrison units chosen this pass, keyed by fortress; filled by SpawnUnit and drained by
    /// SynchronousJob_QueueElementToGarrison. Dictionary.Add throws on a repeated key, so a
    /// fortress can appear only once until the job clears the dictionary.
    /// </summary>
    private Dictionary<Fortress, StaticString[]> unitToSpawnPerFortress = new Dictionary<Fortress, StaticString[]>();

    /// <summary>
    /// One entry per army to create; a list of pairs rather than a dictionary, so one fortress can
    /// spawn several armies.
    /// </summary>
    private List<KeyValuePair<Fortress, StaticString[]>> armyToSpawnPerFortress = new List<KeyValuePair<Fortress, StaticString[]>>();
    /// <summary>
    /// Tiles already handed to armies during the current SynchronousJob_CreateArmyAt run, which the
    /// map does not yet show as occupied.
    /// </summary>
    private List<WorldPosition> futurSpawnLocation = new List<WorldPosition>();

    private PirateCouncil pirateCouncil;

    private DepartmentOfDefense departmentOfDefense;

    private IEndTurnService endTurnService;

    private IWorldPositionningService worldPositionningService;

    private AILayer_Raiders raidersLayer;
    /// <summary>
    /// Multiplies each rolled cooldown before rounding up; above 1 spaces spawns out, below 1
    /// brings them closer.
    /// </summary>
    private float speedRatio = 1.0f;

    #endregion Fields


    #region Methods 


    private void ProduceBuccaneersUnits(RaiderProductionDefinition.ProductionParameters buccaneersParameters)
    {
        if (buccaneersParameters.ProductionType == RaiderProductionDefinition.ProductionParameters.RaiderProductionType.None)
        {
            return;
        }
    }

    /// <summary>
    /// Once the cooldown since FortressLastSpawnTurn has elapsed, adds one unit either to the
    /// weakest unoccupied fortress of the region (type One) or to every unoccupied fortress in it
    /// (any other non-None type).
    /// </summary>
    private void ProduceFortressUnit(RaidersRegionData regionData, RaiderProductionDefinition.ProductionParameters garrisonParameters)
    {
        if (garrisonParameters.ProductionType == RaiderProductionDefinition.ProductionParameters.RaiderProductionType.None)
        {
            return;
        }
        int nextSpawnTurn = this.ComputeNextSpawnTurn(regionData.WaterRegionIndex, regionData.FortressLastSpawnTurn, garrisonParameters.TurnCooldown);
        if (this.endTurnService.Turn < nextSpawnTurn)
        {
            return;
        }
        // Wanted ratios must be set before any SpawnUnit call, because ChooseUnitDesign reads
        // them.
        this.ComputeWantedRatio(garrisonParameters);
        int unitToBuild = 1;
        if (garrisonParameters.ProductionType == RaiderProductionDefinition.ProductionParameters.RaiderProductionType.One)
        {
            Fortress fortress = this.ChooseFortress(regionData.WaterRegionIndex);
            SpawnUnit(fortress, unitToBuild);
        }
        else
        {

            this.GoThroughRegionFortress(regionData.WaterRegionIndex, delegate(Fortress fortress)
            {
                SpawnUnit(fortress, unitToBuild);
            });
        }
        // Restarts the cooldown even when no fortress qualified or no design was chosen.
        regionData.FortressLastSpawnTurn = this.endTurnService.Turn;

    }

    /// <summary>
    /// Seeds the body counts with the fortress's current garrison, then picks designs one at a
    /// time, counting each pick so the next pick sees it. Example: with wanted ratios A 0.5 and B
    /// 0.5 and a garrison of two A units, A scores 0.5 - 2/2 = -0.5 and B scores 0.5 - 0/2 = 0.5,
    /// so a B design is chosen.
    /// </summary>
    private void SpawnUnit(Fortress fortress, int unitToBuild)
    {
        if (fortress == null)
        {
            return;
        }

        this.ComputeGarrisonUnitCount(fortress);
        List<StaticString> unitToBuildPerFortress = new List<StaticString>();
        for (int p = 0; p < unitToBuild; p++)
        {
            UnitDesign unitDesign = this.ChooseUnitDesign();
            if (unitDesign == null)
            {
                continue;
            }
            unitToBuildPerFortress.Add(unitDesign.Name);
            int bodyIndex = this.availableMilitaryBody.IndexOf(unitDesign.UnitBodyDefinition.Name);
            if (bodyIndex >= 0)
            {
                this.overralUnitCount++;
                this.bodyCount[bodyIndex]++;
            }
        }
        if (unitToBuildPerFortress.Count > 0)
        {
            this.unitToSpawnPerFortress.Add(fortress, unitToBuildPerFortress.ToArray());
        }
    }

    /// <summary>
    /// Rolls a cooldown in [Min, Min + max(1, Max - Min)) turns, scales it by speedRatio and rounds
    /// up. The generator is seeded with region index plus last spawn turn, so every call during the
    /// wait yields the same next turn instead of re-rolling each turn. Example: Min 3, Max 7, roll
    /// 0.5, speedRatio 1 gives 3 + 0.5 * 4 = 5, so spawning resumes at lastSpawnTurn + 5.
    /// </summary>
    private int ComputeNextSpawnTurn(int regionIndex, int lastSpawnTurn, RaiderProductionDefinition.TurnCooldownStruct turnCoolDown)
    {
        System.Random randomGenerator = new System.Random(regionIndex + lastSpawnTurn);
        float randomValue = (float)randomGenerator.NextDouble();
        int difference = Math.Max(1, turnCoolDown.Max - turnCoolDown.Min);
        float turnCoolDownValue = turnCoolDown.Min + randomValue * difference;
        turnCoolDownValue *= this.speedRatio;
        return lastSpawnTurn + Mathf.CeilToInt(turnCoolDownValue);
    }

    /// <summary>
    /// Builds wantedBodyRatio from the parameters. Ratios for the same body add up, unlisted bodies
    /// stay 0, and a ratio of zero or less marks the body -1; afterwards non-negative entries are
    /// divided by the total. Example: A 2, B 1, C 0 gives A 0.667, B 0.333, C -1. Names missing
    /// from availableMilitaryBody are ignored. If no positive ratio exists, no entry ends above 0,
    /// so no design can be chosen.
    /// </summary>
    private void ComputeWantedRatio(RaiderProductionDefinition.ProductionParameters garrisonParameters)
    {
        for (int p = 0; p < this.bodyCount.Count; p++)
        {
            this.wantedBodyRatio[p] = 0.0f;
        }
        this.overralBodyRatio = 0.0f;
        for (int q = 0; q < garrisonParameters.UnitBodyRatios.Length; q++)
        {
            int bodyIndex = this.availableMilitaryBody.IndexOf(garrisonParameters.UnitBodyRatios[q].Name);
            if (bodyIndex < 0)
            {
                continue;
            }
            float bodyRatio = garrisonParameters.UnitBodyRatios[q].Ratio;
            if (bodyRatio > 0.0f)
            {
                this.wantedBodyRatio[bodyIndex] += bodyRatio;
                this.overralBodyRatio += bodyRatio;
            }
            else
            {
                this.wantedBodyRatio[bodyIndex] = -1f;
            }
        }
        for (int r = 0; r < this.wantedBodyRatio.Count; r++)
        {
            if (this.wantedBodyRatio[r] >= 0)
            {
                this.wantedBodyRatio[r] /= this.overralBodyRatio;
            }
        }
    }

    /// <summary>
    /// Resets the per-body counts, then counts the garrison's standard units by body, skipping
    /// bodies that have no available design.
    /// </summary>
    private void ComputeGarrisonUnitCount(Garrison garrison)
    {
        for (int p = 0; p < this.bodyCount.Count; p++)
        {
            this.bodyCount[p] = 0;
        }
        this.overralUnitCount = 0;
        for (int q = 0; q < garrison.StandardUnits.Count; q++)
        {
            int bodyIndex = this.availableMilitaryBody.IndexOf(garrison.StandardUnits[q].UnitDesign.UnitBodyDefinition.Name);
            if (bodyIndex < 0)
            {
                continue;
            }
            this.overralUnitCount++;
            this.bodyCount[bodyIndex]++;
        }
    }

    /// <summary>
    /// Runs the action on each unoccupied pirate-council fortress lying in the given region, in
    /// council order.
    /// </summary>
    private void GoThroughRegionFortress(int regionIndex, Action<Fortress> action)
    {
        for (int i = 0; i < pirateCouncil.Fortresses.Count; ++i)
        {
            // Do not spawn if garrison is Occupied.
            if (pirateCouncil.Fortresses[i].IsOccupied == true)
            {
                continue;
            }

            if (this.worldPositionningService.GetRegionIndex(pirateCouncil.Fortresses[i].WorldPosition) != regionIndex)
            {
                continue;
            }

            action(pirateCouncil.Fortresses[i]);
        }
    }

    /// <summary>
    /// Returns the unoccupied fortress of the region with the lowest MilitaryPower, or the highest
    /// when weakerFortress is false, and null when none qualifies. Ties keep the earlier fortress
    /// because the comparisons are strict. In highest mode the start value is 0, so only fortresses
    /// with positive power can be returned.
    /// </summary>
    private Fortress ChooseFortress(int regionIndex, bool weakerFortress = true)
    {
        float fval = 0;
        if (weakerFortress == true)
        {
            fval = float.MaxValue;
        }
        Fortress bestGarrisonToUpdate = null;
        for (int i = 0; i < pirateCouncil.Fortresses.Count; ++i)
        {
            // Do not spawn if garrison is Occupied.
            if (pirateCouncil.Fortresses[i].IsOccupied == true)
            {
                continue;
            }

            if (this.worldPositionningService.GetRegionIndex(pirateCouncil.Fortresses[i].WorldPosition) != regionIndex)
            {
                continue;
            }

            float tval = pirateCouncil.Fortresses[i].GetPropertyValue(SimulationProperties.MilitaryPower);
            if ((weakerFortress == true && fval > tval) ||
                (weakerFortress == false && fval < tval))
            {
                bestGarrisonToUpdate = pirateCouncil.Fortresses[i];
                fval = tval;
            }
        }
        return bestGarrisonToUpdate;
    }

    /// <summary>
    /// Spawns one army per chosen fortress once the cooldown since ArmyLastSpawnTurn has elapsed
    /// and the region holds fewer raider armies than ArmyCountLimit.
    /// </summary>
    private void ProduceWarshipUnits(RaidersRegionData regionData, RaiderProductionDefinition.ProductionParameters garrisonParameters)
    {
        if (garrisonParameters.ProductionType == RaiderProductionDefinition.ProductionParameters.RaiderProductionType.None)
        {
            return;
        }
        int nextSpawnTurn = this.ComputeNextSpawnTurn(regionData.WaterRegionIndex, regionData.ArmyLastSpawnTurn, garrisonParameters.TurnCooldown);
        if (this.endTurnService.Turn < nextSpawnTurn)
        {
            return;
        }
        // Set before the limit check, so a region at its army cap still waits a full cooldown
        // before trying again.
        regionData.ArmyLastSpawnTurn = this.endTurnService.Turn;

        // Check limit count.
        int count = this.raidersLayer.Armies.Count(match => match.Commander != null && match.Commander.RegionData.WaterRegionIndex == regionData.WaterRegionIndex);
        if (count >= garrisonParameters.ArmyCountLimit)
        {
            return;
        }

        this.ComputeWantedRatio(garrisonParameters);

        int armyToSpawn = 1;
        // Army size is the empire's ArmyUnitSlot value, capped by UnitCountLimit when that limit
        // is positive; for example, 6 slots and a limit of 4 give 4 units.
        int numberOfUnit = (int)this.AIEntity.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot);
        if (garrisonParameters.UnitCountLimit > 0)
        {
            numberOfUnit = Math.Min(garrisonParameters.UnitCountLimit, numberOfUnit);
        }

        if (garrisonParameters.ProductionType == RaiderProductionDefinition.ProductionParameters.RaiderProductionType.One)
        {
            Fortress fortress = this.ChooseFortress(regionData.WaterRegionIndex);
            SpawnArmy(fortress, armyToSpawn, numberOfUnit);
        }
        else
        {
            this.GoThroughRegionFortress(regionData.WaterRegionIndex, delegate(Fortress fortress)
            {
                SpawnArmy(fortress, armyToSpawn, numberOfUnit);
            });
        }
    }

    /// <summary>
    /// Each army starts from zeroed body counts, so ratios are balanced within the new army only,
    /// not against existing garrisons. Null designs are skipped, so an army can come out smaller
    /// than numberOfUnit, and an army with no units is not queued.
    /// </summary>
    private void SpawnArmy(Fortress fortress, int armyToBuild, int numberOfUnit)
    {
        if (fortress == null)
        {
            return;
        }

        List<StaticString> armyToBuildPerCapital = new List<StaticString>();
        for (int i = 0; i < armyToBuild; i++)
        {
            this.ComputeArmyUnitCount();

            // Reused buffer; ToArray below copies it before the next army clears it.
            armyToBuildPerCapital.Clear();

            for (int j = 0; j < numberOfUnit; j++)
            {
                UnitDesign unitDesign = this.ChooseUnitDesign();
                if (unitDesign == null)
                {
                    continue;
                }

                armyToBuildPerCapital.Add(unitDesign.Name);
                int bodyIndex = this.availableMilitaryBody.IndexOf(unitDesign.UnitBodyDefinition.Name);
                if (bodyIndex >= 0)
                {
                    this.overralUnitCount++;
                    this.bodyCount[bodyIndex]++;
                }
            }

            if (armyToBuildPerCapital.Count > 0)
            {
                this.armyToSpawnPerFortress.Add(new KeyValuePair<Fortress, StaticString[]>(fortress, armyToBuildPerCapital.ToArray()));
            }
        }
    }

    private void ComputeArmyUnitCount()
    {
        for (int p = 0; p < this.bodyCount.Count; p++)
        {
            this.bodyCount[p] = 0;
        }
        this.overralUnitCount = 0;
    }

    #endregion

    #region IAIBehaviour implementation

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    #endregion

    #region IAILayer implementation

    /// <summary>
    /// Needs the AILayer_Raiders layer of the same entity, whose NavyRegions and Armies drive
    /// production, and hooks ExecuteNeeds into the entity's ExecuteNeeds pass.
    /// </summary>
    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        this.pirateCouncil = this.AIEntity.Empire.GetAgency<PirateCouncil>();
        this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        this.endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Cyrotor.Diagnostics.Assert(gameService != null);
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        this.raidersLayer = aiEntity.GetLayer<AILayer_Raiders>();
        this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Defcon_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), this, new StaticString[0]);
    }

    public override void Release()
    {
        base.Release();
        this.pirateCouncil = null;
        this.departmentOfDefense = null;
        this.endTurnService = null;
        this.worldPositionningService = null;
        this.raidersLayer = null;
        // Clearing the queues drops any units or armies not yet posted by the synchronous jobs.
        this.unitToSpawnPerFortress.Clear();
        this.armyToSpawnPerFortress.Clear();
        this.futurSpawnLocation.Clear();
        this.availableMilitaryBody.Clear();
        this.availableMilitaryDesign.Clear();
    }

    /// <summary>
    /// Designs and per-body lists are rebuilt before any region is processed, because every
    /// production step indexes them. No orders are posted here; a job is registered only when its
    /// queue has content, and the job posts the orders.
    /// </summary>
    protected override void ExecuteNeeds(StaticString context, StaticString pass)
            {
        base.ExecuteNeeds(context, pass);

        // Get synchronous queue for giving orders.
        ISynchronousJobRepositoryAIHelper synchronousJobRepository = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();

        // Retreive available empire designs.
        this.GatherAvailableUnitDesigns();

        // Foreach region
        for (int i = 0; i < this.raidersLayer.NavyRegions.Count; i++)
        {
            // Build here.
            RaidersRegionData raidersRegion = this.raidersLayer.NavyRegions[i] as RaidersRegionData;
            // Fortress and warship production share the same counts and ratios, and each resets
            // them before choosing designs.
            this.ProduceFortressUnit(raidersRegion, raidersRegion.RaiderProductionDefinition.FortressProduction);
            this.ProduceWarshipUnits(raidersRegion, raidersRegion.RaiderProductionDefinition.ArmyProduction);
            this.ProduceBuccaneersUnits(raidersRegion.RaiderProductionDefinition.BuccaneerProduction);
        }

        if (this.unitToSpawnPerFortress.Count > 0)
        {
            synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_QueueElementToGarrison));
        }
        if (this.armyToSpawnPerFortress.Count > 0)
        {
            synchronousJobRepository.RegisterSynchronousJob(new SynchronousJob(this.SynchronousJob_CreateArmyAt));
        }
    }

    #endregion

    /// <summary>
    /// Keeps user-defined designs tagged as seafaring units that also carry the highest era's tag,
    /// e.g. "Era3" when GetMaxEraNumber returns 3. Each new body name gets one slot in the three
    /// parallel lists, starting with zero count and ratio.
    /// </summary>
    private void GatherAvailableUnitDesigns()
    {
        this.availableMilitaryBody.Clear();
        this.availableMilitaryDesign.Clear();
        this.bodyCount.Clear();
        this.wantedBodyRatio.Clear();
        this.overralUnitCount = 0;
        this.overralBodyRatio = 0;

        // Retreive na unit design of the era level.
        int currentEra = DepartmentOfScience.GetMaxEraNumber();
        StaticString eraPrereq = "Era" + currentEra;

        // Find available design tag, per body type.
        for (int i = 0; i < this.departmentOfDefense.UnitDesignDatabase.UserDefinedUnitDesigns.Count; i++)
        {
            UnitDesign unitDesign = this.departmentOfDefense.UnitDesignDatabase.UserDefinedUnitDesigns[i];
            if (unitDesign.CheckAgainstTag(DownloadableContent16.SeafaringUnit) == false)
            {
                continue;
            }
            if (unitDesign.CheckAgainstTag(eraPrereq) == false)
            {
                continue;
            }
            this.availableMilitaryDesign.Add(unitDesign);

            int bodyIndex = this.availableMilitaryBody.IndexOf(unitDesign.UnitBodyDefinition.Name);
            if (bodyIndex < 0)
            {
                bodyIndex = availableMilitaryBody.Count;
                this.availableMilitaryBody.Add(unitDesign.UnitBodyDefinition.Name);
                this.bodyCount.Add(0f);
                this.wantedBodyRatio.Add(0f);
            }
        }
    }

    /// <summary>
    /// Sorts designs by descending deficit from GetDesignRatio and returns the first whose body has
    /// a positive wanted ratio, or null when none has one. Because the sort reruns on every call,
    /// each pick reflects the counts updated by the previous pick.
    /// </summary>
    private UnitDesign ChooseUnitDesign()
    {
        // Sort designs by how far their body is below its wanted ratio.
        this.availableMilitaryDesign.Sort(delegate(UnitDesign left, UnitDesign right)
        {
            float leftRation = this.GetDesignRatio(left.UnitBodyDefinition.Name);
            float rightRation = this.GetDesignRatio(right.UnitBodyDefinition.Name);
            return -1 * leftRation.CompareTo(rightRation);
        });


        for (int i = 0; i < availableMilitaryDesign.Count; i++)
        {
            if (this.MayBuildIt(this.availableMilitaryDesign[i]) == false)
            {
                continue;
            }
            return this.availableMilitaryDesign[i];
        }
        return null;
    }

    /// <summary>
    /// Deficit is the body's wanted share minus its current share; float.MinValue for unwanted
    /// bodies places them last in the sort.
    /// </summary>
    private float GetDesignRatio(StaticString bodyName)
    {
        int bodyIndex = this.availableMilitaryBody.IndexOf(bodyName);
        if (bodyIndex >= 0 && this.wantedBodyRatio[bodyIndex] > 0)
        {
            float ratio = this.bodyCount[bodyIndex] / this.overralUnitCount;
            return this.wantedBodyRatio[bodyIndex] - ratio;
        }
        return float.MinValue;
    }

    /// <summary>
    /// True only for bodies with a positive wanted share, which excludes unlisted bodies (0) and
    /// bodies marked -1.
    /// </summary>
    private bool MayBuildIt(UnitDesign unitDesign)
    {
        int bodyIndex = this.availableMilitaryBody.IndexOf(unitDesign.UnitBodyDefinition.Name);
        if (bodyIndex >= 0 && this.wantedBodyRatio[bodyIndex] > 0)
        {
            return true;
        }
        return false;
    }

    private float GetBodyWeight(UnitDesign unitDesign)
    {
        if (unitDesign.CheckAgainstTag("UnitClassInterceptor"))
        {
            return 20;
        }
        if (unitDesign.CheckAgainstTag("UnitClassFrigate"))
        {
            return 10;
        }
        if (unitDesign.CheckAgainstTag("UnitClassJuggernaut"))
        {
            return 5;
        }

        return 5;
    }

    #region Synchronous Job

    /// <summary>
    /// Posts one spawn order per queued unit, then disbands enough existing units that garrison
    /// size plus queued units fits the fortress's slots, capped by the region's
    /// FortressProduction.UnitCountLimit when positive. Example: 5 units, 2 queued and 6 slots give
    /// 1 disband, taking StandardUnits[0]; units earliest in the list go first.
    /// </summary>
    private SynchronousJobState SynchronousJob_QueueElementToGarrison()
    {
        if (this.unitToSpawnPerFortress.Count == 0)
        {
            return SynchronousJobState.Success;
        }

        // Example: era 3, turn 20 and both factors 0.5 give floor(1.5 + 10) = 11.
        int veterancy = Mathf.FloorToInt((DepartmentOfScience.GetMaxEraNumber() * this.eraLevelFactor) + (endTurnService.Turn * this.turnLevelFactor));
        foreach (var item in unitToSpawnPerFortress)
        {
            Fortress fortress = item.Key;
            StaticString[] unitToBuild = item.Value;
            for (int iUnit = 0; iUnit < unitToBuild.Length; iUnit++)
            {
                var orderSpawnUnit = new OrderSpawnUnit(
                    this.AIEntity.Empire.Index,
                    veterancy,
                    false,
                    unitToBuild[iUnit],
                    fortress.GUID,
                    false
                );
                this.AIEntity.Empire.PlayerControllers.AI.PostOrder(orderSpawnUnit);
            }

            // Destroy extra units.
            int unitCountNextTurn = fortress.StandardUnits.Count + unitToBuild.Length;
            int maximumUnitSlot = fortress.MaximumUnitSlot;
            RaidersRegionData regionData = this.raidersLayer.NavyRegions.Find(match => match.WaterRegionIndex == fortress.Region.Index) as RaidersRegionData;
            if (regionData!=null && regionData.RaiderProductionDefinition.FortressProduction.UnitCountLimit>0)
            {
                maximumUnitSlot = Math.Min(regionData.RaiderProductionDefinition.FortressProduction.UnitCountLimit, maximumUnitSlot);
            }

            int unitToDisband = unitCountNextTurn - maximumUnitSlot;
            if (unitToDisband>0)
            {
                GameEntityGUID[] units = new GameEntityGUID[unitToDisband];
                for (int iUnit = 0; iUnit < units.Length; iUnit++)
            {
                    units[iUnit] = fortress.StandardUnits[iUnit].GUID;
                }
                OrderDisbandUnits order = new OrderDisbandUnits(this.AIEntity.Empire.Index, units);
                this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
            }

        }

        // Cleared so the next pass can queue the same fortresses again.
        this.unitToSpawnPerFortress.Clear();
        return SynchronousJobState.Success;
    }

    /// <summary>
    /// Places each queued army on a free water tile next to its fortress or its facilities and
    /// posts a spawn order. Armies with no free tile are dropped when the queue is cleared.
    /// </summary>
    private SynchronousJobState SynchronousJob_CreateArmyAt()
    {
        if (this.armyToSpawnPerFortress.Count == 0)
        {
            return SynchronousJobState.Success;
        }
        // Reservations cover only the armies placed in this run.
        this.futurSpawnLocation.Clear();
        int veterancy = Mathf.FloorToInt((DepartmentOfScience.GetMaxEraNumber() * this.eraLevelFactor) + (endTurnService.Turn * this.turnLevelFactor));
        for (int iArmyToSpawn = 0; iArmyToSpawn < armyToSpawnPerFortress.Count; iArmyToSpawn++)
        {
            KeyValuePair<Fortress, StaticString[]> item = armyToSpawnPerFortress[iArmyToSpawn];
            Fortress fortress = item.Key;
            StaticString[] unitName = armyToSpawnPerFortress[iArmyToSpawn].Value;
            WorldPosition position = ComputeValidPositionForArmy(fortress);
            
            if (position.IsValid == false)
                {
                    continue;
                }
            
            // Reserved so the next army in this loop cannot take the same tile before its order is
            // processed.
            this.futurSpawnLocation.Add(position);

            var orderSpawnArmy = new OrderSpawnArmy(
                this.AIEntity.Empire.Index,
                position,
                veterancy,
                false,
                true,
                true,
                false,
                unitName
                );
            this.AIEntity.Empire.PlayerControllers.AI.PostOrder(orderSpawnArmy);
        }
        this.armyToSpawnPerFortress.Clear();
        return SynchronousJobState.Running;
    }

    /// <summary>
    /// Checks the six neighbours of the fortress in orientation order 0 to 5, then the six
    /// neighbours of each facility in list order. Returns the first valid tile, or
    /// WorldPosition.Invalid if none is valid.
    /// </summary>
    private WorldPosition ComputeValidPositionForArmy(Fortress fortress)
    {
        for (int iDir = 0; iDir < 6; iDir++)
        {
            WorldPosition position = this.worldPositionningService.GetNeighbourTile(fortress.WorldPosition, (WorldOrientation)iDir, 1);
            if (IsTileValidForArmy(fortress, position) == true)
            {
                return position;
            }
        }
            
        for (int iFacility = 0; iFacility < fortress.Facilities.Count; iFacility++)
        {
            for (int iDir = 0; iDir < 6; iDir++)
            {
                WorldPosition position = this.worldPositionningService.GetNeighbourTile(fortress.Facilities[iFacility].WorldPosition, (WorldOrientation)iDir, 1);
                if (IsTileValidForArmy(fortress, position) == true)
            {
                    return position;
                }
            }
        }

            return WorldPosition.Invalid;
        }

    /// <summary>
    /// A tile qualifies only if it is water, holds no facility of this fortress, has no army, and
    /// was not reserved earlier in the same job.
    /// </summary>
    private bool IsTileValidForArmy(Fortress fortress, WorldPosition position)
    {
        if (this.worldPositionningService.IsWaterTile(position) == false)
        {
            return false;
        }
        if (fortress.Facilities.Exists(match => match.WorldPosition == position))
        {
            return false;
        }
        if (this.worldPositionningService.GetArmyAtPosition(position) != null)
        {
            return false;
        }
        if (this.futurSpawnLocation.Contains(position))
            {
            return false;
        }
        return true;
    }

    #endregion Synchronous Job
}
