using System.Xml;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// How the tooltips of a class are built (its name is the tooltip class): the features they show,
/// in order, each the path of its prefab under the resources and the elements that describe it
/// (read by the feature's DeserializeFeatureDescription). Read from the GUI's data files.
/// </summary>
public class GuiTooltipDescription : DatatableElement
{
	public GuiTooltipDescription()
	{
		this.PanelFeaturesDescriptions = new GuiTooltipDescription.PanelFeatureDescription[0];
	}

	[XmlElement("PanelFeature")]
	public GuiTooltipDescription.PanelFeatureDescription[] PanelFeaturesDescriptions { get; set; }

	public class PanelFeatureDescription
	{
		[XmlAttribute("Prefab")]
		public string Prefab { get; set; }

		[XmlAnyElement]
		public XmlElement[] Data { get; set; }
	}
}
