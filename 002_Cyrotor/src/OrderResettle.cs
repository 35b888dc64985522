/*
 * Extends the colonize order with a free borough stock and an array of free resource amounts. Both
 * are appended after everything OrderColonize packs, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;

public class OrderResettle : OrderColonize
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderResettle");

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Write)]
	public float FreeBoroughStock { get; set; }

	[Flow(Order.Control.Write)]
	public float[] FreeResources { get; set; }

	public OrderResettle(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName)
		: base(empireIndex, armyGuid, armyActionName)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(FreeBoroughStock);
		// A null array is written as count 0, so after a round trip it comes back as an empty
		// array, not null. For example, [1.5, 2] packs as the int 2 followed by two floats.
		if (FreeResources != null)
		{
			writer.Write(FreeResources.Length);
			for (int i = 0; i < FreeResources.Length; i++)
			{
				writer.Write(FreeResources[i]);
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
		FreeBoroughStock = reader.ReadSingle();
		int freeResourceCount = reader.ReadInt32();
		// A count of zero gives an empty array.
		FreeResources = new float[freeResourceCount];
		for (int i = 0; i < freeResourceCount; i++)
		{
			FreeResources[i] = reader.ReadSingle();
		}
	}
}
