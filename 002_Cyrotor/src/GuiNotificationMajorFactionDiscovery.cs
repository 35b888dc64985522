/*
 * Builds the greeting notification for the discovery of another major empire, reusing the
 * diplomatic interaction panel. The constructor reads a technology name from the runtime registry
 * and saves the auto-popup setting. LoadEvent can then silence the popup on turn 0 when the
 * player's empire has already researched that technology, and restore the setting on any other
 * load.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

public class GuiNotificationMajorFactionDiscovery : GuiNotificationDiplomaticInteraction
{
	private bool autoShowSetting;

	private StaticString technologyDefinitionDrakkenVisionDuringFirstTurn;

	public GuiNotificationMajorFactionDiscovery()
	{
		technologyDefinitionDrakkenVisionDuringFirstTurn = Runtime.Registry.GetValue<string>("Gameplay/FactionTrait/Drakkens/TechnologyDefinitionDrakkenVisionDuringFirstTurn");
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMajorFactionDiscovery;
		// Kept apart because LoadEvent overwrites autoshow; without this copy a turn-0 silence
		// would carry over to later loads.
		autoShowSetting = autoshow;
		base.GuiNotificationPanelType = typeof(NotificationPanelDiplomaticInteraction);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		// The first placeholder gets the discovered empire's colored name and faction as seen from
		// the player's empire.
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), OtherGuiEmpire.GetColorizedLocalizedNameAndFaction(PlayerEmpire, false));
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		EventMajorFactionDiscovery eventMajorFactionDiscovery = notification as EventMajorFactionDiscovery;
		if (eventMajorFactionDiscovery == null || eventMajorFactionDiscovery.DiscoveredEmpire == null || eventMajorFactionDiscovery.Empire == null)
		{
			return false;
		}
		OtherGuiEmpire = new GuiEmpire(eventMajorFactionDiscovery.DiscoveredEmpire);
		DepartmentOfScience agency = PlayerEmpire.GetAgency<DepartmentOfScience>();
		Diagnostics.Assert(agency != null);
		if (this.Game.Turn == 0 && agency.GetTechnologyState(technologyDefinitionDrakkenVisionDuringFirstTurn) == DepartmentOfScience.ConstructibleElement.State.Researched)
		{
			autoshow = false;
		}
		else
		{
			autoshow = autoShowSetting;
		}
		return base.LoadEvent(notification);
	}

	public override string GetSpecificLocalizationKey()
	{
		return "Greetings";
	}
}
