namespace Cyrotor.Unity.Serialization
{
	using System;
	using System.Xml.Serialization;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Hands out XML serializers, built once per type and kept.
	/// </summary>
	public interface ISerializationService : IService
	{
		XmlSerializer GetXmlSerializer<T>();

		XmlSerializer GetXmlSerializer<T>(Type[] extraTypes);

		XmlSerializer GetXmlSerializerForType(Type type);

		XmlSerializer GetXmlSerializerForType(Type type, Type[] extraTypes);
	}
}
