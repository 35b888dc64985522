/*
 * Mid-priority notification for a captured city. The constructor resolves the entity repository
 * from the running game, and LoadEvent keeps only the city's GUID. FormatDescription looks the
 * city up by that GUID when text is needed and combines its name with the conqueror's. A city no
 * longer in the repository yields empty text.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiNotificationCityCaptured : GuiNotification
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public GuiNotificationCityCaptured()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationCityCaptured;
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		base.GuiNotificationPanelType = typeof(NotificationPanelCityCaptured);
		global::Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		Diagnostics.Assert(service != null);
		// A running game is needed at construction time, because service.Game is dereferenced
		// immediately.
		this.gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(this.gameEntityRepositoryService != null);
	}

	public GameEntityGUID CityGuid { get; private set; }

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventCityCaptured eventCityCaptured = base.RaisedEvent as EventCityCaptured;
		City city = null;
		IGameEntity gameEntity;
		// IsValid guards the lookup, so a notification that never loaded produces an empty
		// description.
		if (this.CityGuid.IsValid && this.gameEntityRepositoryService.TryGetValue(this.CityGuid, out gameEntity))
		{
			city = (gameEntity as City);
		}
		if (city != null && eventCityCaptured != null && eventCityCaptured.Conqueror != null)
		{
			// {0} receives the city's localized name and {1} the conqueror's.
			return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), new object[2] { city.LocalizedName, eventCityCaptured.Conqueror.LocalizedName });
		}
		return string.Empty;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event raisedEvent)
	{
		// base.LoadEvent runs before the Conqueror check, so the tutorial check is evaluated even
		// for events that are later rejected.
		if (raisedEvent is EventCityCaptured && base.LoadEvent(raisedEvent))
		{
			EventCityCaptured eventCityCaptured = raisedEvent as EventCityCaptured;
			if (eventCityCaptured.Conqueror != null)
			{
				this.CityGuid = eventCityCaptured.City.GUID;
				return true;
			}
			return false;
		}
		return false;
	}
}
