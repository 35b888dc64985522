/*
 * XML-bound datatable entry that maps a panel class to a list of attribute descriptions, each
 * giving a value and a maximum value. The string properties let XmlSerializer read and write the
 * StaticString properties, which it skips because they are marked XmlIgnore.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class GuiAttributesDefinition : IDatatableElement
{
	public class PanelFeatureAttributeDescription
	{
		[XmlIgnore]
		public StaticString Value
		{
			get;
			set;
		}

		[XmlIgnore]
		public StaticString MaximumValue
		{
			get;
			set;
		}

		[XmlAttribute("Value")]
		public string XmlSerializableValue
		{
			get
			{
				// The StaticString is returned where a string is expected, relying on its
				// conversion to string.
				return this.Value;
			}
			set
			{
				this.Value = (StaticString)value;
			}
		}

		[XmlAttribute("MaximumValue")]
		public string XmlSerializableMaximumValue
		{
			get
			{
				return this.MaximumValue;
			}
			set
			{
				this.MaximumValue = (StaticString)value;
			}
		}
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Attribute", Type = typeof(GuiAttributesDefinition.PanelFeatureAttributeDescription))]
	public GuiAttributesDefinition.PanelFeatureAttributeDescription[] Attributes
	{
		get;
		set;
	}

	/// <summary>
	/// Name is read from the XML attribute "Class", not from one called "Name".
	/// </summary>
	[XmlAttribute("Class")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}
}
