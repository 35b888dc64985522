/*
 * Datatable entry describing a cursor, read from XML: an image path and a hot spot whose X and Y
 * attributes convert implicitly to a Vector2.
 */
using System.Xml.Serialization;
using UnityEngine;

public class GuiCursor : DatatableElement
{
	[XmlElement("HotSpot")]
	public GuiCursor.GuiCursorHotSpot HotSpot { get; set; }

	[XmlElement("Image")]
	public GuiCursor.GuiCursorImage Image { get; set; }

	public struct GuiCursorImage
	{
		[XmlAttribute("Path")]
		public string Path;
	}

	public struct GuiCursorHotSpot
	{
		[XmlAttribute("X")]
		public int X;

		[XmlAttribute("Y")]
		public int Y;

		public static implicit operator Vector2(GuiCursor.GuiCursorHotSpot hotSpot)
		{
			return new Vector2(hotSpot.X, hotSpot.Y);
		}
	}
}
