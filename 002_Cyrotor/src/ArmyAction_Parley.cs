/*
 * Lets an army parley with villages of minor empires once its empire's science department allows
 * it, by posting an interaction order tagged "Talk" against the village's point of interest.
 * Candidates are collected into the inherited PointsOfInterest list, either from CanExecute's
 * parameters or by ListNearbyVillages in FillTargets. FilterPointOfInterest then prunes them and
 * records why kept villages cannot be targeted. CanExecute succeeds only when a candidate survives
 * and no flag was recorded, while FillTargets offers every survivor. IsConcernedByEvent tells the
 * caller which game events may change the action's availability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class ArmyAction_Parley : ArmyAction_BaseVillage, IArmyActionWithTargetSelection
{
    /// <summary>
    /// Flag added when a village has already been visited by the army's empire or is pacified.
    /// </summary>
    public static readonly StaticString VillageAlreadyVisited = "ArmyActionVillageAlreadyVisited";

    public static readonly StaticString OneVillageOrManyDestroyed = "OneVillageOrManyDestroyed";

    public static readonly StaticString OneVillageOrManyLocked = "OneVillageOrManyLocked";

    private static readonly StaticString ActionMouseCursorKey = "HasArmyAction_Parley";

    /// <summary>
    /// Checks the empire and its parley permission first, rebuilds the candidate list, filters it,
    /// and only then checks battle, naval state and action points.
    /// </summary>
    public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
    {
        if (!base.CanExecute(army, ref failureFlags, parameters))
        {
            return false;
        }

        if ((army.Empire == null))
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        var scienceAgency = army.Empire.GetAgency<DepartmentOfScience>();
        if (!scienceAgency.CanParley())
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }

        PointsOfInterest.Clear();
        // Villages are reduced to their points of interest. An empty entity list fails at once,
        // list entries that are not points of interest are skipped, and other parameter types are
        // ignored.
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i] is Village)
            {
                this.PointsOfInterest.Add((parameters[i] as Village).PointOfInterest);
            }
            else if (parameters[i] is PointOfInterest)
            {
                this.PointsOfInterest.Add(parameters[i] as PointOfInterest);
            }
            else if (parameters[i] is List<IGameEntity>)
            {
                List<IGameEntity> pois = parameters[i] as List<IGameEntity>;
                if (pois.Count == 0)
                {
                    failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
                    return false;
                }

                for (int poiIdx = 0; poiIdx < pois.Count; poiIdx++)
                {
                    PointOfInterest tmpPOI = pois[poiIdx] as PointOfInterest;
                    if (tmpPOI != null)
                    {
                        this.PointsOfInterest.Add(pois[poiIdx] as PointOfInterest);
                    }
                }
            }
        }

        this.FilterPointOfInterest(army, ref failureFlags);
        // When filtering leaves nothing, the else branch adds NoCanDoWhileHidden next to any
        // reasons filtering recorded.
        if (PointsOfInterest.Count > 0)
        {
            if (army.IsInEncounter)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
                return false;
            }
            if (army.IsNaval)
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
                return false;
            }
            if (!CheckActionPointsPrerequisites(army))
            {
                failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
                return false;
            }

            // Any flag from filtering, such as one for a locked or converted village that was kept
            // in the list, makes the result false.
            return failureFlags.Count == 0;
        }
        else
        {
            failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
            return false;
        }
    }

    public override StaticString MouseCursorKey()
    {
        return ArmyAction_Parley.ActionMouseCursorKey;
    }

    /// <summary>
    /// True only when the base class allows a later execution and the science department exists and
    /// allows parleys; unlike CanExecute, a missing department yields false here.
    /// </summary>
    public override bool MayExecuteSomewhereLater(Army army)
    {
        var scienceAgency = army.Empire.GetAgency<DepartmentOfScience>();
        bool canDoAction = (scienceAgency != null) && scienceAgency.CanParley();
        if (base.MayExecuteSomewhereLater(army))
        {
            if (canDoAction)
            {
                return true;
            }
        }

        return false;
    }

    public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
    {
        ticket = null;
        PointOfInterest pointOfInterest = null;

        // A point of interest is used as given and a village is reduced to its point of interest;
        // only parameters[0] is read.
        if (parameters != null && parameters.Length > 0 && parameters[0] is PointOfInterest)
        {
            pointOfInterest = parameters[0] as PointOfInterest;
        }
        else if (parameters != null && parameters.Length > 0 && parameters[0] is Village)
        {
            pointOfInterest = (parameters[0] as Village).PointOfInterest;
        }

        // The shared failure list is cleared even when no target is found.
        ArmyAction.FailureFlags.Clear();
        if (pointOfInterest == null)
        {
            return;
        }

        // The order names the action, the army's current position and the target's GUID, and
        // carries the action point cost so the points are spent with the interaction.
        OrderInteractWith order = new OrderInteractWith(army.Empire.Index, army.GUID, (string)Name);
        order.WorldPosition = army.WorldPosition;
        order.Tags.AddTag("Talk");
        order.TargetGUID = pointOfInterest.GUID;
        order.ArmyActionName = Name;
        order.NumberOfActionPointsToSpend = GetCostInActionPoints();

        Diagnostics.Assert(playerController != null);
        playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
    }

    /// <summary>
    /// Appends every filtered candidate, including those kept with a failure reason, to targets
    /// without clearing it first.
    /// </summary>
    public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
    {
        ListNearbyVillages(army);
        if (PointsOfInterest.Count == 0)
        {
            return;
        }

        this.FilterPointOfInterest(army, ref failureFlags);
        for (int i = 0; i < PointsOfInterest.Count; i++)
        {
            targets.Add(PointsOfInterest[i]);
        }
    }

    /// <summary>
    /// Order matters here. Finishing the named technology in the army's own empire counts before
    /// the parley permission is checked, while an interaction completed by this army counts only
    /// once parleys are allowed. Any other event goes to the base class.
    /// </summary>
    public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
    {
        if (army == null || army.Empire == null)
        {
            return false;
        }

        EventTechnologyEnded eventTechnologyEnded = gameEvent as EventTechnologyEnded;
        if (eventTechnologyEnded != null && eventTechnologyEnded.Empire == army.Empire)
        {
            TechnologyDefinition techDef = eventTechnologyEnded.ConstructibleElement as TechnologyDefinition;
            if (techDef.Name == "TechnologyDefinitionMapActionParley")
            {
                return true;
            }
        }

        var scienceAgency = army.Empire.GetAgency<DepartmentOfScience>();
        if (!scienceAgency.CanParley())
        {
            return false;
        }

        EventInteractionComplete eventInteractionComplete = gameEvent as EventInteractionComplete;
        if (eventInteractionComplete != null && eventInteractionComplete.InstigatorGUID == army.GUID)
        {
            return true;
        }

        return base.IsConcernedByEvent(gameEvent, army);
    }

    /// <summary>
    /// Walks PointsOfInterest backwards so RemoveAt never shifts an unvisited entry. Every continue
    /// keeps the entry and reaching the bottom of the loop removes it, so an entry survives only
    /// when a village is found and an early branch fires; flags record why a kept village cannot be
    /// parleyed with. Nothing is filtered when the game service or game is missing.
    /// </summary>
    private void FilterPointOfInterest(Army army, ref List<StaticString> failureFlags)
    {
        IGameService gameService = Services.GetService<IGameService>();

        if (gameService == null)
        {
            return;
        }

        Game game = (gameService.Game as Game);
        if (game == null)
        {
            return;
        }

        IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
        Cyrotor.Diagnostics.Assert(questManagementService != null);

        IWorldPositionningService worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Cyrotor.Diagnostics.Assert(worldPositionService != null);
        IQuestRepositoryService questRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();
        Cyrotor.Diagnostics.Assert(questManagementService != null);
        Region region = null;
        Village village = null;
        BarbarianCouncil tmpBarbarianCouncil = null;
        for (int poiIdx = PointsOfInterest.Count - 1; poiIdx >= 0; --poiIdx)
        {
            if (PointsOfInterest[poiIdx] == null)
            {
                PointsOfInterest.RemoveAt(poiIdx);
                continue;
            }

            // The minor empire's council is looked up only when the region differs from the
            // previous entry's. Entries in a region with no minor empire, or with no village at
            // their position, fall through and are removed.
            if (PointsOfInterest[poiIdx].Region != region)
            {
                tmpBarbarianCouncil = null;
                region = PointsOfInterest[poiIdx].Region;
                if (region.MinorEmpire != null)
                {
                    tmpBarbarianCouncil = region.MinorEmpire.GetAgency<BarbarianCouncil>();
                }
            }

            if (tmpBarbarianCouncil != null)
            {
                village = tmpBarbarianCouncil.GetVillageAt(PointsOfInterest[poiIdx].WorldPosition);
                if (village != null)
                {
                    if (village.PointOfInterest.SimulationObject.Tags.Contains(Village.DissentedVillage))
                    {
                        failureFlags.Add(ArmyAction_BaseVillage.NoCanDoWhileVillageHasBeenDissented);
                        continue;
                    }

                    bool foundQuestToRemove = false;
                    bool castleOrContinentLocked = false;
                    // Only quests whose EmpireBits equal the army's empire bits count. One such
                    // quest whose definition does not set SkipLockedQuestTarget keeps the village
                    // with no flag; quests that do set it mark the village for the quest branch
                    // further down.
                    foreach (QuestMarker marker in questManagementService.GetMarkersByBoundTargetGUID(PointsOfInterest[poiIdx].GUID))
                    {
                        Quest outValue;
                        if (questRepositoryService.TryGetValue(marker.QuestGUID, out outValue) && (outValue.EmpireBits == army.Empire.Bits))
                        {
                            if (!outValue.QuestDefinition.SkipLockedQuestTarget)
                            {
                                castleOrContinentLocked = true;
                                break;
                            }
                            else
                            {
                                foundQuestToRemove = true;
                            }
                        }
                    }

                    if (castleOrContinentLocked)
                    {
                        continue;
                    }

                    // A converted village is kept with a flag unless one of the army empire's
                    // skippable quests targets it.
                    if (village.HasBeenConverted && (!foundQuestToRemove))
                    {
                        failureFlags.Add(ArmyAction_BaseVillage.NoCanDoWhileVillageIsConverted);
                        continue;
                    }

                    if (PointsOfInterest[poiIdx].Interaction.IsLocked(army.Empire.Index, Name))
                    {
                        if (!failureFlags.Contains(ArmyAction_Parley.OneVillageOrManyLocked))
                        {
                            failureFlags.Add(ArmyAction_Parley.OneVillageOrManyLocked);
                        }

                        continue;
                    }
                    
                    // A village whose interaction bits do not include the army's empire and which
                    // is not pacified is kept with no flag.
                    if ((PointsOfInterest[poiIdx].Interaction.Bits & army.Empire.Bits) == 0 && !village.HasBeenPacified)
                    {
                        continue;
                    }
                    
                    // A village targeted by a skippable quest of the army's empire is kept with no
                    // flag, even when its interaction bits include the army's empire.
                    if (foundQuestToRemove)
                    {
                        continue;
                    }

                    // Reaching here means the village's interaction bits include the army's empire
                    // or it is pacified. It is removed, and each flag is added at most once
                    // however many villages reach this point.
                    if (!failureFlags.Contains(ArmyAction_Parley.VillageAlreadyVisited))
                    {
                        failureFlags.Add(ArmyAction_Parley.VillageAlreadyVisited);
                    }

                    if (village.HasBeenPacified && !failureFlags.Contains(ArmyAction_Parley.OneVillageOrManyDestroyed))
                    {
                        failureFlags.Add(ArmyAction_Parley.OneVillageOrManyDestroyed);
                    }
                }
            }
            PointsOfInterest.RemoveAt(poiIdx);
        }
    }
}
