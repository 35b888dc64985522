/*
 * Lets an army pay empire money to restore health to an adjacent army of its own empire or of a
 * friend. Candidate targets live in NearbyArmies, which CanExecute fills from its parameters and
 * FillTargets fills from the tiles around the army. Both then prune the list with
 * FilterNearbyArmies, so its contents reflect whichever call ran last. Healing power and cost
 * multiplier come from the army's units, and the price is the health actually restored, converted
 * to money and scaled by the multiplier. Execute recomputes that price for the chosen target and
 * posts it with the heal order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Objects;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_Heal : ArmyActionWithCooldown, IArmyActionWithMovementEffect, IArmyActionWithTargetSelection
{
    public ArmyAction_Heal()
    {
        NearbyArmies = new List<Army>();
    }

    [XmlElement]
    public bool ZeroMovement { get; set; }

    /// <summary>
    /// Shared scratch list of candidate targets, cleared and refilled by each CanExecute or
    /// ListNearbyArmies call, so one call's results do not survive the next.
    /// </summary>
    protected List<Army> NearbyArmies { get; set; }

    /// <summary>
    /// Passes when at least one candidate survives filtering, the army is not in battle, it has
    /// enough action points, the empire can afford to heal at least one candidate, and no failure
    /// flag has been added.
    /// </summary>
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(army, ref failureFlags, parameters))
        {
            return false;
        }

        if (army.IsNaval)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        if ((army.Empire == null))
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        this.NearbyArmies.Clear();

        // Accepts single armies and lists of game entities, skipping list entries that are not
        // armies; any other parameter type fails the whole check.
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i] is Army)
            {
                this.NearbyArmies.Add(parameters[i] as Army);
            }
            else if (parameters[i] is List<IGameEntity>)
            {
                List<IGameEntity> nearbyArmies = parameters[i] as List<IGameEntity>;
                if (nearbyArmies.Count > 0)
                {
                    for (int armyIdx = 0; armyIdx < nearbyArmies.Count; armyIdx++)
                    {
                        Army othersArmy = nearbyArmies[armyIdx] as Army;
                        if (othersArmy != null)
                        {
                            this.NearbyArmies.Add(nearbyArmies[armyIdx] as Army);
                        }
                    }
                }
            }
            else
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
                return false;
            }
        }

        if (!CheckCooldownPrerequisites(army))
        {
            failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
            return false;
        }

        // Filtering removes targets without adding flags, so an empty list at this point returns
        // false with no flag.
        this.FilterNearbyArmies(army, ref failureFlags);
        if (this.NearbyArmies.Count > 0)
        {
            if (army.IsInEncounter)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
                return false;
            }
            if (!CheckActionPointsPrerequisites(army))
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
                return false;
            }

            // Stops at the first candidate the treasury can pay for; candidates whose cost cannot
            // be computed are skipped.
            bool canAfford = false;
            foreach (Army nearbyArmy in this.NearbyArmies)
            {
                ConstructionCost[] healingCosts = this.ComputeHealingCosts(army, nearbyArmy);
                if (healingCosts != null)
                {
                    canAfford |= army.Empire.GetAgency<DepartmentOfTheTreasury>().CanAfford(healingCosts);
                    if (canAfford)
                    {
                        break;
                    }
                }
            }

            if (!canAfford)
            {
                // AddOnce keeps the flag from being duplicated when the caller reuses the same
                // list.
                failureFlags.AddOnce(ArmyAction.CannotAfford);
                return false;
            }

            return failureFlags.Count == 0;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null when either army is missing or no healing power can be read from the healing
    /// army; CanExecute then treats that candidate as not affordable.
    /// </summary>
    public ConstructionCost[] ComputeHealingCosts(Army army, Army nearbyArmy)
    {
        if (army == null || nearbyArmy == null)
        {
            return null;
        }

        float healingPower, healingCostMultiplier;
        if (this.GetHealingProperties(army, out healingPower, out healingCostMultiplier))
        {
            return this.ComputeHealingCosts(army, nearbyArmy, healingPower, healingCostMultiplier);
        }

        return null;
    }

    /// <summary>
    /// Sums the health each of the target's units would gain, capped at its maximum health, then
    /// converts that amount of health into empire money and multiplies it by healingCostMultiplier.
    /// </summary>
    public ConstructionCost[] ComputeHealingCosts(Army army, Army nearbyArmy, float healingPower, float healingCostMultiplier)
    {
        if (army == null || nearbyArmy == null)
        {
            return null;
        }
        float totalHeal = 0f;
        foreach (Unit unit in nearbyArmy.Units)
        {
            float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
            float health = unit.GetPropertyValue(SimulationProperties.Health);

            // Example: maximum 100, health 70 and power 0.5 give min(100, 70 + 50) = 100, a gain
            // of 30; a unit already at 100 adds 0.
            float heal = Math.Min(maximumHealth, health + maximumHealth * healingPower);
            totalHeal += (heal - health);
        }

        // The conversion uses the healing army's empire, not the target's.
        float costs = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, SimulationProperties.Health, totalHeal, army.Empire);
        costs = costs * healingCostMultiplier;

        return new ConstructionCost[] { new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, costs, true, false) };
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        Army target = null;

        // Only parameters[0] is read, and only when it is an Army; anything else returns with no
        // order.
        if (parameters != null && parameters.Length > 0 && parameters[0] is Army)
        {
            target = parameters[0] as Army;
        }

        // The shared ArmyAction.FailureFlags list is cleared before the target check, so it is
        // emptied even when nothing is posted.
        ArmyAction.FailureFlags.Clear();
        if (target == null)
        {
            return;
        }

        float healingPower, healingCostMultiplier;
        if (this.GetHealingProperties(army, out healingPower, out healingCostMultiplier))
        {
            // The order is issued in the target's empire with the target's units and the healing
            // power, while the army GUID, action points and cooldown tie it to the healing army.
            OrderHealUnitsThroughArmy order = new OrderHealUnitsThroughArmy(target.Empire.Index, target.Units, healingPower);
            order.ArmyGUID = army.GUID;
            order.ArmyActionName = Name;
            order.NumberOfActionPointsToSpend = GetCostInActionPoints();
            order.ArmyActionCooldownDuration = ComputeCooldownDuration(army);
            // Costs are recomputed here instead of reused from CanExecute, so they match the
            // target's health at posting time.
            order.Costs = ComputeHealingCosts(army, target, healingPower, healingCostMultiplier);

            Diagnostics.Assert(playerController != null);
            playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
        }
    }

    /// <summary>
    /// Appends the filtered neighbours to targets without clearing it first.
    /// </summary>
    public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
    {
        this.ListNearbyArmies(army);
        if (this.NearbyArmies.Count == 0)
        {
            return;
        }

        this.FilterNearbyArmies(army, ref failureFlags);
        for (int i = 0; i < this.NearbyArmies.Count; i++)
        {
            targets.Add(this.NearbyArmies[i]);
        }
    }

    /// <summary>
    /// Rebuilds NearbyArmies from the armies on tiles adjacent to the army and returns how many it
    /// found; with no game service or game it returns 0 and leaves the list empty.
    /// </summary>
    public int ListNearbyArmies(Army army)
    {
        if (army == null)
        {
            throw new ArgumentNullException("army");
        }

        this.NearbyArmies.Clear();
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            return 0;
        }

        Game game = (gameService.Game as Game);
        if (game == null)
        {
            return 0;
        }
        IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Diagnostics.Assert(worldPositionService != null);

        List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
        for (int i = 0; i < neighbours.Count; i++)
        {
            Army nearbyArmy = worldPositionService.GetArmyAtPosition(neighbours[i]);
            if (nearbyArmy == null)
            {
                continue;
            }
            // Without a pathfinding service every adjacent army is kept. With one, only armies
            // reachable in a single step are kept, with the step test ignoring other armies,
            // foreign districts, diplomacy, fog of war and points of interest.
            if (pathfindingService != null)
            {
                bool isTransitionPassable = pathfindingService.IsTransitionPassable(army.WorldPosition, nearbyArmy.WorldPosition, army, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI, null);
                if (!isTransitionPassable)
                {
                    continue;
                }
            }
            this.NearbyArmies.Add(nearbyArmy);
        }
        return this.NearbyArmies.Count;
    }

    /// <summary>
    /// Defaults are power 0 and multiplier 1. The per-unit search runs only when the army's own
    /// simulation object has no HealingPower property: the first unit with HealingPower supplies
    /// the power, plus that same unit's multiplier if it has one.
    /// </summary>
    private bool GetHealingProperties(Army army, out float healingPower, out float healingCostMultiplier)
    {
        healingPower = 0f;
        healingCostMultiplier = 1f;
        SimulationProperty healingPowerSimProp = army.SimulationObject.GetProperty(SimulationProperties.HealingPower);
        SimulationProperty healingCostMultiplierSimProp = army.SimulationObject.GetProperty(SimulationProperties.HealingCostMultiplier);
        if (healingPowerSimProp == null)
        {
            foreach (Unit unit in army.Units)
            {
                healingPowerSimProp = unit.SimulationObject.GetProperty(SimulationProperties.HealingPower);
                healingCostMultiplierSimProp = unit.SimulationObject.GetProperty(SimulationProperties.HealingCostMultiplier);
                if (healingPowerSimProp != null)
                {
                    healingPower = healingPowerSimProp.Value;
                    if (healingCostMultiplierSimProp != null)
                    {
                        healingCostMultiplier = healingCostMultiplierSimProp.Value;
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt never shifts an entry not yet visited. An army is
    /// dropped when the entity repository no longer holds it, when it is privateers, when its
    /// empire is foreign and not a friend, or when its health is at or above its maximum.
    /// </summary>
    private void FilterNearbyArmies(Army army, ref List<StaticString> failureFlags)
    {
        IGameEntityRepositoryService repositoryService = null;
        DepartmentOfForeignAffairs doforeign = army.Empire.GetAgency<DepartmentOfForeignAffairs>();

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game != null)
        {
            repositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        }

        for (int idArmy = this.NearbyArmies.Count - 1; idArmy >= 0; idArmy--)
        {
            Army tmpArmy = this.NearbyArmies[idArmy];
            // When the repository service is unavailable this test is skipped and every army
            // passes it.
            if (repositoryService != null && !repositoryService.Contains(tmpArmy.GUID))
            {
                this.NearbyArmies.RemoveAt(idArmy);
                continue;
            }

            if (tmpArmy.IsPrivateers)
            {
                this.NearbyArmies.RemoveAt(idArmy);
                continue;
            }

            if (tmpArmy.Empire.Index != army.Empire.Index && !doforeign.IsFriend(tmpArmy.Empire))
            {
                this.NearbyArmies.RemoveAt(idArmy);
                continue;
            }

            float maxHealth = tmpArmy.GetPropertyValue(SimulationProperties.MaximumHealth);
            float curHealth = tmpArmy.GetPropertyValue(SimulationProperties.Health);
            if (curHealth >= maxHealth)
            {
                this.NearbyArmies.RemoveAt(idArmy);
            }
        }
    }

}
