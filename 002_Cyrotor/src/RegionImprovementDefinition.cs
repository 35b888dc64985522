/*
 * Defines a region improvement; its constructor sets the "RegionImprovement" category and the
 * "ClassPointOfInterest" default class.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class RegionImprovementDefinition : DepartmentOfIndustry.ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "RegionImprovement";

	public static readonly string ReadOnlyDefaultClass = "ClassPointOfInterest";

	public RegionImprovementDefinition()
	{
		this.Category = RegionImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = RegionImprovementDefinition.ReadOnlyDefaultClass;
	}
}
