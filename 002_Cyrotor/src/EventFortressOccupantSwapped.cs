/*
 * Game event recording a fortress whose occupant changed, with both the new and the previous
 * occupant. Two constructors differ only in what they pass to the base: one passes an empty
 * parameter array, the other forwards the caller's extra parameters.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFortressOccupantSwapped : GameEvent
{
	/// <summary>
	/// A call with exactly four arguments binds here, because C# prefers the non-expanded form over
	/// the params overload.
	/// </summary>
	public EventFortressOccupantSwapped(Cyrotor.Unity.Game.Empire empire, Fortress fortress, Empire newOccupant, Empire oldOccupant) : base(empire, EventFortressOccupantSwapped.Name, new object[0])
	{
		this.Fortress = fortress;
		this.NewOccupant = newOccupant;
		this.OldOccupant = oldOccupant;
	}

	/// <summary>
	/// Forwards the params array to the base; it sets the same three properties as the other
	/// overload.
	/// </summary>
	public EventFortressOccupantSwapped(Cyrotor.Unity.Game.Empire empire, Fortress fortress, Empire newOccupant, Empire oldOccupant, params object[] parameters) : base(empire, EventFortressOccupantSwapped.Name, parameters)
	{
		this.Fortress = fortress;
		this.NewOccupant = newOccupant;
		this.OldOccupant = oldOccupant;
	}

	public static new StaticString Name = "EventFortressOccupantSwapped";

	public Fortress Fortress { get; private set; }

	public Empire NewOccupant { get; private set; }

	public Empire OldOccupant { get; set; }
}
