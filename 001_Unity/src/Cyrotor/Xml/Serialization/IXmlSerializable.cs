namespace Cyrotor.Xml.Serialization
{
	using Cyrotor.Xml;

	/// <summary>
	/// An object that reads and writes itself through Cyrotor.Xml: WriteXml writes its attributes
	/// and content inside an element that the caller opens and closes; ReadXml reads its
	/// attributes, enters the element (ReadStartElement) and reads the content back.
	/// </summary>
	public interface IXmlSerializable
	{
		void ReadXml(XmlReader reader);

		void WriteXml(XmlWriter writer);
	}
}
