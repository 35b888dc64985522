/*
 * Extends GuiElement with an XmlElement reference to a technology era and float X and Y XML
 * attributes, read or written by XmlSerializer.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;

public class TechnologyGuiElement : GuiElement
{
  public TechnologyGuiElement() : base()
    {
        // Do nothing
    }

    [XmlElement("TechnologyEraReference")]
  public XmlNamedReference TechnologyEraReference
  {
    get; set;
  }

  [XmlAttribute]
  public float X
  {
    get; set;
  }

  [XmlAttribute]
  public float Y
  {
    get; set;
  }
}
