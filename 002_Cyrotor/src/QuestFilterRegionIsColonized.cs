/*
 * Checks whether a region is colonized, meaning it has a City. With Inverted set, it passes only
 * regions that have no City.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterRegionIsColonized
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
            return regionToCheck.City == null;
        }
        else
        {
            return regionToCheck.City != null;
        }
	}

	#endregion
}
