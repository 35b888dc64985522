/*
 * Game event for a captured hero, identified by GUID, together with the jailer's empire index.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventHeroCaptured : GameEvent
{
	public EventHeroCaptured(Cyrotor.Unity.Game.Empire empire, GameEntityGUID heroGuid, int jailerEmpireIndex) : base(empire, EventHeroCaptured.Name, new object[0])
	{
		this.HeroGuid = heroGuid;
		this.JailerEmpireIndex = jailerEmpireIndex;
	}

	public static new StaticString Name = "EventHeroCaptured";

	public GameEntityGUID HeroGuid { get; private set; }

	/// <summary>
	/// Publicly settable, unlike HeroGuid, so the index can change after construction.
	/// </summary>
	public int JailerEmpireIndex { get; set; }
}
