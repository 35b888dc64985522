/*
 * Game event telling an empire that a minor faction can be assimilated, carrying that faction.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinorFactionAssimilable : GameEvent
{
	public EventMinorFactionAssimilable(Cyrotor.Unity.Game.Empire empire, MinorFaction minorFaction) : base(empire, EventMinorFactionAssimilable.Name, new object[0])
	{
		// Stored by reference without a null check.
		this.MinorFaction = minorFaction;
	}

	public static new StaticString Name = "EventMinorFactionAssimilable";

	public MinorFaction MinorFaction { get; private set; }
}
