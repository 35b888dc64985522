/*
 * Exposes a SimulationObject through a method for property effect features.
 */
using Cyrotor.Unity.Simulation;

public interface IPropertyEffectFeatureProvider
{
  SimulationObject GetSimulationObject();
}
