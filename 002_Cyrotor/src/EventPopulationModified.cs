/// <summary>
/// Game event carrying a city together with its population before and after a change, both stored
/// as floats; the base event receives an empty argument array.
/// </summary>
public class EventPopulationModified : Cyrotor.Unity.Event.GameEvent
{
	public City City { get; private set; }
	public float OldPopulation { get; private set; }
	public float NewPopulation { get; private set; }
	public static Cyrotor.StaticString Name = "EventPopulationModified";

	public EventPopulationModified(Cyrotor.Unity.Game.Empire empire, City city, float oldPopulation, float newPopulation)
		: base(empire, EventPopulationModified.Name, new object[0])
	{
		this.City = city;
		this.OldPopulation = oldPopulation;
		this.NewPopulation = newPopulation;
	}
}
