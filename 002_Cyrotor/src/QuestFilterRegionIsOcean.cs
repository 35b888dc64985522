/*
 * Passes ocean regions, or with Inverted set all other regions. Check is virtual so that
 * subclasses can add further conditions.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterRegionIsOcean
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

	public virtual bool Check(Region regionToCheck)
	{
		Diagnostics.Assert(regionToCheck != null);

		if(this.Inverted)
		{
			return !regionToCheck.IsOcean;
		}
		else
		{
			return regionToCheck.IsOcean;
		}
	}

	#endregion
}
