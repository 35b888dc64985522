/*
 * Runs a set of simulation prerequisites against one empire of a contract. Responsible picks that
 * empire: the provider when it is EmpireWhichProvides, otherwise the receiver. Every listed
 * prerequisite must pass, and an empty or missing list passes.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class DiplomaticRelationStateEmpirePrerequisite : DiplomaticPrerequisite
{
	[XmlIgnore]
	public StaticString DiplomaticRelationState
	{
		get;
		protected set;
	}

	/// <summary>
	/// The element text holds the relation state name, converted to and from StaticString.
	/// </summary>
	[XmlTextAttribute()]
	public string XmlSerializableDiplomaticRelationState
	{
		get
		{
			return (string)this.DiplomaticRelationState;
		}
		set
		{
			this.DiplomaticRelationState = (StaticString)value;
		}
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"), XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Cyrotor.Unity.Simulation.Advanced.Prerequisite[] Prerequisites
	{
		get;
		set;
	}

	[XmlAttribute("Responsible")]
	public DiplomaticCostResponsible Responsible
	{
		get;
		set;
	}

	public DiplomaticRelationStateEmpirePrerequisite()
	{
	}

	/// <summary>
	/// This form knows only the provider. When Responsible points at the receiver it returns true
	/// without evaluating anything.
	/// </summary>
	public bool Check(Empire empireWhichProvides)
	{
		Diagnostics.Assert(empireWhichProvides != null);
		return this.Responsible != DiplomaticCostResponsible.EmpireWhichProvides || this.CheckPrerequisites(empireWhichProvides);
	}

	public override bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		Diagnostics.Assert(empireWhichProvides != null && empireWhichReceives != null);
		if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides)
		{
			return this.CheckPrerequisites(empireWhichProvides);
		}
		return this.CheckPrerequisites(empireWhichReceives);
	}

	/// <summary>
	/// Stops at the first failing prerequisite. A null context logs an error and returns false
	/// rather than throwing.
	/// </summary>
	private bool CheckPrerequisites(Empire context)
	{
		if (context == null)
		{
			Diagnostics.LogError("DiplomaticRelationStateEmpirePrerequisite: context empire is null.");
			return false;
		}
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Check((SimulationObject)context))
			{
				return false;
			}
		}
		return true;
	}
}
