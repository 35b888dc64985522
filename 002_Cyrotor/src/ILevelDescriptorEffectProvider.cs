/*
 * Supplies abilities, descriptors and parent descriptor references, each requested with the same
 * levelIndex, along with a level count and a default class name.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public interface ILevelDescriptorEffectProvider
{
	StaticString DefaultClass { get; }

	int LevelCount { get; }

	IEnumerable<UnitAbilityReference> GetAbilitiesForLevel(int levelIndex);

	IEnumerable<SimulationDescriptor> GetDescriptorsForLevel(int levelIndex);

	IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptorsForLevel(int levelIndex);
}
