/*
 * Turns a list of units into parallel arrays indexed by unit position: design barcode, GUID as
 * UInt64, level as Int16, and unlocked skill levels keyed by skill name. Pack writes the unit
 * count and then, for each unit, those four entries, with the skill dictionary written as a count
 * followed by name/level pairs. Unpack reads them back and builds new dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnits : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderReplicateMarketplaceUnits");

	#endregion

	#region Constructor

	public OrderReplicateMarketplaceUnits(List<Unit> units)
	{
		if (units == null)
		{
			throw new ArgumentNullException("units");
		}

		this.Barcodes = new UInt64[units.Count];
		this.GameEntityGUIDs = new UInt64[units.Count];
		this.Levels = new Int16[units.Count];
		// All four arrays share one length, so index i describes the same unit in each of them.
		this.UnlockedSkills = new Dictionary<StaticString, int>[units.Count];

		for (int i = 0; i < units.Count; i++)
		{
			this.Barcodes[i] = units[i].UnitDesign.Barcode;
			this.GameEntityGUIDs[i] = (UInt64)units[i].GUID;
			// Levels are narrowed to short, so the stream holds two bytes per level.
			this.Levels[i] = (short)units[i].Level;
			// Pack enumerates this dictionary for every unit, so it must not be null.
			this.UnlockedSkills[i] = units[i].UnlockedSkillLevelBySkillName;
		}
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Game)]
	public UInt64[] Barcodes { get; private set; }

	[Flow(Order.Control.Game)]
	public UInt64[] GameEntityGUIDs { get; private set; }

	[Flow(Order.Control.Game)]
	public Int16[] Levels { get; private set; } 
	
	[Flow(Order.Control.Game)]
	public Dictionary<StaticString, int>[] UnlockedSkills { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderReplicateMarketplaceUnits.AuthenticationPath;
		}
	}

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Barcodes.Length);
		for (int i = 0; i < this.Barcodes.Length; i++)
		{
			writer.Write(this.Barcodes[i]);
			writer.Write(this.GameEntityGUIDs[i]);
			writer.Write(this.Levels[i]);
			writer.Write(this.UnlockedSkills[i].Count);
			foreach (KeyValuePair<StaticString, int> skill in this.UnlockedSkills[i])
			{
				writer.Write(skill.Key.ToString());
				writer.Write(skill.Value);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The first Int32 is the unit count written by Pack, and it sizes all four arrays.
		int byteCount = reader.ReadInt32();
		this.Barcodes = new UInt64[byteCount];
		this.GameEntityGUIDs = new UInt64[byteCount];
		this.Levels = new Int16[byteCount];
		this.UnlockedSkills = new Dictionary<StaticString, int>[byteCount];
		
		for (int i = 0; i < byteCount; i++)
		{
			this.Barcodes[i] = reader.ReadUInt64();
			this.GameEntityGUIDs[i] = reader.ReadUInt64();
			this.Levels[i] = reader.ReadInt16();
			int numberOfSills = reader.ReadInt32();
			this.UnlockedSkills[i] = new Dictionary<StaticString, int>();

			for (int j = 0; j < numberOfSills; j++)
			{
				// Dictionary.Add throws if the stream repeats a skill name for the same unit.
				this.UnlockedSkills[i].Add((StaticString)reader.ReadString(), reader.ReadInt32());
			}
		}
	}

	#endregion
}
