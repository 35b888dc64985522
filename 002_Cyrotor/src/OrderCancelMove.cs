/*
 * Asks to cancel an army's movement. It can be built from either an army object or the army's id,
 * and it carries just that id after the base payload.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderCancelMove : Order
{
	public OrderCancelMove(int empireIndex, Army army) : base(empireIndex)
	{
		if (army == null)
		{
			throw new System.ArgumentNullException("army");
		}
		// Only the army's id is kept; the order does not hold the army object.
		this.GameEntityGUID = army.GUID;
	}

	public OrderCancelMove(int empireIndex, GameEntityGUID armyGUID) : base(empireIndex)
	{
		// An invalid id is rejected here, whereas the other constructor only rejects a null army.
		if (!armyGUID.IsValid)
		{
			throw new System.InvalidOperationException("army");
		}
		this.GameEntityGUID = armyGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderCancelMove";

	public GameEntityGUID GameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelMove.AuthenticationPath; }
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)this.GameEntityGUID);
	}

	public override string ToString()
	{
		return base.ToString() + "Army = " + this.GameEntityGUID;
	}

	public override void Unpack(  BinaryReader reader)
	{
		base.Unpack(reader);

		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
