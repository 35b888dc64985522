/// <summary>
/// Game event carrying the weather preset name as a plain string rather than a StaticString, set
/// once by the constructor.
/// </summary>
public class EventWeatherControlEnded : Cyrotor.Unity.Event.GameEvent
{
	public string PresetName { get; private set; }
	public static Cyrotor.StaticString Name = "EventWeatherControlEnded";

	public EventWeatherControlEnded(Cyrotor.Unity.Game.Empire empire, string presetName)
		: base(empire, EventWeatherControlEnded.Name, new object[0])
	{
		this.PresetName = presetName;
	}
}
