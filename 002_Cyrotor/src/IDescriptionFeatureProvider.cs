/*
 * Exposes a single read-only description string from the implementer.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public interface IDescriptionFeatureProvider
{
	string Description { get; }
}
