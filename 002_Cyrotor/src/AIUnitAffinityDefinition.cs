/*
 * Datatable element naming a unit affinity, with XML-read prerequisites and parameter proportions.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIUnitAffinityDefinition : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlElement(typeof (InterpreterPrerequisite))]
	[XmlElement(typeof (PathPrerequisite))]
	public Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	[XmlElement(Type = typeof (AIParameter.AIModifier), ElementName = "AIUnitAttributeProportion")]
	public AIParameter.AIModifier[] ParameterProportions
	{
		get;
		set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	/// <summary>
	/// Rounds each Value times 100 to a whole percent and requires the sum to be exactly 100. For
	/// example, 0.333, 0.333 and 0.334 give 33+33+33=99 and fail, and an empty array fails.
	/// </summary>
	public bool CheckProportions()
	{
		int percentTotal = 0;
		for (int i = 0; i < this.ParameterProportions.Length; i++)
		{
			percentTotal += (int)System.Math.Round(this.ParameterProportions[i].Value * 100f);
		}
		return percentTotal == 100;
	}
}
