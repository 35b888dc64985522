namespace Cyrotor.Unity.Game.Orders
{
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Base of every order sent to the server (the game's Order adds the empire that sends it).
	/// Pack and Unpack write and read the same fields in the same order; derived orders call the
	/// base first and then append their own.
	/// </summary>
	public abstract class Order
	{
		protected Order()
		{
		}

		/// <summary>
		/// Says which side sets a member of an order and which side may change it on the way back.
		/// </summary>
		[Flags]
		public enum Control
		{
			None = 0,
			Client = 1,
			Server = 2,
			Read = 4,
			Write = 8,
			ReadWrite = Read | Write,
			ReadOnly = 16,
			SetByClient = 32,
			SetByServer = 64,
			ModifiedByServer = 128,
			Feedback = 256,
			Enforce = 512,
			Request = 1024,
			Changeable = 2048,
			ChangeableByTarget = 4096,
			ClientModifiableServerReadable = 8192,
			ServerModifiableClientReadable = 16384,
			ClientNotModifiable = 32768,
			ServerClient = Server | Client,
			Mandatory = 65536,
			Empire = 131072,
			Game = 262144,
			Callback = 524288,
			Parameter = 1048576,
			Master = 2097152,
			Computed = 4194304,
			AnyClientOrObserver = 8388608,
			Transmit = 16777216,
		}

		[Flow(Control.SetByServer)]
		public ulong TicketNumber { get; set; }

		/// <summary>
		/// The authentication path that routes the order to its processor, for example
		/// "DepartmentOfEducation/OrderRemoveHero".
		/// </summary>
		public abstract StaticString Path { get; }

		/// <summary>
		/// Writes the ticket number.
		/// </summary>
		public virtual void Pack(BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.Write(this.TicketNumber);
		}

		public virtual void Unpack(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			this.TicketNumber = reader.ReadUInt64();
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("{0} (ticket: {1})", this.GetType().Name, this.TicketNumber);
			return builder.ToString();
		}

		/// <summary>
		/// Marks an order's member with the sides that set and read it.
		/// </summary>
		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
		public class FlowAttribute : Attribute
		{
			public FlowAttribute(Control control)
			{
				this.Control = control;
			}

			public Control Control { get; private set; }
		}
	}
}
