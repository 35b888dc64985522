/*
 * A subclass of XmlColorPalette that adds no members.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;

public class Palette : XmlColorPalette
{
}
