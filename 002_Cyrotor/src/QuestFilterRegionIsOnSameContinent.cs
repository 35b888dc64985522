/// <summary>
/// Checks whether a region is land on the same continent as a context region by comparing
/// ContinentID. Water regions never match, so with Inverted set they always pass.
/// RegionContextVarName is only stored and serialized here.
/// </summary>
public class QuestFilterRegionIsOnSameContinent
{
	#region Constructors

	public QuestFilterRegionIsOnSameContinent()
	{
		this.Inverted = false;
	}

	#endregion

	#region Serializable properties

	[System.Xml.Serialization.XmlAttribute("Inverted")]
	public bool Inverted
	{
		get;
		set;
	}

	[System.Xml.Serialization.XmlAttribute("RegionContextVarName")]
	public string RegionContextVarName
	{
		get;
		set;
	}

	#endregion

	#region Methods

	public bool Check(Region regionToCheck, Region regionContext)
	{
		Cyrotor.Diagnostics.Assert(regionToCheck != null);
		Cyrotor.Diagnostics.Assert(regionContext != null);

		bool filtered = regionToCheck.IsLand && regionToCheck.ContinentID == regionContext.ContinentID;

		if (this.Inverted)
		{
			return !filtered;
		}
		else
		{
			return filtered;
		}
	}

	#endregion
}
