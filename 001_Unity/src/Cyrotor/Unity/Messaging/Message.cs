namespace Cyrotor.Unity.Messaging
{
	using System;
	using System.IO;
	using System.Net;

	/// <summary>
	/// Base of the messages sent between clients and servers. The packed form starts with the
	/// message id as two bytes in network byte order, followed by whatever the derived message
	/// writes in Pack(BinaryWriter).
	/// </summary>
	public abstract class Message : IMessage
	{
		protected Message(short id)
		{
			this.ID = id;
		}

		public short ID { get; private set; }

		public byte[] Pack()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					this.Pack(writer);
					writer.Flush();
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Reads a packed message back; the id read must be this message's own id.
		/// </summary>
		public void Unpack(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}

			using (MemoryStream stream = new MemoryStream(bytes, false))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					this.Unpack(reader);
				}
			}
		}

		public override string ToString()
		{
			return string.Format("{0} (id: {1})", this.GetType().Name, this.ID);
		}

		protected virtual void Pack(BinaryWriter writer)
		{
			writer.Write(IPAddress.HostToNetworkOrder(this.ID));
		}

		protected virtual void Unpack(BinaryReader reader)
		{
			short id = IPAddress.NetworkToHostOrder(reader.ReadInt16());
			if (id != this.ID)
			{
				throw new InvalidDataException(string.Format("The message id read ({0}) is not the id of {1} ({2}).", id, this.GetType().Name, this.ID));
			}
		}

		/// <summary>
		/// The writer messages pack themselves with; an order or any other object that packs
		/// itself with a System.IO.BinaryWriter takes it as is.
		/// </summary>
		public class BinaryWriter : System.IO.BinaryWriter
		{
			public BinaryWriter(Stream output) : base(output)
			{
			}
		}

		/// <summary>
		/// The reader messages unpack themselves with.
		/// </summary>
		public class BinaryReader : System.IO.BinaryReader
		{
			public BinaryReader(Stream input) : base(input)
			{
			}
		}
	}
}
