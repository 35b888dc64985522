/*
 * Tooltip data for a spell that also carries an encounter; SpellDefinition reads and writes the
 * inherited Constructible, reading null when it is not a SpellDefinition.
 */
using Cyrotor.Unity.Simulation;

public class SpellDefinitionTooltipData : ConstructibleTooltipData
{
	public SpellDefinitionTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElement, Encounter encounter) : base(empire, context, constructibleElement)
	{
		this.Encounter = encounter;
	}

	public SpellDefinition SpellDefinition
	{
		get
		{
			return this.Constructible as SpellDefinition;
		}
		set
		{
			this.Constructible = value;
		}
	}

	public Encounter Encounter { get; set; }
}
