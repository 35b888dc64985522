using Cyrotor;

/// <summary>
/// The research of a major empire's AI. Its choices are weighed by the modifiers of the research
/// group of the empire's context, which the other layers boost: one modifier for each research
/// weight of the empire's AMAS (the population classes' growth, industry, science, money and
/// prestige), plus the layers' own.
/// </summary>
public class AILayer_Research : AILayer
{
	/// <summary>
	/// The modifiers of the research weights, named after the AMAS agents that give them, in the
	/// order of the population classes (AILayer_Population.PopulationResource).
	/// </summary>
	public static readonly StaticString[] AmasResearchWeightsModifierNames = AILayer_AmasEmpire.ResearchAgentNames;

	public AILayer_Research()
	{
	}

	/// <summary>
	/// The group of the empire's context that holds the research modifiers.
	/// </summary>
	public StaticString GetResearchContextGroupName()
	{
		return AILayer_Strategy.ResearchParameterModifier;
	}
}
