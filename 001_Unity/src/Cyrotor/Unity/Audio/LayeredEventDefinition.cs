namespace Cyrotor.Unity.Audio
{
	using System;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// A layered event of the audio database: the audio events (themes) it plays one after the
	/// other, looping, and whose layers (the parameters of the audio events) are set while it plays.
	/// </summary>
	[XmlRoot("LayeredEvent"), XmlType("LayeredEvent")]
	public class LayeredEventDefinition : DatatableElement
	{
		[XmlIgnore]
		public StaticString[] Themes { get; protected set; }

		[XmlElement("Theme")]
		public string[] XmlSerializableThemes
		{
			get
			{
				return (this.Themes == null) ? null : Array.ConvertAll<StaticString, string>(this.Themes, element => element.ToString());
			}

			set
			{
				this.Themes = (value == null) ? null : Array.ConvertAll<string, StaticString>(value, element => new StaticString(element));
			}
		}
	}
}
