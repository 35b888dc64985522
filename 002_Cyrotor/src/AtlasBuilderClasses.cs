/*
 * Plain data classes that XmlSerializer reads and writes. An AtlasBuilderMapping extends
 * DatatableElement and holds a source filter, an output name and size, default element settings
 * and an Elements array of AtlasBuilderElement rectangles.
 */
using System.Xml.Serialization;

public class AtlasBuilderElement
{
	/// <summary>
	/// XmlSerializer needs a public parameterless constructor to build instances while reading.
	/// </summary>
	public AtlasBuilderElement()
	{
	}

	/// <summary>
	/// Name is written as an XML attribute; every other property here is written as a child
	/// element.
	/// </summary>
	[XmlAttribute("Name")]
	public string Name { get; set; }

	[XmlElement("Left")]
	public int Left { get; set; }

	[XmlElement("Top")]
	public int Top { get; set; }

	[XmlElement("Width")]
	public int Width { get; set; }

	[XmlElement("Height")]
	public int Height { get; set; }

	[XmlElement("Source")]
	public string Source { get; set; }

	[XmlElement("MaterialName")]
	public string MaterialName { get; set; }
}

public class AtlasBuilderMapping : DatatableElement
{
	public AtlasBuilderMapping()
	{
	}

	[XmlElement("SourceFilter")]
	public string SourceFilter { get; set; }

	/// <summary>
	/// Name is not declared in this class, so it comes from DatatableElement.
	/// </summary>
	public override string ToString()
	{
		return string.Format("AtlasBuilderMapping Name = {0}, SourceFilter = {1}, Output = {2}, OutputWidth = {3}, OutputHeight = {4}", this.Name, this.SourceFilter, this.Output, this.OutputWidth, this.OutputHeight);
	}

	[XmlElement("Output")]
	public string Output { get; set; }

	[XmlElement("OutputWidth")]
	public int OutputWidth { get; set; }

	[XmlElement("OutputHeight")]
	public int OutputHeight { get; set; }

	[XmlElement("DefaultMaterialName")]
	public string DefaultMaterialName { get; set; }

	[XmlElement("R")]
	public int R { get; set; }

	[XmlElement("G")]
	public int G { get; set; }

	[XmlElement("B")]
	public int B { get; set; }

	[XmlElement("A")]
	public int A { get; set; }

	[XmlElement("DefaultElementWidth")]
	public int DefaultElementWidth { get; set; }

	[XmlElement("DefaultElementHeight")]
	public int DefaultElementHeight { get; set; }

	/// <summary>
	/// Because XmlElement is on an array, each item becomes its own sibling Elements node with no
	/// wrapping container element.
	/// </summary>
	[XmlElement("Elements")]
	public AtlasBuilderElement[] Elements { get; set; }
}
