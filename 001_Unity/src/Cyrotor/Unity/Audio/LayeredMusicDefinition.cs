namespace Cyrotor.Unity.Audio
{
	using System.Xml.Serialization;

	/// <summary>
	/// A layered event played as a music: of the musics playing, only the one of the first
	/// priority is heard (the others fade out).
	/// </summary>
	[XmlRoot("LayeredMusic"), XmlType("LayeredMusic")]
	public class LayeredMusicDefinition : LayeredEventDefinition
	{
	}
}
