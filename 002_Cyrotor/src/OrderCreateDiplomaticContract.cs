/*
 * Carries a request to open a diplomatic contract between the empire that starts it and the empire
 * that receives it, both stored as empire indices. The contract GUID starts at zero and is marked
 * as server-controlled. Pack and Unpack write and read the two indices as Int32 values and then
 * the GUID as a 64-bit value, in that order, after the base fields.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateDiplomaticContract : Order
{
	/// <summary>
	/// Only the Index of each empire is stored, not the Empire object. A null empire throws before
	/// anything is assigned.
	/// </summary>
	public OrderCreateDiplomaticContract(Empire empireWhichInitiated, Empire empireWhichReceives)
	{
		if (empireWhichInitiated == null)
		{
			throw new ArgumentNullException("empireWhichInitiated");
		}
		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}
		this.EmpireWhichInitiatedIndex = empireWhichInitiated.Index;
		this.EmpireWhichReceivesIndex = empireWhichReceives.Index;
		this.ContractGUID = GameEntityGUID.Zero;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderCreateDiplomaticContract");

	[Order.Flow(Order.Control.Client)]
	public int EmpireWhichInitiatedIndex { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public int EmpireWhichReceivesIndex { get; set; }

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID ContractGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateDiplomaticContract.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.EmpireWhichInitiatedIndex);
		writer.Write(this.EmpireWhichReceivesIndex);
		// The GUID is written even while it is still zero, so the record size stays the same.
		writer.Write((ulong)this.ContractGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", EmpireWhichInitiatedIndex : {0}, EmpireWhichReceivesIndex : {1}, ContractGUID {2:X8}.", this.EmpireWhichInitiatedIndex, this.EmpireWhichReceivesIndex, this.ContractGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.EmpireWhichInitiatedIndex = reader.ReadInt32();
		this.EmpireWhichReceivesIndex = reader.ReadInt32();
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
