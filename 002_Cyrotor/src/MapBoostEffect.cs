/*
 * Describes one effect of a map boost, read from XML: an experience reward, descriptor references
 * and prerequisites. CheckPrerequisites builds a context from the empire and stops at the first
 * prerequisite that fails.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class MapBoostEffect
{
	public MapBoostEffect()
	{
	}

	[XmlAttribute]
	public float ExperienceReward { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	public bool CheckPrerequisites(Empire empire)
	{
		InterpreterContext context = new InterpreterContext(empire);
		// A null or empty prerequisite array means the effect always passes.
		if (this.Prerequisites != null)
		{
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				if (!this.Prerequisites[i].Check(context))
				{
					return false;
				}
			}
		}
		return true;
	}
}
