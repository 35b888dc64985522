/*
 * Typed base that ties an action to the wrapper type it targets; it adds no behaviour.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public abstract class InfiltrationAction<T> : InfiltrationAction where T: SimulationObjectWrapper
{
	protected InfiltrationAction()
	{
	}
}
