namespace Cyrotor.Unity.Xml
{
	using System.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// A color read from XML as four byte attributes (Red, Green, Blue, Alpha), usable wherever the engine's
	/// colors are.
	/// </summary>
	public struct XmlColor
	{
		[XmlAttribute("Red")]
		public byte Red { get; set; }

		[XmlAttribute("Green")]
		public byte Green { get; set; }

		[XmlAttribute("Blue")]
		public byte Blue { get; set; }

		[XmlAttribute("Alpha")]
		public byte Alpha { get; set; }

		public static implicit operator Color32(XmlColor color)
		{
			return new Color32(color.Red, color.Green, color.Blue, color.Alpha);
		}

		public static implicit operator Color(XmlColor color)
		{
			return (Color32)color;
		}

		public static implicit operator XmlColor(Color32 color)
		{
			return new XmlColor { Red = color.r, Green = color.g, Blue = color.b, Alpha = color.a };
		}

		public static implicit operator XmlColor(Color color)
		{
			return (Color32)color;
		}
	}
}
