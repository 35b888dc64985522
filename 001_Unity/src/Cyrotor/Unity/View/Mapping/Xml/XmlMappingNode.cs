namespace Cyrotor.Unity.View.Mapping.Xml
{
	using System.Xml.Serialization;

	/// <summary>
	/// A node of a mapping: it applies to a simulation object that holds all its tags (all
	/// objects when it has none); then, with a path, it makes the game object of that asset (its
	/// children's objects go under it), and its children are traversed in turn.
	/// </summary>
	public class XmlMappingNode
	{
		public XmlMappingNode()
		{
			this.Nodes = new XmlMappingNode[0];
		}

		/// <summary>
		/// The resource path of the prefab the node makes; none for a node that only groups its
		/// children.
		/// </summary>
		[XmlAttribute("Path")]
		public string Path { get; set; }

		/// <summary>
		/// The name given to the object made (the prefab's when none).
		/// </summary>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// The tags (descriptor names) the simulation object must hold, separated by commas or
		/// spaces.
		/// </summary>
		[XmlAttribute("Tags")]
		public string Tags { get; set; }

		[XmlElement("Node")]
		public XmlMappingNode[] Nodes { get; set; }
	}
}
