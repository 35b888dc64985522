namespace Cyrotor.Unity.Framework
{
	using Cyrotor.Xml.Serialization;

	/// <summary>
	/// What <see cref="Databases"/> does to a database without knowing its element type.
	/// </summary>
	public interface IDatabaseControl
	{
		byte[] ComputeHash();

		bool LoadFile(string path, XmlAttributeOverride[] overrides = null, XmlExtraType[] extraTypes = null);

		void RollbackTo(int revision);
	}
}
