using System.Linq;

/// <summary>
/// Renames a city: the city bears its region's name, so the region is renamed (see
/// RegionNameModalPanel). Shown with the city.
/// </summary>
public class CityNameModalPanel : RegionNameModalPanel
{
	protected override Region GetRegion(object[] parameters)
	{
		City city = (parameters != null) ? parameters.OfType<City>().FirstOrDefault() : null;
		return (city != null) ? city.Region : null;
	}
}
