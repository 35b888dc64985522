/*
 * A GUI element carrying an era number read from its XML element.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class TechnologyEraGuiElement : GuiElement
{
    [XmlElement("TechnologyEraNumber")]
    public int TechnologyEraNumber { get; set; }
}
