/*
 * Checks whether a city belongs to a given empire by comparing the Index of the two empires. With
 * Inverted set, Check accepts cities of any other empire instead. EmpireVarName is only stored and
 * serialized here.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterCityByEmpire
{
	#region Constructors

	public QuestFilterCityByEmpire()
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
	public bool Check(City cityToCheck, Empire cityOwner)
	{
		Diagnostics.Assert(cityToCheck != null);

		if(Inverted)
		{
			return cityToCheck.Empire.Index != cityOwner.Index;
		}
		else
		{
			return cityToCheck.Empire.Index == cityOwner.Index;
		}
	}

	#endregion
}
