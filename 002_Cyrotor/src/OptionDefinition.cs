/*
 * Describes one configurable option as read from XML by XmlSerializer. Attributes give its
 * category, subcategory, default item name, GUI control type and enable condition, and child
 * elements give its items, tags, constraints and text limits. The string-typed XmlSerializable
 * properties carry the attribute text and convert it to and from the StaticString or string
 * properties that the rest of the code reads, which are marked XmlIgnore. Computed members then
 * say whether the option is advanced or hidden, which item is the default, and under which
 * registry path the option is stored.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;

public class OptionDefinition : DatatableElement
{
	/// <summary>
	/// Backing field for Tags, created on first read so the getter returns an empty Tags object
	/// rather than null when the XML had no Tags element.
	/// </summary>
	private Tags tags;

	public OptionDefinition()
	{
	}

	[XmlIgnore]
	public bool IsAdvanced
	{
		get
		{
			return this.Tags.Contains(GameOptionDefinition.Advanced);
		}
	}

	[XmlIgnore]
	public bool IsHidden
	{
		get
		{
			// An option counts as hidden when any of category, subcategory or control type is
			// missing or empty, or when the control type is exactly "Hidden"; an option with a
			// Category but no SubCategory is therefore hidden.
			return StaticString.IsNullOrEmpty((StaticString)this.Category) || StaticString.IsNullOrEmpty((StaticString)this.SubCategory) || StaticString.IsNullOrEmpty(this.GuiControlType) || this.GuiControlType == (StaticString)"Hidden";
		}
	}

	[XmlIgnore]
	public string Category { get; set; }

	[XmlIgnore]
	public string SubCategory { get; set; }

	[XmlIgnore]
	public OptionDefinition.ItemDefinition Default
	{
		get
		{
			if (this.ItemDefinitions == null)
			{
				return null;
			}
			// With a Default attribute the item is looked up by name, and null comes back if no
			// item has that name; without one the first item serves as the default.
			if (!StaticString.IsNullOrEmpty(this.DefaultName))
			{
				return this.ItemDefinitions.FirstOrDefault((OptionDefinition.ItemDefinition iterator) => iterator.Name == this.DefaultName);
			}
			return this.ItemDefinitions[0];
		}
	}

	[XmlIgnore]
	public StaticString DefaultName { get; protected set; }

	[XmlIgnore]
	public StaticString GuiControlType { get; protected set; }

	[XmlIgnore]
	public StaticString EnableOn { get; protected set; }

	[XmlElement(ElementName = "ItemDefinition", Type = typeof(OptionDefinition.ItemDefinition))]
	public OptionDefinition.ItemDefinition[] ItemDefinitions { get; set; }

	[XmlElement]
	public Tags Tags
	{
		get
		{
			if (this.tags == null)
			{
				this.tags = new Tags();
			}
			return this.tags;
		}
		set
		{
			this.tags = value;
		}
	}

	[XmlElement(ElementName = "OptionDefinitionConstraint", Type = typeof(OptionDefinitionConstraint))]
	public OptionDefinitionConstraint[] OptionDefinitionConstraints { get; set; }

	[XmlElement]
	public int TextMaxLength { get; set; }

	[XmlElement]
	public string ValidChars { get; set; }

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

	[XmlAttribute("Default")]
	public string XmlSerializableDefaultName
	{
		get
		{
			return (string)this.DefaultName;
		}
		set
		{
			this.DefaultName = (StaticString)value;
		}
	}

	[XmlAttribute("GuiControlType")]
	public string XmlSerializableType
	{
		get
		{
			return (string)this.GuiControlType;
		}
		set
		{
			this.GuiControlType = (StaticString)value;
		}
	}

	/// <summary>
	/// The empty-string DefaultValue lets XmlSerializer leave the EnableOn attribute out when
	/// writing an option whose EnableOn text is empty.
	/// </summary>
	[XmlAttribute("EnableOn")]
	[System.ComponentModel.DefaultValue("")]
	public string XmlSerializableEnableOn
	{
		get
		{
			return (string)this.EnableOn;
		}
		set
		{
			this.EnableOn = (StaticString)value;
		}
	}

	/// <summary>
	/// Key under which the option's value is stored: here just the element Name, which subclasses
	/// may prefix.
	/// </summary>
	[XmlIgnore]
	public virtual string RegistryPath
	{
		get
		{
			return (string)this.Name;
		}
	}

	/// <summary>
	/// One selectable value of the option, with its own key/value pairs and constraints; the
	/// Default property picks among these by Name.
	/// </summary>
	public class ItemDefinition : DatatableElement
	{
		public ItemDefinition()
		{
		}

		[XmlElement(ElementName = "KeyValuePair", Type = typeof(OptionDefinition.ItemDefinition.KeyValuePair))]
		public OptionDefinition.ItemDefinition.KeyValuePair[] KeyValuePairs { get; set; }

		[XmlElement(ElementName = "OptionDefinitionConstraint", Type = typeof(OptionDefinitionConstraint))]
		public OptionDefinitionConstraint[] OptionDefinitionConstraints { get; set; }

		public class KeyValuePair
		{
			public KeyValuePair()
			{
			}

			[XmlAttribute("Key")]
			public string Key { get; set; }

			/// <summary>
			/// The pair's value is the element's inner text, while its key comes from the Key
			/// attribute.
			/// </summary>
			[XmlText]
			public string Value { get; set; }
		}
	}
}
