namespace Cyrotor.IO
{
	using System.IO;

	/// <summary>
	/// An object that writes itself to a binary stream, and reads itself back in the same order.
	/// </summary>
	public interface IBinarySerializable
	{
		void Deserialize(BinaryReader reader);

		void Serialize(BinaryWriter writer);
	}
}
