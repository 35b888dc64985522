/*
 * Describes a named cost reduction loaded from XML, where each Reduction element maps a
 * ReductionType to a property name and a Priority. ConstructibleCategory is excluded from XML.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;
public class CostReduction : IDatatableElement
{
	public enum ReductionType
	{
		Buyout,
		Production,
		Retrofit,
		Refund
	}

	public class ReductionPropertyByReductionType
	{
		[XmlIgnore]
		public StaticString PropertyName { get; set; }

		[XmlAttribute(AttributeName = "PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return this.PropertyName;
			}
			set
			{
				this.PropertyName = value;
			}
		}

		[XmlAttribute]
		public CostReduction.ReductionType Type { get; set; }

		[XmlAttribute]
		public int Priority { get; set; }
	}

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlIgnore]
	public StaticString ConstructibleCategory { get; set; }

	/// <summary>
	/// The Name attribute goes through this string property because the StaticString Name itself is
	/// marked XmlIgnore.
	/// </summary>
	[XmlAttribute(AttributeName = "Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlElement(ElementName = "Reduction", Type = typeof(CostReduction.ReductionPropertyByReductionType))]
	public CostReduction.ReductionPropertyByReductionType[] PropertyByType { get; set; }
}
