/*
 * Defines a constructible district, defaulting its category to "ConstructibleDistrict". Its
 * construction name and cadastral-map flag are set from XML.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using UnityEngine;

[ConstructibleDistrictWorldPlacementCursor]
public class ConstructibleDistrictDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "ConstructibleDistrict";

	public const string CampConstructionName = "Camp";

	[XmlElement]
	public string ConstructionName
	{
		get;
		set;
	}

	[XmlElement]
	public bool UpdateCadastralMap
	{
		get;
		set;
	}

	public ConstructibleDistrictDefinition()
	{
		this.Category = ConstructibleDistrictDefinition.ReadOnlyCategory;
	}
}
