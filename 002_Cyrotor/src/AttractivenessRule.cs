/*
 * A named rule with an integer Value read from XML attributes, where the Name string is converted
 * to and from a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AttractivenessRule : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name.ToString();
		}
		set
		{
			Name = new StaticString(value);
		}
	}

	[XmlAttribute]
	public int Value { get; set; }
}
