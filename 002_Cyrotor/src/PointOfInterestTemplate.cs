/*
 * Defines a named set of string properties read and written through XmlSerializer. The Name
 * attribute maps to Name. Each Property element becomes a key and value in Properties, converted
 * through StringObjectPair arrays.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PointOfInterestTemplate : IDatatableElement
{
	/// <summary>
	/// XML shape of one property: the key in a Name attribute and the value as element text.
	/// </summary>
	public class StringObjectPair
	{
		[XmlAttribute("Name")]
		public string Key { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	private Dictionary<StaticString, string> properties = new Dictionary<StaticString, string>();

	[XmlIgnore]
	public StaticString Name { get; set; }

	[XmlIgnore]
	public Dictionary<StaticString, string> Properties
	{
		get
		{
			return properties;
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}

	[XmlElement(ElementName = "Property", Type = typeof(StringObjectPair))]
	public StringObjectPair[] XmlSerializableProperties
	{
		get
		{
			// A new array is built on each read, so changing the returned pairs does not alter
			// properties.
			StringObjectPair[] pairs = new StringObjectPair[properties.Count];
			int index = 0;
			foreach (KeyValuePair<StaticString, string> property in properties)
			{
				pairs[index] = new StringObjectPair();
				pairs[index].Key = property.Key;
				pairs[index].Value = property.Value;
				index++;
			}
			return pairs;
		}
		set
		{
			// Adds to the existing dictionary without clearing it, so a Property name that repeats
			// or is already present makes Add throw.
			for (int i = 0; i < value.Length; i++)
			{
				properties.Add(value[i].Key, value[i].Value);
			}
		}
	}
}
