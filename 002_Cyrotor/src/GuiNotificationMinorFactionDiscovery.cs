/*
 * Announces that an empire discovered a minor faction and stores that faction so the title and
 * description can carry its localized name. The popup is silenced when the load happens on turn 0
 * and the discovering empire has already researched the technology named by a registry entry. Any
 * other load restores the auto-popup setting saved in the constructor.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;

public class GuiNotificationMinorFactionDiscovery : GuiNotification
{
	private bool autoShowSetting;

	private Cyrotor.StaticString technologyDefinitionDrakkenVisionDuringFirstTurn;

	public override string Title
	{
		get
		{
			// When no GUI element matches, the title shows a text naming the missing element
			// instead of a localized title.
			if (!base.GuiService.GuiPanelHelper.TryGetGuiElement(GetGuiElementName(), out var guiElement))
			{
				return string.Format("Missing GuiElement {0}", GetGuiElementName());
			}
			return string.Format(AgeLocalizer.Instance.LocalizeString(guiElement.Title), MinorFaction.LocalizedName);
		}
	}

	public MinorFaction MinorFaction { get; private set; }

	public GuiNotificationMinorFactionDiscovery()
	{
		technologyDefinitionDrakkenVisionDuringFirstTurn = Runtime.Registry.GetValue<string>("Gameplay/FactionTrait/Drakkens/TechnologyDefinitionDrakkenVisionDuringFirstTurn");
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMinorFactionDiscovery;
		autoShowSetting = autoshow;
		base.GuiNotificationPanelType = typeof(NotificationPanelMinorFactionDiscovery);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), MinorFaction.LocalizedName);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventMinorFactionDiscovery)
		{
			EventMinorFactionDiscovery eventMinorFactionDiscovery = notification as EventMinorFactionDiscovery;
			if (eventMinorFactionDiscovery != null)
			{
				IGameService service = Services.GetService<IGameService>();
				// Without a game service, a Game instance, a faction or an empire, the event is
				// rejected before anything on the notification changes.
				if (service == null || !(service.Game is Game) || eventMinorFactionDiscovery.MinorFaction == null || eventMinorFactionDiscovery.Empire == null)
				{
					return false;
				}
				Game game = service.Game as Game;
				DepartmentOfScience agency = eventMinorFactionDiscovery.Empire.GetAgency<DepartmentOfScience>();
				Cyrotor.Diagnostics.Assert(agency != null);
				if (agency == null)
				{
					return false;
				}
				if (game.Turn == 0 && agency.GetTechnologyState(technologyDefinitionDrakkenVisionDuringFirstTurn) == DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					autoshow = false;
				}
				else
				{
					autoshow = autoShowSetting;
				}
				// Set before the base loader runs, so Title and FormatDescription already have the
				// faction, even if the base loader then rejects the event.
				MinorFaction = eventMinorFactionDiscovery.MinorFaction;
			}
			return base.LoadEvent(notification);
		}
		return false;
	}
}
