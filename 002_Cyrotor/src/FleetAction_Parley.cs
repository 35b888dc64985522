/*
 * Implements the naval parley action against pirate fortresses. CanExecute gathers candidate
 * points of interest from its parameters into the inherited PointsOfInterest list,
 * FilterPointOfInterest prunes that list and adds failure flags, and the outcome decides whether
 * the action is available. FillTargets reuses the same list for target selection, while Execute
 * resolves one target and posts an interaction order tagged "NavalTalk". CanExecute, FillTargets
 * and the filter all rewrite the shared list, so its contents reflect only the most recent of
 * these calls. Event checks react to the unlocking technology and to interactions this army
 * started.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using Cyrotor.WorldGenerator.QuestGeneration;

[ArmyActionWorldCursor(typeof(ArmyActionTargetSelectionWorldCursor))]
public class FleetAction_Parley : FleetAction_BaseFortress, IArmyActionWithTargetSelection
{
	#region Properties
	public static new readonly StaticString ReadOnlyName = new StaticString("FleetActionParley");
	public static readonly StaticString FortressAlreadyVisited = new StaticString("FortressAlreadyVisited");

	private static readonly StaticString ActionMouseCursorKey = new StaticString("HasFleetAction_Parley");
	#endregion

	#region Functions
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}

		// An army without an empire cannot parley. The generic hidden flag is the failure reason
		// here and for most of the rejections below.
		if (army.Empire == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
		if (!departmentOfScience.CanParley())
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}

		// The list is rebuilt on every call. A fortress contributes its own point of interest, an
		// entity list contributes only its point-of-interest entries, and other parameter types
		// are ignored.
		PointsOfInterest.Clear();
		for (int i = 0; i < parameters.Length; i++)
		{
			if (parameters[i] is Fortress)
			{
				PointsOfInterest.Add((parameters[i] as Fortress).PointOfInterest);
			}
			else if (parameters[i] is PointOfInterest)
			{
				PointsOfInterest.Add(parameters[i] as PointOfInterest);
			}
			else if (parameters[i] is List<IGameEntity>)
			{
				var targetEntities = parameters[i] as List<IGameEntity>;
				// An empty target list fails at once, before any later parameter is read.
				if (targetEntities.Count == 0)
				{
					failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
					return false;
				}

				for (int j = 0; j < targetEntities.Count; j++)
				{
					PointOfInterest pointOfInterest = targetEntities[j] as PointOfInterest;
					if (pointOfInterest != null)
					{
						PointsOfInterest.Add(targetEntities[j] as PointOfInterest);
					}
				}
			}
		}

		// The filter can add flags and still leave entries, so availability also depends on
		// failureFlags being empty below.
		FilterPointOfInterest(army, ref failureFlags);

		if (PointsOfInterest.Count > 0)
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

			// Returns false if any flag was added so far, for example an occupied or locked
			// fortress reported by the filter, even when targets remain.
			return failureFlags.Count == 0;
		}

		failureFlags.Add(ArmyAction.NoCanDoWhileHidden);

		return false;
	}

	public override StaticString MouseCursorKey()
	{
		return ActionMouseCursorKey;
	}

	public override bool MayExecuteSomewhereLater(Army army)
	{
		DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
		// Requires both the base condition and the parley unlock. A missing science department
		// counts as not unlocked.
		bool canParley = departmentOfScience != null && departmentOfScience.CanParley();
		return base.MayExecuteSomewhereLater(army) && canParley;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		PointOfInterest pointOfInterest = null;

		// Only the first parameter is used. Any other type, or no parameters at all, leaves no
		// target, so nothing is posted and ticket stays null.
		if (parameters != null && parameters.Length != 0 && parameters[0] is PointOfInterest)
		{
			pointOfInterest = (parameters[0] as PointOfInterest);
		}
		else if (parameters != null && parameters.Length != 0 && parameters[0] is Fortress)
		{
			pointOfInterest = (parameters[0] as Fortress).PointOfInterest;
		}

		// A facility is redirected to the fortress found at its position through the region's
		// pirate council, so the order targets that fortress's own point of interest.
		if (pointOfInterest != null && pointOfInterest.Type == Fortress.Facility)
		{
			Fortress fortress = pointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>().GetFortressAt(pointOfInterest.WorldPosition);
			if (fortress != null)
			{
				pointOfInterest = fortress.PointOfInterest;
			}
		}

		ArmyAction.FailureFlags.Clear();
		if (pointOfInterest != null)
		{
			// The order carries the action-point cost returned by GetCostInActionPoints, along
			// with the army's position and the target GUID.
			OrderInteractWith order = new OrderInteractWith(army.Empire.Index, army.GUID, Name)
			{
				WorldPosition = army.WorldPosition, 
				TargetGUID = pointOfInterest.GUID, 
				ArmyActionName = Name, 
				NumberOfActionPointsToSpend = GetCostInActionPoints()
			};
			order.Tags.AddTag("NavalTalk");
			Cyrotor.Diagnostics.Assert(playerController!=null);
			playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
		}
	}

	public void FillTargets(Army army, List<IGameEntity> targets, ref List<StaticString> failureFlags)
	{
		// ListNearbyFortresses is expected to fill PointsOfInterest. The filtered list is then
		// copied into targets, so fortresses that were flagged but kept still appear as targets.
		ListNearbyFortresses(army);

		if (PointsOfInterest.Count == 0)
		{
			return;
		}

		FilterPointOfInterest(army, ref failureFlags);

		for (int i = 0; i < PointsOfInterest.Count; i++)
		{
			targets.Add(PointsOfInterest[i]);
		}
	}

	public override bool IsConcernedByEvent(Event gameEvent, Army army)
	{
		// When the tech unlocking is reached.
		if (army == null || army.Empire == null)
			return false;

		var eventTechnologyEnded = gameEvent as EventTechnologyEnded;
		// The unlocking technology is checked before CanParley, so the action is re-evaluated as
		// soon as that technology ends for the army's empire.
		if(eventTechnologyEnded != null && eventTechnologyEnded.Empire == army.Empire)
		{
			var technologyDefinition = (eventTechnologyEnded.ConstructibleElement as TechnologyDefinition);
			if (technologyDefinition.Name == "TechnologyDefinitionMapActionParley")
				return true;
		}

		DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
		if (!departmentOfScience.CanParley())
		{
			return false;
		}

		var interactionCompleted = gameEvent as EventInteractionComplete;
		// An interaction completed by this army concerns the action. Any other event falls back to
		// the base rules.
		if (interactionCompleted != null && interactionCompleted.InstigatorGUID == army.GUID)
		{
			return true;
		}

		return base.IsConcernedByEvent(gameEvent, army);
	}

	/// <summary>
	/// Walks the list backwards so that RemoveAt never shifts an entry not yet visited. An entry is
	/// kept in four cases: the empire has a quest marker on the fortress whose definition does not
	/// skip locked targets; the fortress is occupied by another empire with no contact marker,
	/// which is flagged; its interaction is locked, which is flagged; or it is free and lacks this
	/// empire's interaction bit. Any entry with a contact marker is also kept. Everything else is
	/// removed.
	/// </summary>
	private void FilterPointOfInterest(Army army, ref List<StaticString> failureFlags)
	{
		var gameService = Services.GetService<IGameService>();

		if (gameService == null)
		{
			return;
		}

		var game = gameService.Game as global::Game;

		if (game == null)
		{
			return;
		}

		IQuestManagementService questManagementService = gameService.Game.Services.GetService<IQuestManagementService>();
		Cyrotor.Diagnostics.Assert(!(questManagementService == null));
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Cyrotor.Diagnostics.Assert(!(worldPositionningService == null));
		IQuestRepositoryService questRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();
		Cyrotor.Diagnostics.Assert(!(questManagementService == null));

		Region region = null;
		Fortress fortress = null;
		PirateCouncil pirateCouncil = null;

		for (int i = PointsOfInterest.Count - 1; i >= 0; i--)
		{
			if (PointsOfInterest[i] == null)
			{
				PointsOfInterest.RemoveAt(i);
			}
			else
			{
				// The pirate council is looked up again only when the region differs from the
				// previous entry's, so consecutive entries in one region reuse it.
				if (PointsOfInterest[i].Region != region)
				{
					region = PointsOfInterest[i].Region;
					if (region.NavalEmpire != null)
					{
						pirateCouncil = region.NavalEmpire.GetAgency<PirateCouncil>();
					}
				}
				if (pirateCouncil != null)
				{
					fortress = pirateCouncil.GetFortressAt(PointsOfInterest[i].WorldPosition);

					if (fortress != null)
					{
						Quest quest;
						var markersByBoundTargetGUID = questManagementService.GetMarkersByBoundTargetGUID(fortress.PointOfInterest.GUID);
						bool hasContacted = false;
						bool hasQuest = false;

						// A marker from this empire's quest whose definition skips locked targets
						// counts as contact. The first marker whose definition does not skip them
						// marks an active quest and ends the scan.
						foreach (var marker in markersByBoundTargetGUID)
						{
							if (questRepositoryService.TryGetValue(marker.QuestGUID, out quest) && quest.EmpireBits == army.Empire.Bits)
							{
								if (!quest.QuestDefinition.SkipLockedQuestTarget)
								{
									hasQuest = true;
									break;
								}
								else
									hasContacted = true;
							}
						}

						// A fortress tied to an active quest stays in the list without any flag.
						if (hasQuest)
							continue; // ignore fortress

						// The occupied flag is added even when the occupant is the army's own
						// empire; in that case the entry is also removed.
						if (fortress.IsOccupied && !hasContacted)
						{
							failureFlags.Add(FleetAction_BaseFortress.NoCanDoWhileFortressOccupied);

							if (fortress.Occupant.Index == army.Empire.Index)
							{
								PointsOfInterest.RemoveAt(i);
							}
							continue;
						}

						if (fortress.PointOfInterest.Interaction.IsLocked(army.Empire.Index, Name))
						{
							if (!failureFlags.Contains(FleetAction_BaseFortress.OneFortressOrManyLocked))
							{
								failureFlags.Add(FleetAction_BaseFortress.OneFortressOrManyLocked);
							}
							continue;
						}

						// A free fortress whose interaction bits lack this empire's bit stays as a
						// parley target.
						if ((PointsOfInterest[i].Interaction.Bits & army.Empire.Bits) == 0u && !fortress.IsOccupied)
						{
							continue;
						}

						if (hasContacted)
						{
							continue;
						}

						// Reaching this point means the fortress is free, unlocked and
						// uncontacted, and already carries this empire's bit. It is flagged as
						// visited once and then removed.
						if (!failureFlags.Contains(FleetAction_Parley.FortressAlreadyVisited))
						{
							failureFlags.Add(FleetAction_Parley.FortressAlreadyVisited);
						}
					}
				}
				// This removal is reached by the visited case, and also by entries that have no
				// pirate council or no fortress at their position.
				PointsOfInterest.RemoveAt(i);
			}
		}
	}
	#endregion
}
