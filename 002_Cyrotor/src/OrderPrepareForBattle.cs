/*
 * Wraps a single encounter GUID in an order that the base Order machinery routes by its
 * authentication path. The GUID is written as a UInt64 after the base fields and read back from
 * the same position.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderPrepareForBattle : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderPrepareForBattle");

	#endregion

	#region Constructor

	public OrderPrepareForBattle(GameEntityGUID encounterGuid)
	{
		EncounterGUID = encounterGuid;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderPrepareForBattle.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)EncounterGUID);
	}

	public override string ToString()
	{
		// Appends the encounter GUID to the base description for logging.
		return base.ToString() + string.Format(", encounter guid: {0}", EncounterGUID);
	} 

	
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		EncounterGUID = (GameEntityGUID) reader.ReadUInt64();
	}

	#endregion
}
