/*
 * Cloneable, binary-serializable cost for one named resource. Its value can be read with no
 * context, from a SimulationObject or from an InterpreterContext.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.IO;

public interface IConstructionCost : IBinarySerializable
{
	IConstructionCost Clone();

	float GetValue();

	float GetValue(SimulationObject context);

	float GetValue(InterpreterContext context);

	bool Instant { get; }

	bool InstantOnCompletion { get; }

	StaticString ResourceName { get; }
}
