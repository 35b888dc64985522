/*
 * Notification for a destroyed regional building, accepted only when the event names a destroyer;
 * its description names the building and the destroying empire. Construction reads the auto-popup
 * setting, sets medium priority and the panel type, and gets the entity repository from the
 * running game, asserting that both services exist. LoadEvent must succeed before
 * FormatDescription can read the event back through RaisedEvent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationRegionalBuildingDestroyed : GuiNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public GuiNotificationRegionalBuildingDestroyed()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationRegionalBuildingDestroyed;
		base.Priority = GuiNotification.GuiNotificationPriority.Medium;
		base.GuiNotificationPanelType = typeof(NotificationPanelRegionalBuildingDestroyed);
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventRegionalBuildingDestroyed eventRegionalBuildingDestroyed = base.RaisedEvent as EventRegionalBuildingDestroyed;
		if (eventRegionalBuildingDestroyed != null)
		{
			GuiEmpire guiEmpire = new GuiEmpire(eventRegionalBuildingDestroyed.Destroyer);
			GuiElement guiElement;
			// The building name is used as a GuiElement key. When no element matches, the
			// description falls back to the base format instead of showing the raw name.
			if (guiService.GuiPanelHelper.TryGetGuiElement(eventRegionalBuildingDestroyed.BuildingName, out guiElement))
			{
				// {0} receives the localized building title and {1} the destroyer's colored name
				// and faction, computed against the event's own empire.
				return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), AgeLocalizer.Instance.LocalizeString(guiElement.Title), guiEmpire.GetColorizedLocalizedNameAndFaction(eventRegionalBuildingDestroyed.Empire as Empire, false));
			}
		}
		return base.FormatDescription(baseFormat, guiService);
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		// The type test runs first, so the base load only sees this event type. A missing
		// destroyer rejects the event even after the base has accepted it.
		if (raisedEvent is EventRegionalBuildingDestroyed && base.LoadEvent(raisedEvent))
		{
			EventRegionalBuildingDestroyed eventRegionalBuildingDestroyed = base.RaisedEvent as EventRegionalBuildingDestroyed;
			if (eventRegionalBuildingDestroyed.Destroyer != null)
			{
				return true;
			}
		}
		return false;
	}
}
