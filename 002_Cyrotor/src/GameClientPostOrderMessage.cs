using System;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Sends an order prefixed by its type's assembly-qualified name so the receiver can rebuild the
/// concrete type.
/// </summary>
public class GameClientPostOrderMessage : GameClientMessage
{
	// Methods

	public GameClientPostOrderMessage()
		: base(GameClientMessageID.PostOrder)
	{
	}

	public GameClientPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order)
		: base(GameClientMessageID.PostOrder)
	{
		this.Order = order;
	}

	// Properties

	public Cyrotor.Unity.Game.Orders.Order Order 
	{ 
		get; 
		private set; 
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// if Order is not null, writed the order's assembly qualified name
		// else write a null string
		if (this.Order != null)
		{
			string assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
			writer.Write(assemblyQualifiedName);
			// The name is written first in both cases, so Unpack can always read one string before
			// deciding whether an order follows.
			if (string.IsNullOrEmpty(assemblyQualifiedName) == false)
			{
				this.Order.Pack(writer);
			}
		}
		else
		{
			// An empty name marks "no order"; Unpack then reads nothing more.
			writer.Write(string.Empty);
		}
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		// Unpack the assembly qualified name
		string assemblyQualifiedName = reader.ReadString();

		// If the assembly qualified name is not null, create an instance of the type
		if (string.IsNullOrEmpty(assemblyQualifiedName) == false)
		{
			try
			{
				// Type.GetType returns null for an unknown name, leaving Order unset and the order
				// bytes unread in the stream.
				Type type = Type.GetType(assemblyQualifiedName);
				if (type != null)
				{
					if (typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(type))
					{
						// GetUninitializedObject skips every constructor, so Order.Unpack must set
						// all fields the order needs.
						Order = FormatterServices.GetUninitializedObject(type) as Cyrotor.Unity.Game.Orders.Order;
					}
					else
					{
						// A resolved type that is not an Order is dropped and its bytes are not
						// consumed.
						Order = null;
					}

					if (Order != null)
					{
						Order.Unpack(reader);
					}
				}
			}
			catch
			{
				// Order is cleared before rethrowing so no half-unpacked order stays on the
				// message.
				Order = null;
				throw;
			}
		}
	}
}
