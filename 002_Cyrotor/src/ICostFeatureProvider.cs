/*
 * Gives read-only access to an Empire, a SimulationObjectWrapper context and a
 * ConstructibleElement.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface ICostFeatureProvider
{
	Empire Empire { get; }

	SimulationObjectWrapper Context { get; }

	ConstructibleElement Constructible { get; }
}
