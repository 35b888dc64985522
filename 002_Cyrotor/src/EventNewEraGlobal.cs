/*
 * Game event telling one empire that some empire entered a new era, with the era definition and
 * the era number.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventNewEraGlobal : GameEvent
{
	public EventNewEraGlobal(Cyrotor.Unity.Game.Empire empire, TechnologyEraDefinition technologyEraDefinition, int newEraNumber, Cyrotor.Unity.Game.Empire newEraEmpire) : base(empire, EventNewEraGlobal.Name, new object[0])
	{
		this.TechnologyEraDefinition = technologyEraDefinition;
		this.NewEraNumber = newEraNumber;
		// The receiving empire and NewEraEmpire are separate arguments, so one empire can be told
		// of another's era change.
		this.NewEraEmpire = newEraEmpire;
	}

	public static new StaticString Name = "EventNewEraGlobal";

	public Cyrotor.Unity.Game.Empire NewEraEmpire { get; private set; }

	public int NewEraNumber { get; private set; }

	public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }
}
