/*
 * Sends one battle action chosen for a contender in an encounter, naming the action user and the
 * initiating unit body by their names. It takes no empire index. The constructor reduces the
 * objects it receives to two GUIDs and two names, which are the only data Pack adds to the base
 * order and which Unpack reads back in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderPlayBattleAction : Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderPlayBattleAction");

	[Flow(Order.Control.ClientModifiableServerReadable)]
	public StaticString BattleActionUserName { get; private set; }

	[Flow(Order.Control.ClientModifiableServerReadable)]
	public GameEntityGUID ContenderGUID { get; private set; }

	[Flow(Order.Control.ClientModifiableServerReadable)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Flow(Order.Control.ClientModifiableServerReadable)]
	public StaticString InitiatorsBodyName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderPlayBattleAction.AuthenticationPath;
		}
	}

	/// <summary>
	/// Both GUIDs must report IsValid and both objects must be non-null, or the constructor throws
	/// before any property is set.
	/// </summary>
	public OrderPlayBattleAction(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, BattleActionUser battleActionUser, UnitBodyDefinition initiatorsBody)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		if (battleActionUser == null)
		{
			throw new ArgumentNullException("battleActionUser");
		}
		if (initiatorsBody == null)
		{
			throw new ArgumentNullException("initiatorsBody");
		}
		this.BattleActionUserName = battleActionUser.Name;
		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.InitiatorsBodyName = initiatorsBody.Name;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// Both names must be set before packing, because ToString is called on each of them next.
		Diagnostics.Assert(this.BattleActionUserName != null && this.InitiatorsBodyName != null);
		writer.Write(this.EncounterGUID);
		writer.Write(this.ContenderGUID);
		writer.Write(this.BattleActionUserName.ToString());
		writer.Write(this.InitiatorsBodyName.ToString());
	}

	public override string ToString()
	{
		// Only the encounter GUID and the action user name appear here; the contender and the body
		// name are left out of the text.
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle action user name: {1}.", this.EncounterGUID, this.BattleActionUserName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderGUID = reader.ReadUInt64();
		// The strings are assigned straight to the StaticString properties, mirroring the ToString
		// calls in Pack.
		this.BattleActionUserName = reader.ReadString();
		this.InitiatorsBodyName = reader.ReadString();
	}
}
