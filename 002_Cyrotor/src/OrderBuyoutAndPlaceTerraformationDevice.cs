/*
 * Asks for a terraformation device of a named definition to be bought out and placed through an
 * army action, carrying the army id and action name. Construction rejects a null or empty
 * definition name and an invalid army id. The device entity id starts at zero and travels with the
 * resource stock list in the same payload. Pack and Unpack share one order: base payload, empire
 * index, army id, action name, definition name, device id, stock list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderBuyoutAndPlaceTerraformationDevice : Cyrotor.Unity.Game.Orders.Order
{
	public OrderBuyoutAndPlaceTerraformationDevice(int empireIndex,
		GameEntityGUID armyGuid, StaticString armyActionName, string terraformDeviceDefinitionName)
	{
		if (string.IsNullOrEmpty(terraformDeviceDefinitionName))
		{
			throw new System.ArgumentNullException("terraformDeviceDefinitionName", "String argument is null or empty.");
		}
		if (!armyGuid.IsValid)
		{
			throw new System.ArgumentException("Army guid is not valid.");
		}

		this.EmpireIndex = empireIndex;
		this.ArmyGuid = armyGuid;
		// Stored as given; Pack calls ToString on it, so it must not be null when the order is
		// packed.
		this.ArmyActionName = armyActionName;
		this.TerraformDeviceDefinitionName = terraformDeviceDefinitionName;
		this.TerraformDeviceGameEntityGUID = GameEntityGUID.Zero;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderBuyoutAndPlaceTerraformationDevice";

	[Flow(Control.Write)]
	public int EmpireIndex { get; private set; }
	[Flow(Control.Write)]
	public StaticString ArmyActionName { get; set; }
	[Flow(Control.Write)]
	public GameEntityGUID ArmyGuid { get; set; }
	[Flow(Control.Write)]
	public string TerraformDeviceDefinitionName { get; private set; }

	[Flow(Control.Read)]
	public GameEntityGUID TerraformDeviceGameEntityGUID { get; set; }
	[Flow(Control.Read)]
	public ConstructionResourceStock[] ConstructionResourceStocks { get; set; }

	public override StaticString Path
	{
		get { return OrderBuyoutAndPlaceTerraformationDevice.AuthenticationPath; }
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.EmpireIndex);
		writer.Write((UInt64)this.ArmyGuid);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.TerraformDeviceDefinitionName);
		writer.Write((UInt64)this.TerraformDeviceGameEntityGUID);

		// Same stock layout as the pillar order: count first, with 0 for a null array, then for
		// each entry a float stock and, only when above zero, the property name.
		if (ConstructionResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(ConstructionResourceStocks.Length);
			for (int index = 0; index < ConstructionResourceStocks.Length; index++)
			{
				if (ConstructionResourceStocks[index] == null)
				{
					// An int 0 is four zero bytes, which Unpack reads as a float 0 and turns into
					// a null entry.
					writer.Write(0);
				}
				else
				{
					writer.Write(ConstructionResourceStocks[index].Stock);
					if (ConstructionResourceStocks[index].Stock > 0)
						writer.Write((string)ConstructionResourceStocks[index].PropertyName);
				}
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.EmpireIndex = reader.ReadInt32();
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ArmyActionName = (StaticString)reader.ReadString();
		this.TerraformDeviceDefinitionName = reader.ReadString();
		this.TerraformDeviceGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();



		int count = reader.ReadInt32();
		// A count of zero or less gives a null array. Stocks of zero or below become null entries,
		// so an array holding a stock of 0 comes back with a null in that slot.
		if (count > 0) // not 0 or -1
		{
			List<ConstructionResourceStock> stocks = new List<ConstructionResourceStock>();
			for (int index = 0; index < count; index++)
			{
				float stock = reader.ReadSingle();
				ConstructionResourceStock resourceStock = null;
				if (stock > 0)
				{
					string propertyName = reader.ReadString();
					resourceStock = new ConstructionResourceStock((StaticString)propertyName, null) { Stock = stock };
				}
				stocks.Add(resourceStock);
			}
			ConstructionResourceStocks = stocks.ToArray();
		}
		else
		{
			ConstructionResourceStocks = null;
		}

	}

}
