namespace Cyrotor.Unity.Messaging
{
	/// <summary>
	/// A message that can travel between message boxes: its id, and its bytes.
	/// </summary>
	public interface IMessage
	{
		short ID { get; }

		byte[] Pack();

		void Unpack(byte[] bytes);
	}
}
