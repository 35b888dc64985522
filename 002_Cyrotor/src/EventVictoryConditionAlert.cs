/*
 * Plain Event, with no empire passed to its base, that records a victory condition, its status, an
 * empire and an alert index, and logs a line each time one is constructed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventVictoryConditionAlert : Cyrotor.Unity.Event.Event
{
	public Empire Empire { get; private set; }
	public int Index { get; private set; }
	public VictoryCondition VictoryCondition { get; private set; }
	public MajorEmpire.VictoryConditionStatus VictoryConditionStatus { get; private set; }
	public static Cyrotor.StaticString Name = "EventVictoryConditionAlert";

	public EventVictoryConditionAlert(Cyrotor.Unity.Game.Empire empire, VictoryCondition victoryCondition, MajorEmpire.VictoryConditionStatus victoryConditionStatus, int index)
		: base(EventVictoryConditionAlert.Name, new object[0])
	{
		// The as cast leaves Empire null when the argument is not an Empire.
		this.Empire = empire as Empire;
		this.Index = index;
		this.VictoryCondition = victoryCondition;
		this.VictoryConditionStatus = victoryConditionStatus;
		// With alert index 2 and empire index 1, this logs "raising alert #2 for empire #1";
		// victoryCondition and empire must be non-null.
		Cyrotor.Diagnostics.Log("EventVictoryConditionAlert: '{0}', raising alert #{1} for empire #{2}.", new object[] { victoryCondition.Name, index, empire.Index });
	}
}
