/*
 * Raider task to intercept one enemy army. The army is looked up by the task's TargetGuid in the
 * AI data repository and checked for validity against the responsible region and its raider state.
 * It is then scored for a candidate navy army by role and by the turns needed to reach it. The
 * task carries its own interception behavior, created and initialized in the constructor.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class RaidersTask_Interception : RaidersTask
{
    #region Constructors
    public RaidersTask_Interception()
    {
        Behavior = new NavyBehavior_Interception();

        Behavior.Initialize();

        IGameService gameService = Services.GetService<IGameService>();

        this.worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
        // Services are fetched once here, so the task must be built after the game services and AI
        // scheduler services exist.
        this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
    }
    #endregion

    #region Fields
    private IWorldPositionningService worldPositionService;
    private IAIDataRepositoryAIHelper aiDataRepository;

    private AIData_Army targetArmy;
    #endregion

    #region Properties

    public AIData_Army Target
    {
        get
        {
            // The lookup is retried on each read while nothing is cached; once found, the army
            // data stays cached for the life of the task.
            if (targetArmy == null)
                this.aiDataRepository.TryGetAIData<AIData_Army>(this.TargetGuid, out this.targetArmy);
            return this.targetArmy;
        }
    }
    #endregion

    #region Methods
    public override bool CheckValidity()
    {
        if (Target == null ||targetArmy.Army == null)
        {
            return false;
        }
                
        int targetRegionIndex = this.worldPositionService.GetRegionIndex(this.Target.Army.WorldPosition);
        // A target outside the region is accepted only while the region is Hostile, the target
        // stands in a neighbouring land region's index, and it sits on a water tile.
        if (targetRegionIndex != ResponsibleRegionData.WaterRegionIndex)
        {
            RaidersRegionData raidersRegionData = ResponsibleRegionData as RaidersRegionData;
            if (raidersRegionData == null || raidersRegionData.CurrentRegionState.Name != RaiderState_Hostile.ReadonlyName)
            {
                return false;
            }
            if (!this.ResponsibleRegionData.NeighbouringLandRegions.Exists(match => match.Index == targetRegionIndex) || !this.worldPositionService.IsWaterTile(this.Target.Army.WorldPosition))
            {
                return false;
            }
        }
        // Armies of the task owner's own empire are rejected, as are armies whose hero has the
        // HeroSkillLeaderMap07 skill unlocked.
        if (this.Target.Army.Empire.Index == this.Owner.Index)
        {
            return false;
        }

        if (this.Target.Army.Hero != null && this.Target.Army.Hero.IsSkillUnlocked("HeroSkillLeaderMap07"))
        {
            return false;
        }

        return true;
    }

    public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
    {
        NavyTaskEvaluation evaluation = new NavyTaskEvaluation();

        evaluation.Fitness = new HeuristicValue(0.0f);
        evaluation.Task = this;
        // Role 0, Land and Convoi score -1, which marks the army as unfit for this task.
        if (navyGarrison.Role == 0 || navyGarrison.Role == BaseNavyArmy.ArmyRole.Land || navyGarrison.Role == BaseNavyArmy.ArmyRole.Convoi)
        {
            evaluation.Fitness.Value = -1f;

            evaluation.Fitness.Log("Role is not valid for the task. Role={0}.",
            new object[] { navyGarrison.Role.ToString() });
        }
        else
        {

            evaluation.Fitness.Add(1f, "Constant", new object[0]);
            WorldPosition position = this.GetTargetPosition();
            float distance = this.worldPositionService.GetDistance(navyGarrison.Garrison.WorldPosition, position);
            // Turns to reach the target are the distance divided by the maximum movement. For
            // example, 12 tiles with a movement of 4 gives 3 turns, which ComputeDistanceFitness
            // turns into a multiplier for the base score of 1.
            float DistanceInTurn = distance / navyGarrison.Garrison.GetPropertyValue(SimulationProperties.MaximumMovement); 

            evaluation.Fitness.Multiply(this.ComputeDistanceFitness(DistanceInTurn, navyGarrison.Role), "Distance", new object[0]);
        }
        // The 0.2 boost is applied whatever the score, including -1.
        if (this.AssignedArmy == navyGarrison)
        {
            evaluation.Fitness.Boost(0.2f, "Already assigned to the task", new object[0]);
        }
        return evaluation;
    }

    public override string GetDebugTitle()
    {
        return base.GetDebugTitle() + " at " + GetTargetPosition().ToString();
    }

    /// <summary>
    /// Declared with new, so it hides the base method, and callers holding the task as a base type
    /// get the base version. Without a target it returns WorldPosition.Invalid.
    /// </summary>
    public new WorldPosition GetTargetPosition()
    {
        if (Target == null)
        {
            return WorldPosition.Invalid;
        }
        return this.Target.Army.WorldPosition;
    }

    private float GetEnemyPower()
    {
        if (Target != null)
            return Target.Army.GetPropertyValue(SimulationProperties.MilitaryPower); 

        return 0.0f;
    }

    #endregion
}
