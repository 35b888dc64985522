namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	/// <summary>
	/// The icons of a GUI element: the path of a texture for each size; a size without its own
	/// icon takes the Default one.
	/// </summary>
	public class GuiElementIconCollection
	{
		public GuiElementIconCollection()
		{
			this.Icons = new Icon[0];
		}

		[XmlAttribute("Default")]
		public string Default { get; set; }

		[XmlElement("Icon")]
		public Icon[] Icons { get; set; }

		public string this[StaticString size]
		{
			get
			{
				string key = (size != null) ? size.ToString() : null;
				if (this.Icons != null)
				{
					for (int index = 0; index < this.Icons.Length; index++)
					{
						if (this.Icons[index] != null && this.Icons[index].Size == key)
						{
							return this.Icons[index].Path;
						}
					}
				}

				return this.Default;
			}
		}

		/// <summary>
		/// The texture of one size.
		/// </summary>
		public class Icon
		{
			[XmlAttribute("Size")]
			public string Size { get; set; }

			[XmlAttribute("Path")]
			public string Path { get; set; }
		}
	}
}
