/*
 * Gives each army set to AutoExplore a commander that sends it to a region still to be explored,
 * while a human, or a human awaiting disconnection, controls the empire. The layer listens to the
 * empire's army list and to each army's AutoActionChange event. When an army's auto action
 * changes, its commanders are dropped at once and, if it still has an action, a new one is
 * created. GenerateNewCommander fills in armies that still lack a commander. regionAlreadyAssigned
 * is shared between these calls so that two armies are not sent to the same region.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AILayer_AutoAction : AILayerCommanderController
{
    private DepartmentOfDefense departmentOfDefense;
    private IWorldPositionningService worldPositionningService;
    /// <summary>
    /// Indices of regions targeted by explore commanders; rebuilt at the start of each
    /// GenerateNewCommander pass and extended by GenerateCommanderForArmy.
    /// </summary>
    private List<int> regionAlreadyAssigned = new List<int>();

    public AILayer_AutoAction()
        : base("AutoAction")
    {
    }

    public override System.Collections.IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        this.departmentOfDefense = base.AIEntity.Empire.GetAgency<DepartmentOfDefense>();

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionningService != null);

        // Subscribing to the collection change as well as to the armies already present means
        // armies added later also get the AutoActionChange handler.
        this.departmentOfDefense.ArmiesCollectionChange += DepartmentOfDefense_ArmiesCollectionChange;

        for (int i = 0; i < this.departmentOfDefense.Armies.Count; i++)
        {
            this.departmentOfDefense.Armies[i].AutoActionChange += Army_AutoActionChange;
        }

    }

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByHuman || this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.WaitingForDeconexionConfirmation;
    }

    public override void Release()
    {
        base.Release();
        this.worldPositionningService = null;
        if (this.departmentOfDefense != null)
        {
            this.departmentOfDefense.ArmiesCollectionChange -= this.DepartmentOfDefense_ArmiesCollectionChange;

            for (int i = 0; i < this.departmentOfDefense.Armies.Count; i++)
            {
                this.departmentOfDefense.Armies[i].AutoActionChange -= this.Army_AutoActionChange;
            }
            this.departmentOfDefense = null;
        }
    }

    protected override void CheckCommanders(Cyrotor.StaticString context, Cyrotor.StaticString pass)
    {
        base.CheckCommanders(context, pass);
    }

    protected override void GenerateNewCommander()
    {
        base.GenerateNewCommander();

        // Get regions targeted by existsing commanders
        this.regionAlreadyAssigned.Clear();
        for (int i = 0; i < aiCommanders.Count; i++)
        {
            AICommander_AutoExplore autoExploreCommander = aiCommanders[i] as AICommander_AutoExplore;
            if (autoExploreCommander != null)
            {
                this.regionAlreadyAssigned.Add(autoExploreCommander.TargetRegion.Index);
            }
        }

        // This runs for every army that has no commander yet. Each call may add one commander and
        // reserve one region.
        for (int i = 0; i < this.departmentOfDefense.Armies.Count; i++)
        {
            Army army = this.departmentOfDefense.Armies[i];
            bool hasCommander = false;
            // Any AICommander_AutoAction bound to the army counts, not only explore commanders, so
            // an army that is already followed is skipped.
            for (int j = 0; j < aiCommanders.Count; j++)
            {
                AICommander_AutoAction autoActionCommander = aiCommanders[j] as AICommander_AutoAction;
                if (autoActionCommander != null && autoActionCommander.ArmyGuid == army.GUID)
                {
                    hasCommander = true;
                    break;
                }
            }
            if (!hasCommander)
            {
                GenerateCommanderForArmy(army);
            }
        }

        return;
    }

    private void Army_AutoActionChange(object sender, EventArgs e)
    {
        Army army = sender as Army;
        if (army == null)
        {
            return;
        }
        // Remove commanders linked to this army as the state may have changed
        for (int i = aiCommanders.Count - 1; i >= 0; i--)
        {
            // Counting down keeps the indices of the entries not yet visited valid if
            // RemoveCommander takes an entry out of aiCommanders.
            AICommander_AutoAction autoActionCommander = aiCommanders[i] as AICommander_AutoAction;
            if (autoActionCommander != null && autoActionCommander.ArmyGuid == army.GUID)
            {
                RemoveCommander(aiCommanders[i]);
            }
        }
        // Switching to None leaves the army without a commander; any other action goes through the
        // same filters used by GenerateNewCommander.
        if (army.CurrentAutoAction != Army.AutoActionsEnum.None)
        {
            GenerateCommanderForArmy(sender as Army);
        }

    }

    private void DepartmentOfDefense_ArmiesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Add)
        {
            Army army = e.Element as Army;
            if (army == null)
            {
                return;
            }

            army.AutoActionChange += Army_AutoActionChange;
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            Army army = e.Element as Army;
            if (army == null)
            {
                return;
            }
            army.AutoActionChange -= Army_AutoActionChange;
        }
    }

    private Region FindRegionToExplore(Army army, float ratioToReach)
    {
        // Breadth-first search over region borders starting from the army's own region, so regions
        // are tried in order of how many borders away they are.
        Region startRegion = this.worldPositionningService.GetRegion(army.WorldPosition);

        Diagnostics.Assert(AIScheduler.Services != null);
        IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        Diagnostics.Assert(worldAtlasAIHelper != null);
        IIntelligenceAIHelper intelectualAtlas = AIScheduler.Services.GetService<IIntelligenceAIHelper>();

        Queue<int> regionToParse = new Queue<int>();
        regionToParse.Enqueue(startRegion.Index);

        List<int> parsedRegion = new List<int>();
        while (regionToParse.Count > 0)
        {
            int regionIndex = regionToParse.Dequeue();
            parsedRegion.Add(regionIndex);
            Region regionCurr = this.worldPositionningService.GetRegion(regionIndex);

            // check if should return this region
            if (!this.regionAlreadyAssigned.Contains(regionIndex) && !worldAtlasAIHelper.IsRegionExplored(this.AIEntity.Empire.Index, regionIndex, ratioToReach))
            {
                // The start region is tested too. With a ratio of 0.9, an unassigned region the
                // helper does not report as explored at 0.9 is returned as soon as it is dequeued.
                return regionCurr;
            }

            // parse borders
            for (int i = 0; i < regionCurr.Borders.Length; i++)
            {
                // Only neighbours on continents the empire can reach are queued; the start region
                // is never checked this way.
                int nextRegionIndex = regionCurr.Borders[i].NeighbourRegionIndex;

                // Check only reachable regions
                if (intelectualAtlas.IsContinentAcccessible(this.AIEntity.Empire, nextRegionIndex) &&
                    !regionToParse.Contains(nextRegionIndex) &&
                    !parsedRegion.Contains(nextRegionIndex))
                {
                    regionToParse.Enqueue(nextRegionIndex);
                }
            }

        }

        return null; // no region to explore
    }

    private void GenerateCommanderForArmy(Army army)
    {
        // Armies with no auto action, with any seafaring unit, or on Guard get no commander here,
        // and of the rest only AutoExplore creates one.
        if (army.CurrentAutoAction == Army.AutoActionsEnum.None)
        {
            return;
        }
        if (army.HasSeafaringUnits())
        {
            return;
        }
        if(army.CurrentAutoAction == Army.AutoActionsEnum.Guard)
        {
            return; // guards are not managed here
        }

        if (army.CurrentAutoAction == Army.AutoActionsEnum.AutoExplore)
        {
            // When no region qualifies, no commander is created and nothing is reserved, so the
            // army is considered again on a later GenerateNewCommander pass.
            Region regionTarget = FindRegionToExplore(army, 0.9f);
            if (regionTarget != null)
            {
                // The commander's ratio matches the 0.9 used in the search, so the mission ends at
                // the same threshold that made the region eligible.
                AICommander_AutoAction commanderAutoExplore = new AICommander_AutoExplore()
                {
                    AIPlayer = this.AIEntity.AIPlayer,
                    TargetRegion = regionTarget,
                    ExplorationTargetRatio = 0.9f,
                    Empire = this.AIEntity.Empire,
                    ArmyGuid = army.GUID
                };

                // Reserving the index before the next army is handled stops FindRegionToExplore
                // from giving the same region to two armies in one pass.
                this.regionAlreadyAssigned.Add(regionTarget.Index);
                this.AddCommander(commanderAutoExplore);
            }
        }

    }

}
