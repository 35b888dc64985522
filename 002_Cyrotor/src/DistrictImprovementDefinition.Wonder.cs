/// <summary>
/// The improvements of which a single one may stand in the world: the wonders.
/// </summary>
public partial class DistrictImprovementDefinition
{
	/// <summary>
	/// A wonder (of the wonder sub-category): once an empire built it, no other may.
	/// </summary>
	public bool OnePerWorld
	{
		get
		{
			return this.SubCategory == DistrictImprovementDefinition.WonderSubCategory;
		}
	}
}
