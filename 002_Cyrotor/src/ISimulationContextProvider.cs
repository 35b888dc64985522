/*
 * Exposes a SimulationObject as a simulation context.
 */
using Cyrotor.Unity.Simulation;

public interface ISimulationContextProvider
{
  SimulationObject SimulationContext { get; }
}
