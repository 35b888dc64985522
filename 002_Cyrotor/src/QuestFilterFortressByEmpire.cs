/*
 * Checks whether a fortress belongs to a given empire by comparing the Index of the fortress's
 * empire with the owner's. Inverted turns the test into "owned by any other empire". EmpireVarName
 * is only stored and serialized here.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterFortressByEmpire
{
	#region Constructors

	public QuestFilterFortressByEmpire()
	{
		this.EmpireVarName = string.Empty;
		this.Inverted = false;
	}

	#endregion

	#region Serializable properties
	
	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	[XmlAttribute("EmpireVarName")]
	public string EmpireVarName
	{
		get;
		set;
	}

	#endregion

	#region Methods
	public bool Check(Fortress fortressToCheck, Empire owner)
	{
		Diagnostics.Assert(fortressToCheck != null);

		if (Inverted)
		{
			return fortressToCheck.Empire.Index != owner.Index;
		}
		else
		{
			return fortressToCheck.Empire.Index == owner.Index;
		}
	}

	#endregion
}
