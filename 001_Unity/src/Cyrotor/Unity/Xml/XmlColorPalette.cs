namespace Cyrotor.Unity.Xml
{
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// A named list of colors, read from the "Color" elements of its XML element.
	/// </summary>
	public class XmlColorPalette : DatatableElement
	{
		private Color[] colors;

		[XmlElement("Color")]
		public XmlColor[] XmlColors { get; set; }

		[XmlIgnore]
		public Color[] Colors
		{
			get
			{
				if (this.colors == null && this.XmlColors != null)
				{
					this.colors = new Color[this.XmlColors.Length];
					for (int index = 0; index < this.XmlColors.Length; index++)
					{
						this.colors[index] = this.XmlColors[index];
					}
				}

				return this.colors;
			}
		}
	}
}
