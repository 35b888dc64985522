/*
 * Hero event that adds a silent flag to the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroLevelUp : EventHeroBase
{
	public EventHeroLevelUp(Cyrotor.Unity.Game.Empire empire, Unit unit, bool silent) : base(empire, unit, EventHeroLevelUp.Name)
	{
		// Required argument here, unlike the defaulted flag on EventFacilityRevealed.
		this.Silent = silent;
	}

	public static new StaticString Name = "EventHeroLevelUp";

	public bool Silent { get; private set; }
}
