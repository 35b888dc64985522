/*
 * Base for hero events: it checks the unit and keeps only the unit's GUID, not a reference to the
 * unit.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using System;

public class EventHeroBase : GameEvent
{
	public EventHeroBase(Cyrotor.Unity.Game.Empire empire, Unit unit, StaticString name) : base(empire, name, new object[0])
	{
		// Fails at once on a null unit, since its GUID is read next.
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		this.GameEntityGUID = unit.GUID;
	}

	public GameEntityGUID GameEntityGUID { get; private set; }
}
