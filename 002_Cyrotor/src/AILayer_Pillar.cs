/// <summary>
/// The pillars of a city's AI, registered on each AIEntity_City. It registers no
/// pass of its own yet, so it adds nothing to the turn of its entity.
/// </summary>
public class AILayer_Pillar : AILayer
{
	public AILayer_Pillar()
	{
	}
}
