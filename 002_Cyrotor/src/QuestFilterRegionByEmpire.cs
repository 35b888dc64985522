/*
 * Checks whether a region is held by a given empire through the city standing in it. A region
 * without a city fails the normal test and passes the inverted one, so Inverted is an exact
 * negation.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterRegionByEmpire
{
	#region Constructors

	public QuestFilterRegionByEmpire()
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

	public bool Check(Region regionToCheck, Empire regionOwner)
	{
		Diagnostics.Assert(regionToCheck != null);

		if (this.Inverted)
		{
			return regionToCheck.City == null || regionToCheck.City.Empire.Index != regionOwner.Index;
		}
		else
		{
			return regionToCheck.City != null && regionToCheck.City.Empire.Index == regionOwner.Index;
		}
	}

	#endregion
}
