using System;
using System.IO;

/// <summary>
/// Forms the shared base for the sell-out orders. It holds price, quantity, category tendency and
/// the list of tradables. Subclasses set Quantity in their constructors and call base.Pack and
/// base.Unpack before handling their own fields, so these fields always come first in the stream.
/// </summary>
public abstract class OrderSelloutTradable : Order
{
	[Flow(Order.Control.Write)]
	public float Price { get; set; }

	[Flow(Order.Control.Read)]
	public float Quantity { get; protected set; }

	[Flow(Order.Control.Write)]
	public ITradable[] Tradables { get; set; }

	[Flow(Order.Control.Write)]
	public float UpdatedTradableCategoryTendency { get; set; }

	public OrderSelloutTradable(int empireIndex)
		: base(empireIndex)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(Quantity);
		writer.Write(Price);
		writer.Write(UpdatedTradableCategoryTendency);
		// Each tradable is written as its assembly-qualified type name followed by its own
		// serialized data. A null array packs as count 0.
		if (Tradables != null)
		{
			writer.Write(Tradables.Length);
			for (int i = 0; i < Tradables.Length; i++)
			{
				ITradable tradable = Tradables[i];
				writer.Write(tradable.GetType().AssemblyQualifiedName);
				tradable.Serialize(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		Quantity = reader.ReadSingle();
		Price = reader.ReadSingle();
		UpdatedTradableCategoryTendency = reader.ReadSingle();
		int tradableCount = reader.ReadInt32();
		// The array is sized from the count before any entry is read. A slot stays null when its
		// type name does not resolve to a Tradable subclass, or when creating or reading that
		// entry throws.
		Tradables = new ITradable[tradableCount];
		for (int i = 0; i < tradableCount; i++)
		{
			string typeName = reader.ReadString();
			try
			{
				Type type = Type.GetType(typeName);
				if (type != null && typeof(Tradable).IsAssignableFrom(type))
				{
					// nonPublic: true lets Activator use a non-public parameterless constructor.
					Tradable tradable = Activator.CreateInstance(type, nonPublic: true) as Tradable;
					if (tradable != null)
					{
						tradable.Deserialize(reader);
						Tradables[i] = tradable;
					}
				}
			}
			catch
			{
			}
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, Quantity: {1}, Price: {2}", EmpireIndex, Quantity, Price);
	}
}
