/*
 * Exposes a default StaticString class together with an enumerable of SimulationDescriptor objects
 * from the implementer.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Localization;

public interface IDescriptorEffectProvider
{
    StaticString DefaultClass { get; }

    IEnumerable<SimulationDescriptor> GetDescriptors();
}
