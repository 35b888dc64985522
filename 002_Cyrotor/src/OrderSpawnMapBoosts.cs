/*
 * Describes a request to place map boosts at a list of positions, each named by a definition
 * string, together with a GUID array sized to the positions. All three arrays are serialized to a
 * binary stream as count-prefixed lists.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnMapBoosts : Order
{
	/// <summary>
	/// worldPositions must not be null, because its Length sizes the GUID array. For example, three
	/// positions give three GUID entries at their default value. The names array is not checked
	/// against the position count.
	/// </summary>
	public OrderSpawnMapBoosts(WorldPosition[] worldPositions, string[] mapBoostDefinitionNames)
	{
		this.WorldPositions = worldPositions;
		this.MapBoostDefinitionNames = mapBoostDefinitionNames;
		this.MapBoostsGUIDs = new GameEntityGUID[worldPositions.Length];
	}

	public static StaticString AuthenticationPath = "GameServer/OrderSpawnMapBoosts";

	public override StaticString Path
	{
		get { return OrderSpawnMapBoosts.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.Callback)]
	public GameEntityGUID[] MapBoostsGUIDs
	{
		get
		{
			// A null backing field reads as a new empty array, and the other two array properties
			// do the same, so Pack never meets null arrays.
			if (this.mapBoostsGUIDs != null)
			{ return this.mapBoostsGUIDs; }
			return new GameEntityGUID[0];
		}
		set { this.mapBoostsGUIDs = value; }
	}
	private GameEntityGUID[] mapBoostsGUIDs;

	[Order.Flow(Order.Control.Mandatory)]
	public WorldPosition[] WorldPositions
	{
		get
		{
			if (this.worldPositions != null)
			{ return this.worldPositions; }
			return new WorldPosition[0];
		}
		set { this.worldPositions = value; }
	}
	private WorldPosition[] worldPositions;

	[Order.Flow(Order.Control.Mandatory)]
	public string[] MapBoostDefinitionNames
	{
		get
		{
			if (this.mapBoostDefinitionNames != null)
			{ return this.mapBoostDefinitionNames; }
			return new string[0];
		}
		set { this.mapBoostDefinitionNames = value; }
	}
	private string[] mapBoostDefinitionNames;

	/// <summary>
	/// Each array goes out as an Int16 count followed by its elements: GUIDs as UInt64, positions
	/// as row then column, and names as length-prefixed strings.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((Int16)this.MapBoostsGUIDs.Length);
		for (int i = 0; i < this.MapBoostsGUIDs.Length; i++)
		{
			writer.Write((UInt64)this.MapBoostsGUIDs[i]);
		}

		writer.Write((Int16)this.WorldPositions.Length);
		for (int i = 0; i < this.WorldPositions.Length; i++)
		{
			writer.Write(this.WorldPositions[i].Row);
			writer.Write(this.WorldPositions[i].Column);
		}

		writer.Write((Int16)this.MapBoostDefinitionNames.Length);
		for (int i = 0; i < this.MapBoostDefinitionNames.Length; i++)
		{
			// BinaryWriter.Write(string) throws on a null entry, so every name in the array must
			// be non-null.
			writer.Write(this.MapBoostDefinitionNames[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// On unpack every array is sized from the stream, not from the positions count, so the
		// GUID array matches the positions only if it did when packed.
		Int16 length = reader.ReadInt16();
		this.MapBoostsGUIDs = new GameEntityGUID[length];
		for (int i = 0; i < length; i++)
		{
			this.MapBoostsGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		length = reader.ReadInt16();
		this.WorldPositions = new WorldPosition[length];
		for (int i = 0; i < this.WorldPositions.Length; i++)
		{
			Int16 row = reader.ReadInt16();
			Int16 column = reader.ReadInt16();
			this.WorldPositions[i] = new WorldPosition(row, column);
		}

		length = reader.ReadInt16();
		this.MapBoostDefinitionNames = new string[length];
		for (int i = 0; i < this.MapBoostDefinitionNames.Length; i++)
		{
			this.MapBoostDefinitionNames[i] = reader.ReadString();
		}
	}
}
