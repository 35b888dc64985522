using System.Xml.Serialization;

/// <summary>
/// A city construction that performs an action on the city when it completes (its Action names
/// it: "Raze", "Migrate"), rather than giving a building.
/// </summary>
public class CityConstructibleActionDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CityConstructibleAction";

	public static readonly string ReadOnlyDefaultClass = "CityConstructibleAction";

	public CityConstructibleActionDefinition()
	{
		this.Category = ReadOnlyCategory;
		this.DefaultClass = ReadOnlyDefaultClass;
	}

	[XmlAttribute]
	public string Action { get; set; }
}
