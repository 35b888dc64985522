/*
 * Describes, as read from XML, an asset path to retarget and per-material textures to apply.
 * DefaultWorldEntityMapping looks definitions up by path in its pre hook and during texture
 * remapping.
 */
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class RemappingDefinition : IDatatableElement
{
	public struct MaterialDataDefinition
	{
		[XmlAttribute]
		public string Name;

		[XmlElement("MaterialProperty")]
		public MaterialPropertyDefinition[] MaterialProperties;
	}

	public struct MaterialPropertyDefinition
	{
		[XmlAttribute]
		public string Name;

		[XmlText]
		public string TextureFileName;
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlIgnore]
	public StaticString Path
	{
		get
		{
			return Name;
		}
	}

	[XmlElement("MaterialData")]
	public MaterialDataDefinition[] MaterialData { get; set; }

	[XmlAttribute]
	public string RetargetPath { get; set; }

	/// <summary>
	/// The XML "Path" attribute sets Name, which Path returns and which serves as the lookup key.
	/// </summary>
	[XmlAttribute("Path")]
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
}
