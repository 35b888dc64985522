/*
 * Announces that a minor faction can be assimilated. LoadEvent rejects events without a minor
 * faction, and FormatDescription puts that faction's localized name into the text. A click opens
 * the minor faction choice panel when the active player's empire still has a free slot, and the
 * empire screen otherwise.
 */
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiNotificationMinorFactionAssimilable : GuiNotification
{
	public GuiNotificationMinorFactionAssimilable()
	{
		base.GuiNotificationPanelType = typeof(MinorFactionChoiceModalPanel);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		if (base.RaisedEvent is EventMinorFactionAssimilable { MinorFaction: { } minorFaction })
		{
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), minorFaction.LocalizedName);
		}
		return "Invalid faction for assimilation";
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventMinorFactionAssimilable)
		{
			EventMinorFactionAssimilable eventMinorFactionAssimilable = notification as EventMinorFactionAssimilable;
			if (eventMinorFactionAssimilable != null && eventMinorFactionAssimilable.MinorFaction == null)
			{
				return false;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}

	public override void OnItemClick(object itemDataUnused)
	{
		IGameService service = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		// The slot count is a float simulation property, rounded to the nearest integer before the
		// comparison.
		int minorFactionSlotCount = Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.MinorFactionSlotCount));
		ReadOnlyCollection<Faction> assimilatedFactions = empire.GetAgency<DepartmentOfTheInterior>().AssimilatedFactions;
		// For example, 3 slots and 2 assimilated factions open the chooser at slot index 2, the
		// first empty one, with no faction preselected; with 3 of 3 used, the empire screen opens
		// instead.
		if (minorFactionSlotCount > assimilatedFactions.Count)
		{
			MinorFactionChoiceModalPanel guiPanel = base.GuiService.GetGuiPanel<MinorFactionChoiceModalPanel>();
			guiPanel.OriginSlot = assimilatedFactions.Count;
			guiPanel.SelectedMinorFaction = null;
			base.GuiService.Show(typeof(MinorFactionChoiceModalPanel));
		}
		else
		{
			base.GuiService.Show(typeof(GameEmpireScreen));
		}
	}
}
