using System.Linq;

/// <summary>
/// Renames the oceanic region of a fortress (see RegionNameModalPanel). Shown with the fortress.
/// </summary>
public class OceanicRegionNameModalPanel : RegionNameModalPanel
{
	protected override Region GetRegion(object[] parameters)
	{
		Fortress fortress = (parameters != null) ? parameters.OfType<Fortress>().FirstOrDefault() : null;
		return (fortress != null) ? fortress.Region : null;
	}
}
