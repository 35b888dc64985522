/// <summary>
/// The encounters of a minor, lesser or naval empire's AI, registered on its entity. It registers no
/// pass of its own yet, so it adds nothing to the turn of its entity.
/// </summary>
public class AILayer_Encounter : AILayer
{
	public AILayer_Encounter()
	{
	}
}
