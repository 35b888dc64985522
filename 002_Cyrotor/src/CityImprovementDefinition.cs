/*
 * Holds the data for a buildable city improvement. The constructor presets the category, the
 * default class and uniqueness. It also supplies the deported parent descriptor references and a
 * lazily created set of unique tags.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class CityImprovementDefinition : DepartmentOfIndustry.ConstructibleElement, IParentDescriptorProvider
{
	public static readonly string ReadOnlyCategory = "CityImprovement";

	public static readonly string ReadOnlyNationalCategory = "CategoryNationalBuilding";

	public static readonly string ReadOnlyDefaultClass = "ClassImprovement";

	public static readonly string SubCategoryCityHall = "SubCategoryCityHall";

	private Tags uniqueTags;

	[XmlElement(Type = typeof(ParentSimulationDescriptorReference), ElementName = "ParentSimulationDescriptorReference")]
	public ParentSimulationDescriptorReference[] DeportedSimulationDescriptors
	{
		get;
		set;
	}

	public bool HasUniqueTags
	{
		get
		{
			// This checks the field rather than the property, so calling it never creates an empty
			// Tags object. It is true only for a non-null, non-empty set.
			return this.uniqueTags != null && this.uniqueTags.Length > 0;
		}
	}

	[XmlElement("UniqueTags")]
	public Tags UniqueTags
	{
		get
		{
			// The getter creates an empty Tags on first use so callers never receive null. An
			// empty set still leaves HasUniqueTags false.
			if (this.uniqueTags == null)
			{
				this.uniqueTags = new Tags();
			}
			return this.uniqueTags;
		}
		set
		{
			this.uniqueTags = value;
		}
	}

	public CityImprovementDefinition()
	{
		this.Category = CityImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = CityImprovementDefinition.ReadOnlyDefaultClass;
		this.IsUnique = true;
	}

	public IEnumerable<ParentSimulationDescriptorReference> GetParentDescriptors()
	{
		// A missing array yields an empty sequence rather than null.
		if (this.DeportedSimulationDescriptors == null)
		{
			yield break;
		}
		for (int i = 0; i < this.DeportedSimulationDescriptors.Length; i++)
		{
			yield return this.DeportedSimulationDescriptors[i];
		}
	}
}
