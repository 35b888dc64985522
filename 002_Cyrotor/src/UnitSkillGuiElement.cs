/*
 * Adds XML-serialized Sector, Angle and Radius attributes and a Color child element to a GUI
 * element.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Xml.Serialization;
using System.Xml.Serialization;

public class UnitSkillGuiElement : GuiElement
{
	[XmlAttribute]
	public float Sector
	{
		get;
		set;
	}

	[XmlAttribute]
	public float Angle
	{
		get;
		set;
	}

	[XmlAttribute]
	public float Radius
	{
		get;
		set;
	}

	[XmlElement("Color")]
	public XmlColor Color
	{
		get;
		set;
	}
}
