/*
 * Passes land regions using the region's IsLand flag. With Inverted set, it passes only regions
 * that are not land.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterRegionIsContinent
{
	#region Serializable properties

	[XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	#endregion

	#region Methods

	public bool Check(Region regionToCheck)
	{
		Diagnostics.Assert(regionToCheck != null);

		if (this.Inverted)
		{
			return !regionToCheck.IsLand;
		}
		else
		{
			return regionToCheck.IsLand;
		}
	}

	#endregion
}
