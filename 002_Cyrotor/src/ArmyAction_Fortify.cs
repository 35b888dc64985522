/*
 * Lets an army fortify a city tile of its own or a friendly empire by posting an order that buys
 * and activates the "BoosterFortify" booster on that city through the army. CanExecute runs the
 * base checks, then the army-level conditions and the cooldown, then finds the city with
 * GetCityToFortify, and checks action points last. Execute runs the same city lookup again and
 * posts only when it finds a city with no failure flags. The order carries the army's GUID, the
 * action name, the action point cost and the computed cooldown along with the booster.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class ArmyAction_Fortify : ArmyActionWithCooldown, IArmyActionWithMovementEffect
{
    /// <summary>
    /// Failure flag added when the army does not stand on a city district tile.
    /// </summary>
    public static readonly StaticString NoCanDoWhileNotOnDistrictTypeExtension = "ArmyActionNotOnDistrictTypeExtension";

    /// <summary>
    /// Bound to an XML attribute, so its value comes from the serialized action definition.
    /// </summary>
    [XmlAttribute]
    public int Duration { get; set; }

    [XmlElement]
    public bool ZeroMovement { get; set; }

    /// <summary>
    /// Each check returns at its first failure, so this method adds at most one flag of its own;
    /// several unrelated conditions share the NoCanDoWhileHidden flag.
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

        // Fortify takes no target, so any parameter at all is rejected.
        if ((parameters != null) && (parameters.Length > 0))
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        if (army.IsInEncounter)
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
            return false;
        }

        if (!CheckCooldownPrerequisites(army))
        {
            failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
            return false;
        }

        // A null city can come back with no flag added, for example on a foreign city whose empire
        // is not a friend, so a false result may leave failureFlags unchanged.
        City cityToFortify = GetCityToFortify(army, ref failureFlags);
        if (cityToFortify != null)
        {
            // Action points are checked only after a city is found, so a lack of points is
            // reported only for an army already on a valid city tile.
            if (!CheckActionPointsPrerequisites(army))
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
                return false;
            }
            return true;
        }
        return false;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        // A fresh local list is used because Execute receives no caller flags; any flag from the
        // lookup blocks the order.
        List<StaticString> failurFlags = new List<StaticString>();
        City cityToFortify = GetCityToFortify(army, ref failurFlags);
        if (cityToFortify != null && failurFlags.Count == 0)
        {
            string symbolicName = "BoosterFortify";
            BoosterDefinition boosterDefinition;
            // When the database or the "BoosterFortify" definition is missing, nothing is posted
            // and ticket stays null, with no flag or error reported.
            var database = Cyrotor.Unity.Framework.Databases.GetDatabase<BoosterDefinition>(false);
            if(database != null && database.TryGetValue(symbolicName, out boosterDefinition))
            {
                OrderBuyoutAndActivateBoosterThroughArmy.BoosterDeclaration boosterDeclaration = new OrderBuyoutAndActivateBoosterThroughArmy.BoosterDeclaration(symbolicName, 0);
                // The buyer is the army's empire while the host is the city's owning empire and
                // GUID; these differ when fortifying a friend's city.
                OrderBuyoutAndActivateBoosterThroughArmy orderBuyoutAndActivateBoosterThroughArmy = new OrderBuyoutAndActivateBoosterThroughArmy(army.Empire.Index, cityToFortify.Empire.Index, cityToFortify.GUID, new OrderBuyoutAndActivateBoosterThroughArmy.BoosterDeclaration[] { boosterDeclaration });
                orderBuyoutAndActivateBoosterThroughArmy.ArmyGUID = army.GUID;
                orderBuyoutAndActivateBoosterThroughArmy.ArmyActionName = Name;
                orderBuyoutAndActivateBoosterThroughArmy.NumberOfActionPointsToSpend = GetCostInActionPoints();
                orderBuyoutAndActivateBoosterThroughArmy.ArmyActionCooldownDuration = ComputeCooldownDuration(army);
                Diagnostics.Assert(playerController != null);
                playerController.PostOrder(orderBuyoutAndActivateBoosterThroughArmy, out ticket, ticketRaisedEventHandler);
            }
        }
    }

    /// <summary>
    /// Returns the city only when every lookup succeeds: the game and world positioning service
    /// exist, the army's tile has a district, that district has a city with an owner, the district
    /// is a city tile, and the owner is the army's own empire or a friend. Every failure returns
    /// null; the missing-game and diplomacy cases add no flag.
    /// </summary>
    private City GetCityToFortify(Army army, ref List<StaticString> failureFlags)
    {
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null && gameService.Game != null)
        {
            IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
            if (worldPositionService == null)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
                return null;
            }

            District district = worldPositionService.GetDistrict(army.WorldPosition);
            if (district == null)
            {
                failureFlags.Add(NoCanDoWhileNotOnDistrictTypeExtension);
                return null;
            }
            if (district.City == null || district.City.Empire == null)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
                return null;
            }

            if (!District.IsACityTile(district))
            {
                failureFlags.Add(NoCanDoWhileNotOnDistrictTypeExtension);
                return null;
            }

            // Example: an army of empire 2 on a tile of empire 5's city passes only if empire 2's
            // foreign affairs department counts empire 5 as a friend.
            if (district.City.Empire.Index != army.Empire.Index && !army.Empire.GetAgency<DepartmentOfForeignAffairs>().IsFriend(district.City.Empire))
            {
                return null;
            }

            return district.City;
        }
        return null;
    }

    /// <summary>
    /// Searches the units for FortificationPower only when the army's own simulation object lacks
    /// it, taking the first unit that has it; otherwise returns false with power left at 0.
    /// </summary>
    private bool GetFortificationProperties(Army army, out float fortificationPower)
    {
        fortificationPower = 0f;
        SimulationProperty fortizicationPowerSimProp = army.SimulationObject.GetProperty(SimulationProperties.FortificationPower);
        if (fortizicationPowerSimProp == null)
        {
            foreach (Unit unit in army.Units)
            {
                fortizicationPowerSimProp = unit.SimulationObject.GetProperty(SimulationProperties.FortificationPower);
                if (fortizicationPowerSimProp != null)
                {
                    fortificationPower = fortizicationPowerSimProp.Value;
                    return true;
                }
            }
        }
        return false;
    }
}
