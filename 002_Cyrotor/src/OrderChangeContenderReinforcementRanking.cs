/*
 * Order that reassigns reinforcement positions for contenders in one encounter: entry i of the
 * contender array moves to entry i of the index array. The constructor rejects an invalid
 * encounter GUID, a null or empty contender array, any invalid contender GUID, and an index array
 * of a different length, so both arrays pair up after construction. Pack writes each array with a
 * 32-bit count in front. Unpack reads the counts back through ReadCount, which rejects counts that
 * are negative or larger than the bytes left.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderChangeContenderReinforcementRanking : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderChangeContenderReinforcementIndex";

	public OrderChangeContenderReinforcementRanking(GameEntityGUID encounterGuid, GameEntityGUID[] firstContenderGuids, int[] newIndexes)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (firstContenderGuids == null || firstContenderGuids.Length == 0)
		{
			throw new ArgumentException("Game entity array is not valid.", "firstContenderGuids");
		}
		for (int index = 0; index < firstContenderGuids.Length; index++)
		{
			if (!firstContenderGuids[index].IsValid)
			{
				throw new ArgumentException(string.Format("Contender [{0}] entity guid is not valid.", index), "firstContenderGuids");
			}
		}
		if (newIndexes == null || newIndexes.Length != firstContenderGuids.Length)
		{
			throw new ArgumentException("indexes array is not valid.", "newIndexes");
		}
		this.FirstContenderGUIDs = firstContenderGuids;
		this.NewIndexes = newIndexes;
		this.EncounterGUID = encounterGuid;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID[] FirstContenderGUIDs { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public int[] NewIndexes { get; private set; }

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeContenderReinforcementRanking.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.EncounterGUID);
		// Layout after the base fields is encounter GUID, contender count, GUIDs, index count,
		// then indexes; with two contenders that is 8 + 4 + 16 + 4 + 8 = 40 bytes.
		writer.Write(this.FirstContenderGUIDs.Length);
		for (int index = 0; index < this.FirstContenderGUIDs.Length; index++)
		{
			writer.Write((ulong)this.FirstContenderGUIDs[index]);
		}
		writer.Write(this.NewIndexes.Length);
		for (int index = 0; index < this.NewIndexes.Length; index++)
		{
			writer.Write(this.NewIndexes[index]);
		}
	}

	public override string ToString()
	{
		string reorder = string.Empty;
		for (int index = 0; index < this.FirstContenderGUIDs.Length; index++)
		{
			reorder += string.Format("set {0} at {1} ", this.FirstContenderGUIDs[index], this.NewIndexes[index]);
		}
		return base.ToString() + string.Format(", encounter guid: {0:X8} reorder contender: {1}", this.EncounterGUID, reorder);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		// Each contender GUID takes eight bytes, so ReadCount checks the count times eight against
		// what remains in the stream.
		int count = OrderChangeContenderReinforcementRanking.ReadCount(reader, sizeof(ulong));
		this.FirstContenderGUIDs = new GameEntityGUID[count];
		for (int index = 0; index < count; index++)
		{
			this.FirstContenderGUIDs[index] = (GameEntityGUID)reader.ReadUInt64();
		}
		count = OrderChangeContenderReinforcementRanking.ReadCount(reader, sizeof(int));
		// Both counts are sent, but the arrays must pair up as they do after construction, and
		// ToString indexes both with one loop, so a mismatch is treated as corrupt data.
		if (count != this.FirstContenderGUIDs.Length)
		{
			throw new InvalidDataException("Indexes count does not match contender count.");
		}
		this.NewIndexes = new int[count];
		for (int index = 0; index < count; index++)
		{
			this.NewIndexes[index] = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Reads a 32-bit element count and, when the stream can seek, checks it against the bytes
	/// left. For a count of 3 and an element size of 8, 24 bytes must remain, so a stream with 20
	/// left throws. The product is computed as a long, so a huge count cannot overflow int and slip
	/// past the check.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Element count is negative.");
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds the remaining data.");
		}
		return count;
	}
}
