/*
 * Game event carrying a weather preset name as a plain string, fixed at construction; it has the
 * same shape as the ended event and differs only in its static name.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class EventWeatherControlStarted : Cyrotor.Unity.Event.GameEvent
{
	public string PresetName { get; private set; }

	public static Cyrotor.StaticString Name = "EventWeatherControlStarted";

	public EventWeatherControlStarted(Cyrotor.Unity.Game.Empire empire, string presetName)
		: base(empire, EventWeatherControlStarted.Name, new object[0])
	{
		this.PresetName = presetName;
	}
}
