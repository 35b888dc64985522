/*
 * Carries a list of unit GUIDs to disband. The constructor refuses a null list, Pack writes a
 * 32-bit count followed by one 64-bit GUID per unit, and Unpack rebuilds an array of that size.
 */
using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Disbands some of the empire's units, wherever they stand.
/// </summary>
public class OrderDisbandUnits : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDisbandUnits");

	public OrderDisbandUnits(int empireIndex, GameEntityGUID[] unitGuids)
		: base(empireIndex)
	{
		// Rejecting null here lets Pack read UnitGuids.Length without a check. The array is stored
		// as given, not copied.
		if (unitGuids == null)
		{
			throw new ArgumentNullException("unitGuids");
		}

		this.UnitGuids = unitGuids;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID[] UnitGuids { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDisbandUnits.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UnitGuids.Length);
		for (int index = 0; index < this.UnitGuids.Length; index++)
		{
			writer.Write((ulong)this.UnitGuids[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = reader.ReadInt32();
		// Example: three units pack as a count of 3 followed by 24 bytes of GUIDs. A negative
		// count fails here with InvalidDataException before any array is made.
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.UnitGuids = new GameEntityGUID[count];
		for (int index = 0; index < count; index++)
		{
			this.UnitGuids[index] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", units: {0}", this.UnitGuids.Length);
	}
}
