namespace Cyrotor.Unity.Gui
{
	using System.Xml.Serialization;

	/// <summary>
	/// The sounds of a GUI element: the audio event played on each of its events; an event without
	/// one gives an empty string.
	/// </summary>
	public class GuiElementSoundCollection
	{
		public GuiElementSoundCollection()
		{
			this.Sounds = new Sound[0];
		}

		[XmlElement("Sound")]
		public Sound[] Sounds { get; set; }

		public string this[StaticString eventName]
		{
			get
			{
				string key = (eventName != null) ? eventName.ToString() : null;
				if (this.Sounds != null)
				{
					for (int index = 0; index < this.Sounds.Length; index++)
					{
						if (this.Sounds[index] != null && this.Sounds[index].Event == key)
						{
							return this.Sounds[index].Path ?? string.Empty;
						}
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// The sound of one event.
		/// </summary>
		public class Sound
		{
			[XmlAttribute("Event")]
			public string Event { get; set; }

			[XmlAttribute("Path")]
			public string Path { get; set; }
		}
	}
}
