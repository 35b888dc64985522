/*
 * Holds the XML definition for the turn-count agent. The IdealNumberOfTurnToReachNextPopulation
 * element contains an expression string, and the setter converts it to interpreter tokens once at
 * load, so the agent can execute those tokens on each evaluation.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml;
using System.Xml.Serialization;
 
[XmlRoot("PopulationReferenceTurnCountAgent"), XmlType("PopulationReferenceTurnCountAgent")]
public class PopulationReferenceTurnCountAgentDefinition : SimulationAgentDefinition
{
	private string initialValue = string.Empty;
 
	[XmlIgnore]
	public object[] InterpreterTokensValue { get; private set; }
 
	[XmlElement("IdealNumberOfTurnToReachNextPopulation")]
	public string SerializableInterpreterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Null or empty text clears the tokens, and the agent then treats the ideal as 0.
			this.InterpreterTokensValue = ((!string.IsNullOrEmpty(value)) ? Cyrotor.Unity.Simulation.Advanced.Interpreter.InfixTransform(value) : null);
		}
	}
 
	public PopulationReferenceTurnCountAgentDefinition()
	{
		base.AssemblyQualifiedName = "PopulationReferenceTurnCountAgent, Assembly-CSharp";
	}
}
