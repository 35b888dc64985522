/*
 * A raider naval task that sends an army to look at a target entity standing on an ocean tile. The
 * task stays valid only while the target exists on an ocean tile, the responsible raider region is
 * in the Curious state, and the assigned army is at least two tiles away. Fitness rejects some
 * roles and armies that are already close. Otherwise it scores a constant, boosts districts, and
 * adds a time factor based on how long the task has existed. The result is scaled by a distance
 * factor, with a bonus for the army already assigned.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class RaidersTask_LookAt : RaidersTask
{
    private IWorldPositionningService worldPositionService;
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IEndTurnService endturnService;


    private IGameEntityWithWorldPosition target;

    /// <summary>
    /// Looks up the target by TargetGuid on first access and caches it. If the lookup fails, the
    /// field stays null and the lookup is tried again on the next access.
    /// </summary>
    public IGameEntityWithWorldPosition Target
    {
        get
        {
            if (this.target == null)
            {
                this.gameEntityRepositoryService.TryGetValue<IGameEntityWithWorldPosition>(this.TargetGuid, out this.target);

            }

            return this.target;
        }
    }
    /// <summary>
    /// Turn at which the task was created; ComputeFitness measures how long the task has existed
    /// from it.
    /// </summary>
    public int StartingTurn { get; set; }

    public RaidersTask_LookAt()
    {
        this.Behavior = new RaidersBehavior_LookAt();
        this.Behavior.Initialize();

        IGameService service = Services.GetService<IGameService>();
        this.worldPositionService = service.Game.Services.GetService<IWorldPositionningService>();
        this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
        this.endturnService = Services.GetService<IEndTurnService>();

        this.StartingTurn = endturnService.Turn;
    }

    /// <summary>
    /// Fails when the target is missing or no longer in the repository, or when it is off the
    /// ocean. It also fails when the raider region is not Curious, or when the assigned army is
    /// within 2 tiles, which counts as having arrived.
    /// </summary>
    public override bool CheckValidity()
    {


        if (this.Target == null || !this.gameEntityRepositoryService.Contains(this.Target.GUID))
        {
            return false;
        }

        if (!worldPositionService.IsOceanTile(GetTargetPosition()))
        {
            return false;
        }
        
        RaidersRegionData regionData = this.ResponsibleRegionData as RaidersRegionData;
        // Any responsible region data that is not raider region data passes this check.
        if (regionData != null && regionData.CurrentRegionState.Name != RaiderState_Curious.ReadonlyName)
        {
            return false;
        }

        if (this.AssignedArmy != null && this.AssignedArmy.Garrison != null)
        {
            int distance = worldPositionService.GetDistance(this.AssignedArmy.Garrison.WorldPosition, this.GetTargetPosition());
            if (distance < 2)
            {
                return false;
            }
        }

        return true;
    }

    public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
    {
        NavyTaskEvaluation navyTaskEvaluation = new NavyTaskEvaluation();
        navyTaskEvaluation.Fitness = new HeuristicValue(0f);
        navyTaskEvaluation.Task = this;
        // Armies with role None, Land or Convoi score -1 and are not evaluated further.
        if (navyGarrison.Role == BaseNavyArmy.ArmyRole.None
          || navyGarrison.Role == BaseNavyArmy.ArmyRole.Land
          || navyGarrison.Role == BaseNavyArmy.ArmyRole.Convoi)
        {
            navyTaskEvaluation.Fitness.Value = -1f;
            navyTaskEvaluation.Fitness.Log("Role is not valid for the task. Role={0}.", new object[]
            {
                    navyGarrison.Role.ToString()
            });
        }
        else
        {
            WorldPosition targetPosition = this.GetTargetPosition();
            float distanceValue = worldPositionService.GetDistance(navyGarrison.Garrison.WorldPosition, targetPosition);
            // The distance is measured in turns of movement, minus 2. For example, 12 tiles with
            // MaximumMovement 4 gives 3 - 2 = 1, so the army is scored. 6 tiles gives 1.5 - 2 =
            // -0.5, which counts as too close and scores -1.
            distanceValue = distanceValue / navyGarrison.Garrison.GetPropertyValue(SimulationProperties.MaximumMovement);
            distanceValue -= 2f;
            if (distanceValue < 0f)
            {
                navyTaskEvaluation.Fitness.Value = -1f;
                navyTaskEvaluation.Fitness.Log("Too close already. Distance={0}.", new object[]
                {
                    distanceValue
                });

            }
            else
            {
                navyTaskEvaluation.Fitness.Add(0.5f, "constant (need design)");

                if (this.Target is District)
                {
                    navyTaskEvaluation.Fitness.Boost(0.2f, "constant (City look boost)");

                }

                // For example, at turn 25 with StartingTurn 10 the factor is (25 - 10 - 10) / 10 =
                // 0.5, clamped to [-1, 1] and halved to 0.25. Tasks younger than 10 turns get a
                // negative factor.
                HeuristicValue timeBoost = new HeuristicValue(0f);
                timeBoost.Add(this.endturnService.Turn, "Current turn");
                timeBoost.Subtract(this.StartingTurn, "Starting turn");
                timeBoost.Subtract(10f, "constant for reduce when less than 10 and increase when more than 10");
                timeBoost.Divide(10f, "Normalize");
                timeBoost.Clamp(-1f, 1f);
                timeBoost.Multiply(0.5f, "how much should it influence the priority");
                navyTaskEvaluation.Fitness.Boost(timeBoost, "Based on how much time since the last time");

                navyTaskEvaluation.Fitness.Multiply(this.ComputeDistanceFitness(distanceValue, navyGarrison.Role), "Distance");
            }

            
        }
      
        // The bonus for the army already on the task applies only when the army was not rejected.
        if (navyTaskEvaluation.Fitness.Value >= 0f && this.AssignedArmy == navyGarrison)
        {
            navyTaskEvaluation.Fitness.Boost(0.2f, "Already assigned to the task");
        }

        return navyTaskEvaluation;
    }

    /// <summary>
    /// Returns WorldPosition.Invalid when the target cannot be resolved.
    /// </summary>
    public WorldPosition GetTargetPosition()
    {
        if (this.Target == null)
        {
            return WorldPosition.Invalid;
        }
        return this.Target.WorldPosition;
    }

    public override string GetDebugTitle()
    {
        return base.GetDebugTitle() + " at " + this.GetTargetPosition().ToString();

    }

    /// <summary>
    /// Reads the cached field rather than the Target property, and returns 0 when the target is not
    /// a garrison.
    /// </summary>
    private float GetEnemyPower()
    {
        IGarrison garrison = this.target as IGarrison;
        if (garrison != null)
        {
            return garrison.GetPropertyValue(SimulationProperties.MilitaryPower);
        }
        return 0f;

    }
}
