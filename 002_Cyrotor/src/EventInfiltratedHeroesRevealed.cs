/*
 * Game event listing spy unit GUIDs in an infiltrated city and how many spies to reveal. The
 * constructor resolves the city's owner through the game entity repository, so RevealedEmpire is
 * fixed when the event is built.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventInfiltratedHeroesRevealed : GameEvent
{
	public EventInfiltratedHeroesRevealed(Cyrotor.Unity.Game.Empire empire, GameEntityGUID cityInfiltratedByMe, GameEntityGUID[] unitGUIDs, int numberOfSpiesToReveal) : base(empire, EventInfiltratedHeroesRevealed.Name, new object[0])
	{
		this.UnitGUIDs = unitGUIDs;
		this.CityInfiltratedByMe = cityInfiltratedByMe;
		// The repository is fetched through the global game service each time an event is
		// constructed.
		IGameEntityRepositoryService service = Services.GetService<IGameService>().Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		// If the GUID is unknown or the entity is not a City, RevealedEmpire stays null.
		if (service.TryGetValue(this.CityInfiltratedByMe, out gameEntity))
		{
			City city = gameEntity as City;
			if (city != null)
			{
				this.RevealedEmpire = city.Empire;
			}
		}
		this.NumberOfSpiesToReveal = numberOfSpiesToReveal;
	}

	public static new StaticString Name = "EventInfiltratedHeroesRevealed";

	public GameEntityGUID CityInfiltratedByMe { get; private set; }

	public int NumberOfSpiesToReveal { get; private set; }

	public Empire RevealedEmpire { get; private set; }

	public GameEntityGUID[] UnitGUIDs { get; private set; }
}
