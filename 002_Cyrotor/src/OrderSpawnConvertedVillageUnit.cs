/*
 * Asks to spawn units from a converted village. The village guid and the number of units to create
 * go in, and the server-side fields add an outside unit count and the guids of the spawned
 * entities. Only the village guid, the outside count and the guid list go on the wire;
 * UnitsToCreateCount is set only by the constructor. The guid count travels as a single byte read
 * before the guids.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnConvertedVillageUnit : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderSpawnConvertedVillageUnit";

	public GameEntityGUID VillageGUID
	{
		get;
		private set;
	}

	[Flow(Control.Server)]
	public GameEntityGUID[] GameEntityGUIDs
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public int OutsideUnitsToCreateCount
	{
		get;
		set;
	}

	public int UnitsToCreateCount
	{
		get;
		private set;
	}

	public override StaticString Path => OrderSpawnConvertedVillageUnit.AuthenticationPath;

	/// <summary>
	/// The empire index goes to the base constructor rather than to a property of this class.
	/// </summary>
	public OrderSpawnConvertedVillageUnit(int empireIndex, int unitsToCreateCount, GameEntityGUID villageGuid) : base(empireIndex)
	{
		this.VillageGUID = villageGuid;
		this.UnitsToCreateCount = unitsToCreateCount;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.VillageGUID);
		writer.Write(this.OutsideUnitsToCreateCount);
		if (this.GameEntityGUIDs != null)
		{
			// The count takes one byte, matching the ReadByte in Unpack; a null array writes 0 and
			// no guids.
			writer.Write((byte)this.GameEntityGUIDs.Length);
			for (int i = 0; i < this.GameEntityGUIDs.Length; i++)
			{
				writer.Write((ulong)this.GameEntityGUIDs[i]);
			}
		}
		else
		{
			writer.Write((byte)0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.VillageGUID = (GameEntityGUID)reader.ReadUInt64();
		this.OutsideUnitsToCreateCount = reader.ReadInt32();
		int guidCount = reader.ReadByte();
		// With a count of 0 the array is not assigned and keeps whatever value it had.
		if (guidCount > 0)
		{
			this.GameEntityGUIDs = new GameEntityGUID[guidCount];
			for (int i = 0; i < guidCount; i++)
			{
				// Writes each guid straight into its array slot through a ref local.
				ref GameEntityGUID reference = ref this.GameEntityGUIDs[i];
				reference = (GameEntityGUID)reader.ReadUInt64();
			}
		}
	}
}
