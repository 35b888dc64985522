/*
 * Describes a sell-out order for boosters. It carries a booster definition name and the GUIDs of
 * the booster entities. The constructor validates its inputs, copies the GUID array and sets
 * Quantity to the number of GUIDs. Pack and Unpack add the name and the count-prefixed GUIDs after
 * the base sell-out fields.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderSelloutTradableBooster : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableBooster");

	[Flow(Order.Control.Read)]
	public string BoosterDefinitionName { get; private set; }

	[Flow(Order.Control.Read)]
	public GameEntityGUID[] GameEntityGUIDs { get; set; }

	public override StaticString Path => AuthenticationPath;

	public OrderSelloutTradableBooster(int empireIndex, StaticString boosterDefinitionName, GameEntityGUID[] gameEntityGUIDs)
		: base(empireIndex)
	{
		// A null or empty name throws ArgumentException and a null array throws
		// ArgumentNullException. An empty array only logs an error, so construction still
		// completes with Quantity 0.
		if (StaticString.IsNullOrEmpty(boosterDefinitionName))
		{
			throw new ArgumentException("Booster definition name is either null or empty.", "boosterDefinitionName");
		}
		if (gameEntityGUIDs == null)
		{
			throw new ArgumentNullException("gameEntityGUIDs");
		}
		if (gameEntityGUIDs.Length == 0)
		{
			Cyrotor.Diagnostics.LogError("Array of game entity guids is empty.");
		}
		// The clone means later changes to the caller's array do not alter this order. For
		// example, passing three GUIDs gives a private three-element copy and Quantity 3.
		GameEntityGUIDs = (GameEntityGUID[])gameEntityGUIDs.Clone();
		base.Quantity = gameEntityGUIDs.Length;
		BoosterDefinitionName = (string)boosterDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// BoosterDefinitionName must be non-null here. That always holds after the constructor,
		// whose check rejects null and empty names.
		writer.Write(BoosterDefinitionName.ToString());
		writer.Write(GameEntityGUIDs.Length);
		for (int i = 0; i < GameEntityGUIDs.Length; i++)
		{
			writer.Write((ulong)GameEntityGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		BoosterDefinitionName = reader.ReadString();
		// The count read from the stream sizes the array, and a count of zero gives an empty
		// array.
		GameEntityGUIDs = new GameEntityGUID[reader.ReadInt32()];
		for (int i = 0; i < GameEntityGUIDs.Length; i++)
		{
			GameEntityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
