/*
 * Reports an encounter by its GUID as an empire-controlled order; after the base fields, its only
 * payload is the GUID as a UInt64.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReportEncounter : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderReportEncounter");

	#endregion

	#region Constructor

	public OrderReportEncounter(GameEntityGUID guid)
	{
		this.EncounterGUID = guid;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Empire)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Unpack reads this UInt64 back and casts it to GameEntityGUID.
		writer.Write((UInt64)this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	#endregion
}
