/*
 * Captures a unit profile's barcode, localization key, body reference, equipment set, profile
 * name, user-defined name and ability references, so they can be sent as a game-controlled order
 * and rebuilt from a binary stream. The constructor does not fill the ability references; callers
 * set that property afterwards, and a null value is sent as an empty list. Pack and Unpack share
 * one field order, which ends with the ability count and name/level pairs.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnitProfile : Order
{
	#region Private fields

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderReplicateMarketplaceUnitProfile");

	#endregion

	#region Constructor
	
	public OrderReplicateMarketplaceUnitProfile(UnitProfile unitProfile)
	{
		if (unitProfile == null)
		{
			throw new ArgumentNullException("unitProfile");
		}

		// A missing body reference becomes StaticString.Empty and a missing equipment set becomes
		// a new empty one; otherwise the Clone of the set is kept.
		this.UnitBodyDefinitionReference = unitProfile.UnitBodyDefinitionReference ?? StaticString.Empty;
		if (unitProfile.UnitEquipmentSet != null)
		{
			this.UnitEquipmentSet = unitProfile.UnitEquipmentSet.Clone() as UnitEquipmentSet;
		}
		else
		{
			this.UnitEquipmentSet = new UnitEquipmentSet();
		}
		this.Barcode = unitProfile.Barcode;
		this.LocalizationKey = unitProfile.LocalizationKey;
		this.UnitProfileName = unitProfile.Name;
		this.UserDefinedName = unitProfile.UserDefinedName;
	}

	#endregion

	#region Properties

	[Flow(Order.Control.Game)]
	public UInt64 Barcode { get; private set; }
	
	[Flow(Order.Control.Game)]
	public string LocalizationKey { get; private set; }
	
	public override StaticString Path
	{
		get
		{
			return OrderReplicateMarketplaceUnitProfile.AuthenticationPath;
		}
	} 

	[Flow(Order.Control.Game)]
	public StaticString UnitBodyDefinitionReference { get; private set; } 

	[Flow(Order.Control.Game)]
	public UnitEquipmentSet UnitEquipmentSet { get; private set; }

	[Flow(Order.Control.Game)]
	public UnitAbilityReference[] ProfileAbilityReferences { get; set; }

	[Flow(Order.Control.Game)]
	public StaticString UnitProfileName { get; private set; }
	
	[Flow(Order.Control.Game)]
	public string UserDefinedName { get; private set; }

	#endregion

	#region Methods

	public override void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		base.Pack(writer);
		writer.Write(this.Barcode);
		writer.Write(this.LocalizationKey.ToString());
		writer.Write(this.UnitBodyDefinitionReference.ToString());
		this.UnitEquipmentSet.Serialize(writer);
		writer.Write(this.UnitProfileName.ToString());
		writer.Write(this.UserDefinedName);

		// Each reference is written as its name string and then its level int, so two abilities
		// give count 2 followed by name, level, name, level.
		if (this.ProfileAbilityReferences == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.ProfileAbilityReferences.Length);
			for (int i = 0; i < this.ProfileAbilityReferences.Length; i++)
			{
				writer.Write((string)this.ProfileAbilityReferences[i].Name);
				writer.Write(this.ProfileAbilityReferences[i].Level);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		base.Unpack(reader);
		this.Barcode = reader.ReadUInt64();
		this.LocalizationKey = reader.ReadString();
		this.UnitBodyDefinitionReference = (StaticString)reader.ReadString();
		this.UnitEquipmentSet = new UnitEquipmentSet();
		this.UnitEquipmentSet.Deserialize(reader);
		this.UnitProfileName = (StaticString)reader.ReadString();
		this.UserDefinedName = reader.ReadString();
		// The count read here sizes the array, so an empty list comes back as a zero-length array,
		// never null.
		int i = reader.ReadInt32();
		this.ProfileAbilityReferences = new UnitAbilityReference[i];
		for (int j = 0; j < i; j++)
		{
			// C# evaluates arguments left to right, so the name is read before the level, matching
			// the order in Pack.
			this.ProfileAbilityReferences[j] = new UnitAbilityReference(reader.ReadString(), reader.ReadInt32());
		}
	}

	#endregion
}
