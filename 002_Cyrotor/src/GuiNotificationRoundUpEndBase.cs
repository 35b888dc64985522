/*
 * Shared base for round-up-end notifications. An event is accepted only when its targeted city
 * still resolves to a City in the game's entity repository, and the description formats in that
 * city's localized name. Both methods look the city up again from the repository instead of
 * storing it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class GuiNotificationRoundUpEndBase : GuiNotification
{
	public override bool LoadEvent(Event notification)
	{
		EventRoundUpEndBase eventRoundUpEndBase = notification as EventRoundUpEndBase;
		if (eventRoundUpEndBase != null && base.LoadEvent(notification))
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			// If the GUID no longer resolves, or resolves to something other than a City, the
			// notification is rejected.
			if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndBase.TargetedCity, out gameEntity))
			{
				City city = gameEntity as City;
				if (city != null)
				{
					return base.LoadEvent(notification);
				}
			}
		}
		return false;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		EventRoundUpEndBase eventRoundUpEndBase = base.RaisedEvent as EventRoundUpEndBase;
		if (eventRoundUpEndBase != null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndBase.TargetedCity, out gameEntity))
			{
				City city = gameEntity as City;
				if (city != null)
				{
					// {0} in the localized format receives the city's localized name. Any failed
					// lookup falls back to the base description.
					return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), city.LocalizedName);
				}
			}
		}
		return base.FormatDescription(baseFormat, guiService);
	}
}
