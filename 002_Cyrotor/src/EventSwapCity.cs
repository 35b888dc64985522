/*
 * Game event carrying a city, the empire indices of its old and new owner, and whether the swap
 * counts as an act of aggression. The indices are stored as given, and nothing checks that they
 * differ or are in range.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class EventSwapCity : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSwapCity";

	public City City { get; private set; }
	public int OldOwnerEmpireIndex { get; private set; }
	public int NewOwnerEmpireIndex { get; private set; }
	public bool IsAnActOfAggression { get; private set; }

	public EventSwapCity(Cyrotor.Unity.Game.Empire empire, City city, int oldOwnerEmpireIndex, int newOwnerEmpireIndex, bool isAnActOfAggression)
		: base(empire, EventSwapCity.Name, new object[0])
	{
		this.City = city;
		this.OldOwnerEmpireIndex = oldOwnerEmpireIndex;
		this.NewOwnerEmpireIndex = newOwnerEmpireIndex;
		this.IsAnActOfAggression = isAnActOfAggression;
	}
}
