/*
 * Game event telling an empire it reached a new era, carrying that era's technology definition.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventNewEra : GameEvent
{
	public EventNewEra(Cyrotor.Unity.Game.Empire empire, TechnologyEraDefinition technologyEraDefinition) : base(empire, EventNewEra.Name, new object[0])
	{
		// Only the definition is kept; no era number is stored, unlike EventNewEraGlobal.
		this.TechnologyEraDefinition = technologyEraDefinition;
	}

	public static new StaticString Name = "EventNewEra";

	public TechnologyEraDefinition TechnologyEraDefinition { get; private set; }
}
