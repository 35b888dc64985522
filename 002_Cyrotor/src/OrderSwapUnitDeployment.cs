/*
 * Asks to swap the deployment of two units belonging to a contender in an encounter, and carries
 * back each unit's final position. The constructor sets both final positions to
 * WorldPosition.Invalid until they are filled. Pack writes four guids (encounter, contender, unit
 * 1, unit 2) and then each final position as row and column. Unpack reads them in that order, so
 * the positions are always in the stream even while still Invalid.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSwapUnitDeployment : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderSwapUnitDeployment";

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

	public override StaticString Path => OrderSwapUnitDeployment.AuthenticationPath;

	[Flow(Control.Client)]
	public GameEntityGUID Unit1GUID
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public WorldPosition FinalUnit1Position
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID Unit2GUID
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public WorldPosition FinalUnit2Position
	{
		get;
		set;
	}

	public OrderSwapUnitDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unit1Guid, GameEntityGUID unit2Guid)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUID = contenderGuid;
		this.Unit1GUID = unit1Guid;
		this.Unit2GUID = unit2Guid;
		this.FinalUnit1Position = WorldPosition.Invalid;
		this.FinalUnit2Position = WorldPosition.Invalid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write((ulong)this.Unit1GUID);
		writer.Write((ulong)this.Unit2GUID);
		// Row and column must go out as shorts, because Unpack reads each with ReadInt16.
		writer.Write(this.FinalUnit1Position.Row);
		writer.Write(this.FinalUnit1Position.Column);
		writer.Write(this.FinalUnit2Position.Row);
		writer.Write(this.FinalUnit2Position.Column);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Unit1GUID = (GameEntityGUID)reader.ReadUInt64();
		this.Unit2GUID = (GameEntityGUID)reader.ReadUInt64();
		// Each position is read as two Int16 values, row then column, matching the order Pack
		// writes them.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.FinalUnit1Position = new WorldPosition(row, column);
		// The same locals are reused for the second unit's position once the first has been built.
		row = reader.ReadInt16();
		column = reader.ReadInt16();
		this.FinalUnit2Position = new WorldPosition(row, column);
	}

	public override string ToString()
	{
		// Positions appear through WorldPosition's own ToString, so an Invalid position prints as
		// that value.
		return $"{base.ToString()}, Encounter {this.EncounterGUID:X8}, Contender {this.ContenderGUID:X8} - Unit {this.Unit1GUID:X8} ({this.FinalUnit1Position}) <-> Unit {this.Unit2GUID:X8} ({this.FinalUnit2Position}) .";
	}
}
