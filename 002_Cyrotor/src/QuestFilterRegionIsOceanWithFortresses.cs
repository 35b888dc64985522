/*
 * Extends the ocean filter with a minimum count of points of interest whose Type is "Citadel". A
 * MinimumNumber of zero or less skips the count. For example, MinimumNumber 2 with one citadel
 * fails, and Inverted then flips that result.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterRegionIsOceanWithFortresses : QuestFilterRegionIsOcean
{
	#region Serializable properties

	[XmlAttribute]
	public int MinimumNumber
	{
		get;
		set;
	}

	#endregion

	#region Methods

	public override bool Check(Region regionToCheck)
	{
		bool filtered = regionToCheck.IsOcean;
		if (filtered && this.MinimumNumber > 0)
		{
			int fortressNumber = regionToCheck.PointOfInterests.Count((pointOfInterest) => pointOfInterest.Type == "Citadel");

			filtered &= fortressNumber >= MinimumNumber;
		}

        if (this.Inverted)
        {
            filtered = !filtered;
        }

		return filtered;
	}

	#endregion
}
