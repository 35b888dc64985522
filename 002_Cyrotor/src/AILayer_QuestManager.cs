/*
 * Keeps one AICommander_Quest per land army that has a quest objective. Whenever the department of
 * defense reports an objective update, every commander tied to that army is released. A new
 * commander is then built from the new objective, unless the objective is null, the army cannot be
 * found, or the army is made only of seafaring units, which AILayer_NavyQuestManager handles
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.AI.Decisions;
using Cyrotor.AI.Fragments;

public class AILayer_QuestManager : AILayerCommanderController
{
    #region Fields
    private DepartmentOfDefense departmentOfDefense;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IWorldPositionningService worldPositionningService;

    #endregion

    #region Constructors
    public AILayer_QuestManager()
        : base("AILayer_QuestManager")
    { }
    #endregion

    #region Methods

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }

    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        this.departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
        Diagnostics.Assert(this.departmentOfDefense != null);
        // Subscribed after base initialization; Release removes this handler.
        this.departmentOfDefense.ObjectiveUpdateChange += new EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
    }

    public override bool IsActive()
    {
        return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
    }

    public override void Release()
    {
        base.Release();
        if (this.departmentOfDefense != null)
        {
            this.departmentOfDefense.ObjectiveUpdateChange -= new System.EventHandler<ArmyObjectiveUpdatedEventArgs>(this.OnArmyObjectiveUpdated);
            departmentOfDefense = null;
        }
    }

    protected void GenerateNewCommander(GameEntityGUID armyGUID, QuestArmyObjective objective)
    {
        // A null objective only clears the old commanders; no replacement is made.
        if (objective != null)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);
            IGameEntity garrison;
            if (!this.gameEntityRepositoryService.TryGetValue(armyGUID, out garrison) || !(garrison is Army))
            {
                AILayer.Log("[QuestManager] Can't find an army with the GUID {0}", armyGUID);
                return;
            }
            Army army = garrison as Army;

            if (army.HasOnlySeafaringUnits(false))
            {
                return;
            }

            // Region of the army's current position, taken as is; unlike
            // AICommander_Quest.ReadXml, an ocean or wasteland region is not swapped for a land
            // neighbour.
            int currentRegionIndex = worldPositionningService.GetRegionIndex(army.WorldPosition);

            AICommander_Quest questManager;
            {
                questManager = new AICommander_Quest
                {
                    Army = army,
                    Objective = objective,
                    AIPlayer = this.AIEntity.AIPlayer,
                    Empire = this.AIEntity.Empire,
                    DefaultRegionIndex = currentRegionIndex
                };
            }

            this.AddCommander(questManager);
        }
    }

    protected void OnArmyObjectiveUpdated(object sender, ArmyObjectiveUpdatedEventArgs eventArgs)
    {
        // Iterates backward so RemoveAt keeps the indices still to visit valid.
        for(int indexCommander = aiCommanders.Count-1 ; indexCommander >=0 ; --indexCommander)
        {
            // A commander matches either by its forced army GUID or, for quest commanders, by the
            // GUID of the army it holds.
            if (aiCommanders[indexCommander].ForceArmyGUID == eventArgs.ArmyGUID || (aiCommanders[indexCommander] is AICommander_Quest && (aiCommanders[indexCommander] as AICommander_Quest).Army != null && (aiCommanders[indexCommander] as AICommander_Quest).Army.GUID == eventArgs.ArmyGUID))
            {
                aiCommanders[indexCommander].Release();
                aiCommanders.RemoveAt(indexCommander);
            }
        }

        // Runs after the removal, so this event leaves at most one commander for the army.
        GenerateNewCommander(eventArgs.ArmyGUID, eventArgs.Objective);
    }
    #endregion
}
