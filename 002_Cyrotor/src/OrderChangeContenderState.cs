/*
 * Asks to change one contender's state within an encounter, carrying the encounter id, the
 * contender id and the new state.
 */
using System;
using Cyrotor;

public class OrderChangeContenderState : Cyrotor.Unity.Game.Orders.Order
{
	public OrderChangeContenderState(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderState contenderState)
	{
		// Neither id is checked; both are stored as given.
		EncounterGUID = encounterGuid;
		ContenderGUID = contenderGuid;
		this.ContenderState = contenderState;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderChangeContenderState";

	[Flow(Control.Write)]
	public GameEntityGUID ContenderGUID { get; set; }
	[Flow(Control.Write)]
	public GameEntityGUID EncounterGUID { get; set; }
	[Flow(Control.Write)]
	public ContenderState ContenderState { get; set; }

	public override StaticString Path
	{
		get { return OrderChangeContenderState.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)EncounterGUID);
		writer.Write((UInt64)ContenderGUID);
		// The state is sent as a 16-bit value and cast back from ReadInt16, so its values must fit
		// in a short to survive the round trip.
		writer.Write((short)this.ContenderState);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderState = (ContenderState)reader.ReadInt16();
	}
}
