using Cyrotor;

/// <summary>
/// The population of a city's AI: the city's workers are shared between its population classes
/// (food, industry, science, dust, influence), each held in a property of the city.
/// </summary>
public class AILayer_Population : AILayer
{
	/// <summary>
	/// The city properties of the population classes, in the order of the research weights
	/// (AILayer_Research.AmasResearchWeightsModifierNames).
	/// </summary>
	public static readonly StaticString[] PopulationResource = AILayer_AmasEmpire.PopulationPropertyNames;

	public AILayer_Population()
	{
	}
}
