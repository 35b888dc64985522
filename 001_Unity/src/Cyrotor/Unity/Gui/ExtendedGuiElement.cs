namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;
	using UnityEngine;

	/// <summary>
	/// A GUI element with more: its colour, the symbol that stands for it in texts, the sounds of
	/// its events and how tooltips show it.
	/// </summary>
	public class ExtendedGuiElement : GuiElement
	{
		public ExtendedGuiElement()
		{
			this.Color = Color.white;
			this.Sounds = new GuiElementSoundCollection();
		}

		[XmlIgnore]
		public Color Color { get; set; }

		/// <summary>
		/// The colour as written in the data, as a colour tag: "#RRGGBB#".
		/// </summary>
		[XmlAttribute("Color")]
		public string XmlSerializableColor
		{
			get
			{
				string hexaKey;
				AgeUtils.ColorToHexaKey(this.Color, out hexaKey);
				return hexaKey;
			}

			set
			{
				Color color;
				if (value != null && AgeUtils.HexaKeyToColor(new System.Text.StringBuilder(value), out color))
				{
					this.Color = color;
				}
			}
		}

		[XmlElement]
		public string SymbolString { get; set; }

		[XmlElement("Sounds")]
		public GuiElementSoundCollection Sounds { get; set; }

		[XmlElement("Tooltip")]
		public GuiTooltipElement TooltipElement { get; set; }
	}
}
