/*
 * Datatable element pairing a name, held as a StaticString but read and written as a string XML
 * attribute, with an integer Value.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class MapBoostAttractivenessRule : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name.ToString();
		}
		set
		{
			this.Name = new StaticString(value);
		}
	}

	[XmlAttribute]
	public int Value { get; set; }
}
