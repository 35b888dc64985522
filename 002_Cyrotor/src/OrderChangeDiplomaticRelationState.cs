/*
 * Defines a Master-flow order that moves the diplomatic relation between an initiator empire and a
 * target empire to a new named state. Either constructor accepts the state object or just its
 * name, and both reject a missing argument. Only the name travels: Pack writes the two empire
 * indices and then the name as a plain string, and Unpack restores them in the same order, turning
 * the string back into a StaticString.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeDiplomaticRelationState : Cyrotor.Unity.Game.Orders.Order
{
	public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, DiplomaticRelationState newDiplomaticRelationState)
	{
		// Only the state's Name is kept, so the object is needed just long enough to read it.
		if (newDiplomaticRelationState == null)
		{
			throw new ArgumentNullException("newDiplomaticRelationState");
		}
		this.InitiatorEmpireIndex = initiatorEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.NewDiplomaticRelationStateName = newDiplomaticRelationState.Name;
	}

	public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, StaticString newDiplomaticRelationStateName)
	{
		if (StaticString.IsNullOrEmpty(newDiplomaticRelationStateName))
		{
			throw new ArgumentNullException("newDiplomaticRelationStateName");
		}
		this.InitiatorEmpireIndex = initiatorEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.NewDiplomaticRelationStateName = newDiplomaticRelationStateName;
	}
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeDiplomaticRelationState";

	[Order.Flow(Order.Control.Master)]
	public int InitiatorEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Master)]
	public int TargetEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Master)]
	public StaticString NewDiplomaticRelationStateName { get; private set; }
	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticRelationState.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The assert restates the rule the second constructor enforces, and it checks the name
		// before the order's own fields are written.
		Diagnostics.Assert(!StaticString.IsNullOrEmpty(this.NewDiplomaticRelationStateName));
		writer.Write(this.InitiatorEmpireIndex);
		writer.Write(this.TargetEmpireIndex);
		writer.Write(this.NewDiplomaticRelationStateName.ToString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", initiator empire index: {0}, target empire index: {1}, new diplomatic relation: {2}", this.InitiatorEmpireIndex, this.TargetEmpireIndex, this.NewDiplomaticRelationStateName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InitiatorEmpireIndex = reader.ReadInt32();
		this.TargetEmpireIndex = reader.ReadInt32();
		this.NewDiplomaticRelationStateName = (StaticString)reader.ReadString();
	}
}
