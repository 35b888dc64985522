/*
 * Carries a request for an empire to create undead units for a garrison in an encounter, and
 * passes the empire index to the base Order. The GUIDs of the created units are held in an array
 * marked as server-controlled. Pack writes the garrison and encounter GUIDs, then a one-byte count
 * and the GUIDs, and Unpack reads the same layout back.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class OrderCreateUndeadUnits : Order
{
	public OrderCreateUndeadUnits(int empireIndex, int unitsToCreateCount, GameEntityGUID garrisonGUID, GameEntityGUID encounterGUID) : base(empireIndex)
	{
		this.GarrisonGUID = garrisonGUID;
		this.UnitsToCreateCount = unitsToCreateCount;
		this.EncounterGUID = encounterGUID;
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderCreateUndeadUnits");

	public GameEntityGUID GarrisonGUID { get; private set; }

	public GameEntityGUID EncounterGUID { get; private set; }

    [Order.Flow(Order.Control.Server)]
	public GameEntityGUID[] GameEntityGUIDs { get; set; }

    public int UnitsToCreateCount { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateUndeadUnits.AuthenticationPath;
		}
	}

    public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GarrisonGUID);
		writer.Write((ulong)this.EncounterGUID);
		// The count is a single byte, so Unpack reads it as a value from 0 to 255; a null array
		// writes 0.
		if (this.GameEntityGUIDs != null)
		{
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
		this.GarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		int guidCount = reader.ReadByte();
		// With a count of 0 the array is not assigned, so it keeps whatever value it held before
		// Unpack.
		if (guidCount > 0)
		{
			this.GameEntityGUIDs = new GameEntityGUID[guidCount];
			for (int i = 0; i < guidCount; i++)
			{
				GameEntityGUID[] gameEntityGUIDs = this.GameEntityGUIDs;
				GameEntityGUID gameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
				gameEntityGUIDs[i] = gameEntityGUID;
			}
		}
	}
}
