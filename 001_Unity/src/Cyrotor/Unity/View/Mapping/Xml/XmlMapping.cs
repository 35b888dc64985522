namespace Cyrotor.Unity.View.Mapping.Xml
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A mapping of the view, read from the mapping files: under its name (a game entity's class
	/// descriptor, or a name its callers give), the tree of nodes that builds the entity's object in
	/// the world.
	/// </summary>
	[XmlRoot("Mapping")]
	public class XmlMapping : DatatableElement
	{
		public XmlMapping()
		{
			this.Nodes = new XmlMappingNode[0];
		}

		[XmlElement("Node")]
		public XmlMappingNode[] Nodes { get; set; }
	}
}
