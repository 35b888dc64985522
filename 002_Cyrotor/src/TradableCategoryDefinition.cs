/*
 * Describes the market settings for one category of tradables, read from XML data. Category and
 * SubCategory are stored as StaticString but pass through the XML as string attributes by way of
 * two wrapper properties. The numeric settings are XML elements, and MaximumStock is computed from
 * two of them. The constructor gives the sensitivities and ValueModifier starting values, which
 * hold until deserialization assigns others.
 */
using System.Xml.Serialization;
using UnityEngine;

public class TradableCategoryDefinition : DatatableElement, IDatatableElementWithCategory, ICategoryProvider
{
	[XmlIgnore]
	public Cyrotor.StaticString Category { get; protected set; }

	[XmlElement]
	public int MaximumLifeTimeOnMarket { get; set; }

	[XmlElement]
	public int MaximumNumberOfOccurencesOnMarket { get; set; }

	[XmlElement]
	public int MaximumStackSize { get; set; }

	[XmlIgnore]
	public int MaximumStock
	{
		get { return this.MaximumNumberOfOccurencesOnMarket * this.MaximumStackSize; }
	}

	[XmlElement]
	public float ReferenceStockRatio { get; set; }

	[XmlElement("ReferencePrice")]
	public float ReferencePrice { get; set; }

	[XmlElement]
	public float SensitivityToDepreciation { get; set; }

	[XmlElement]
	public float SensitivityToInflation { get; set; }

	[XmlElement]
	public float SensitivityToStockFactor { get; set; }

	[XmlElement]
	public float SensitivityToTendency { get; set; }

	[XmlIgnore]
	public virtual Cyrotor.StaticString SubCategory { get; protected set; }

	[XmlElement]
	public float ValueModifier { get; set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return this.SubCategory;
		}
		set
		{
			this.SubCategory = value;
		}
	}

	public TradableCategoryDefinition()
	{
		// Depreciation, inflation and tendency have full weight by default, and the stock factor
		// has none unless the data sets it.
		this.SensitivityToDepreciation = 1f;
		this.SensitivityToInflation = 1f;
		this.SensitivityToStockFactor = 0f;
		this.SensitivityToTendency = 1f;
		this.ValueModifier = 1f;
	}
}
