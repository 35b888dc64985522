/*
 * Base definition for district improvements. The constructor sets the category, the default class,
 * an empty cost array and uniqueness, and marks the district type as Extension. Subclasses replace
 * that type through the protected setter; the coastal variant uses Improvement. The class also
 * carries XML-loaded placement tags, a migration resource name and point-of-interest descriptor
 * references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;
using UnityEngine;

[DistrictImprovementWorldPlacementCursor]
public partial class DistrictImprovementDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "DistrictImprovement";

	public static readonly StaticString WonderSubCategory = "SubCategoryWonder";

	public static readonly string ReadOnlyDefaultClass = "ClassDistrict";

	public static readonly StaticString ReadOnlyWonderClass = "DistrictImprovementWonder";

	public static readonly StaticString ReadOnlyOrbUnlockClass = "DistrictImprovementOrbUnlock";

	public static readonly StaticString ReadOnlyAltarOfAurigaClass = "DistrictImprovementAltarOfAuriga";

	[XmlAttribute]
	public string ResourceOnMigration
	{
		get;
		set;
	}

	/// <summary>
	/// DistrictType is excluded from XML, so it comes only from the concrete class's constructor.
	/// </summary>
	[XmlIgnore]
	public DistrictType DistrictType
	{
		get;
		protected set;
	}

	[XmlElement]
	public WorldPlacementTags WorldPlacementTags
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "PointOfInterestSimulationDescriptorReference")]
	public SimulationDescriptorReference[] PointOfInterestSimulationDescriptorReferences
	{
		get;
		set;
	}

	public DistrictImprovementDefinition()
	{
		base.Category = DistrictImprovementDefinition.ReadOnlyCategory;
		base.DefaultClass = DistrictImprovementDefinition.ReadOnlyDefaultClass;
		// An empty array rather than null, so the definition starts with no costs.
		base.XmlSerializableCosts = new ConstructionCost[0];
		base.IsUnique = true;
		this.DistrictType = DistrictType.Extension;
	}
}
