/*
 * Reuses the turn-count definition's expression element and token parsing under its own XML name,
 * and points the definition at the settler agent type.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System.Xml.Serialization;
 
[XmlType("PopulationReferenceTurnCountForSettlerAgent"), XmlRoot("PopulationReferenceTurnCountForSettlerAgent")]
public class PopulationReferenceTurnCountForSettlerAgentDefinition : PopulationReferenceTurnCountAgentDefinition
{
	public PopulationReferenceTurnCountForSettlerAgentDefinition()
	{
		base.AssemblyQualifiedName = "PopulationReferenceTurnCountForSettlerAgent, Assembly-CSharp";
	}
}
