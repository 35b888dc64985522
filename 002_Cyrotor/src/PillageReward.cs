/*
 * Base for one reward granted by pillaging: a subclass builds the droppable for the given army and
 * interpreter context.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class PillageReward
{
	public abstract IDroppable ComputeReward(Army army, InterpreterContext context);
}
