/*
 * Marks a contender as ready for the next round of an encounter. Pack writes the encounter guid
 * and then the contender guid as ulongs after the base fields, and Unpack reads them back in that
 * order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReadyForNextRound : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderReadyForNextRound";

	[Flow(Control.Client)]
	public GameEntityGUID ContenderGUID
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	public override StaticString Path => OrderReadyForNextRound.AuthenticationPath;

	/// <summary>
	/// The guids are stored as given, without the validity checks made by
	/// OrderIncludeContenderInEncounter.
	/// </summary>
	public OrderReadyForNextRound(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
