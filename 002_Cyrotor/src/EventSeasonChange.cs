/// <summary>
/// Game event carrying a Season, whether this is the season's initialization, and a ShowingEnd
/// flag; unlike most events, the empire is the third argument.
/// </summary>
public class EventSeasonChange : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSeasonChange";
	public Season Season { get; private set; }
	public bool IsSeasonInitialization { get; private set; }

	public bool ShowingEnd { get; private set; }


	public EventSeasonChange(Season season, bool isSeasonInitialization, Empire empire, bool ShowingEnd = false)
		: base(empire, EventSeasonChange.Name, new object[0])
	{
		this.Season = season;
		this.IsSeasonInitialization = isSeasonInitialization;
		// The parameter shares the property's name, so this. is needed to assign the property
		// rather than the parameter.
		this.ShowingEnd = ShowingEnd;
	}
}
