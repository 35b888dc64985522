/*
 * Keeps positions whose distance to a reference position lies within optional bounds, measured
 * through the given world positioning service. An invalid position is always rejected. Each bound
 * is applied only when it is zero or more.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;


public class QuestFilterWorldPositionByDistance
{
	#region Constructors

	public QuestFilterWorldPositionByDistance()
	{
		this.DistanceMin = -1;
		this.DistanceMax = -1;
		this.PositionToCompareVarName = string.Empty;
	}

	#endregion

	#region Serializable properties

	[XmlAttribute("DistanceMin")]
	public int DistanceMin
	{
		get;
		set;
	}

	[XmlAttribute("DistanceMax")]
	public int DistanceMax
	{
		get;
		set;
	}

	[XmlAttribute("PositionToCompareVarName")]
	public string PositionToCompareVarName
	{
		get;
		set;
	}

	#endregion

	#region Methods
	public bool Check(WorldPosition worldPosition, WorldPosition referencePosition, IWorldPositionningService worldPositionningService)
	{
		Diagnostics.Assert(worldPositionningService != null);

		if (!worldPosition.IsValid)
		{
			return false;
		}

		bool isConditionValid = true;

		// The constructor's defaults of -1 disable both bounds. With DistanceMin 2 and DistanceMax
		// 5, a distance of 6 passes the first test and fails the second, so Check returns false.
		if (this.DistanceMin >= 0)
		{
			isConditionValid &= (worldPositionningService.GetDistance(worldPosition, referencePosition) >= this.DistanceMin);
		}

		if (this.DistanceMax >= 0)
		{
			isConditionValid &= (worldPositionningService.GetDistance(worldPosition, referencePosition) <= this.DistanceMax);
		}

		return isConditionValid;
	}

	#endregion
}
