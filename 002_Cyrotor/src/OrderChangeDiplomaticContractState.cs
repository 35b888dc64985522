/*
 * Order that asks for a diplomatic contract to move to a new state, holding only the contract's
 * GUID and not the contract itself. The client sets the GUID, the server may modify the requested
 * state, and the server sets the four empire point and peace point amounts. Pack and Unpack share
 * one fixed layout of 25 bytes after the base fields: eight for the GUID, one for the state and
 * four 32-bit floats.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderChangeDiplomaticContractState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeDiplomaticContractState";

	public OrderChangeDiplomaticContractState(DiplomaticContract contract, DiplomaticContractState newState)
	{
		if (contract == null)
		{
			// Only the GUID is read from the contract, and a null contract is refused here, before
			// any order exists to pack.
			throw new ArgumentNullException("contract");
		}
		this.ContractGUID = contract.GUID;
		this.DiplomaticContractNewState = newState;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID ContractGUID { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.ModifiedByServer)]
	public DiplomaticContractState DiplomaticContractNewState { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByServer)]
	public float EmpireWhichProposesPeacePoint { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByServer)]
	public float EmpireWhichProposesEmpirePointCost { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByServer)]
	public float EmpireWhichReceivesEmpirePointCost { get; set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByServer)]
	public float EmpireWhichReceivesPeacePoint { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractState.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.ContractGUID);
		// The state is narrowed to one byte, which Unpack reads back with ReadByte.
		writer.Write((byte)this.DiplomaticContractNewState);
		// The floats go out in this order: proposer cost, receiver cost, proposer peace point,
		// receiver peace point. That differs from the property order, and Unpack must read them in
		// this same order.
		writer.Write(this.EmpireWhichProposesEmpirePointCost);
		writer.Write(this.EmpireWhichReceivesEmpirePointCost);
		writer.Write(this.EmpireWhichProposesPeacePoint);
		writer.Write(this.EmpireWhichReceivesPeacePoint);
	}

	public override string ToString()
	{
		// The text shows the GUID, the state and the two empire point costs; the peace points are
		// not included.
		return base.ToString() + string.Format(", ContractGUID {0:X8} DiplomaticContractNewState: {1} Empire which proposes empire point cost: {2} Empire which receives empire point cost: {3}.", new object[]
		{
			this.ContractGUID,
			this.DiplomaticContractNewState,
			this.EmpireWhichProposesEmpirePointCost,
			this.EmpireWhichReceivesEmpirePointCost
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DiplomaticContractNewState = (DiplomaticContractState)reader.ReadByte();
		this.EmpireWhichProposesEmpirePointCost = reader.ReadSingle();
		this.EmpireWhichReceivesEmpirePointCost = reader.ReadSingle();
		this.EmpireWhichProposesPeacePoint = reader.ReadSingle();
		this.EmpireWhichReceivesPeacePoint = reader.ReadSingle();
	}
}
