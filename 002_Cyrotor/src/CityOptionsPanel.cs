using Cyrotor;

/// <summary>
/// What a city may build: its districts and improvements, the improvements of its region's points
/// of interest, its units and its actions (see ConstructionOptionsPanel).
/// </summary>
public class CityOptionsPanel : ConstructionOptionsPanel
{
	private static readonly StaticString[] CityCategories = new StaticString[]
	{
		DistrictImprovementDefinition.ReadOnlyCategory,
		CoastalDistrictImprovementDefinition.ReadOnlyCategory,
		CityImprovementDefinition.ReadOnlyCategory,
		PointOfInterestImprovementDefinition.ReadOnlyCategory,
		UnitDesign.ReadOnlyCategory,
		CityConstructibleActionDefinition.ReadOnlyCategory
	};

	public City City
	{
		get
		{
			return base.Context as City;
		}
	}

	protected override StaticString[] Categories
	{
		get
		{
			return CityOptionsPanel.CityCategories;
		}
	}

	public void Bind(City city)
	{
		base.BindContext(city);
	}

	public void Unbind()
	{
		base.UnbindContext();
	}
}
