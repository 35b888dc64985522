using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Order that buys out a pillar and places it at a target position. The Write-flagged members are
/// supplied by the caller. The Read-flagged members start empty and travel back filled in.
/// </summary>
public class OrderBuyoutAndActivatePillar : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// The definition name is checked here because Pack writes it with BinaryWriter.Write(string),
	/// which throws on null.
	/// </summary>
	public OrderBuyoutAndActivatePillar(int empireIndex, string pillarDefinitionName, WorldPosition targetPosition)
	{
		if (string.IsNullOrEmpty(pillarDefinitionName))
		{
			throw new System.ArgumentNullException("pillarDefinitionName", "String argument is null or empty.");
		}

		this.EmpireIndex = empireIndex;
		this.PillarDefinitionName = pillarDefinitionName;
		// Zero until a value is filled in, so a freshly built order packs a GUID of 0.
		this.PillarGameEntityGUID = GameEntityGUID.Zero;
		this.TargetPosition = targetPosition;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderBuyoutAndActivatePillar";

	[Flow(Control.Write)]
	public int EmpireIndex { get; private set; }

	[Flow(Control.Write)]
	public string PillarDefinitionName { get; private set; }

	[Flow(Control.Write)]
	public WorldPosition TargetPosition { get; set; }

	[Flow(Control.Read)]
	public GameEntityGUID PillarGameEntityGUID { get; set; }
	[Flow(Control.Read)]
	public ConstructionResourceStock[] ConstructionResourceStocks { get; set; }

	public override StaticString Path
	{
		get { return OrderBuyoutAndActivatePillar.AuthenticationPath; }
	}

	/// <summary>
	/// Field order here must match Unpack exactly. Derived orders append their own fields after
	/// this block, so nothing may be written after the stock list.
	/// </summary>
	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.EmpireIndex);
		writer.Write(this.PillarDefinitionName);
		writer.Write((System.UInt64)this.PillarGameEntityGUID);
		// Row then Column. Unpack reads them back as two Int16 values in that same order.
		writer.Write(this.TargetPosition.Row);
		writer.Write(this.TargetPosition.Column);


		int index;

		// A null array is sent as a count of 0, and Unpack turns a count of 0 back into null. An
		// empty array therefore comes back as null, not as an empty array.
		if (ConstructionResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(ConstructionResourceStocks.Length);
			for (index = 0; index < ConstructionResourceStocks.Length; index++)
			{
				if (ConstructionResourceStocks[index] == null)
				{
					// A null entry is written as an Int32 zero. Its four zero bytes read back as
					// the float 0.0, which fails the stock > 0 test, so the entry comes back as
					// null and no name is read.
					writer.Write(0);
				}
				else
				{
					// The stock goes out as a float and, when above zero, is followed by the property
					// name. Unpack reads the name only when that stock is above zero.
					writer.Write(ConstructionResourceStocks[index].Stock);
					if (ConstructionResourceStocks[index].Stock > 0)
						writer.Write((string)ConstructionResourceStocks[index].PropertyName);
				}
			}
		}
	}

	/// <summary>
	/// Reads fields in the order Pack wrote them. A subclass reads its own fields only after this
	/// returns.
	/// </summary>
	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		this.EmpireIndex = reader.ReadInt32();
		this.PillarDefinitionName = reader.ReadString();
		this.PillarGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.TargetPosition = new WorldPosition(row, column);



		int count = reader.ReadInt32();
		if (count > 0) // not 0 or -1
		{
			List<ConstructionResourceStock> stocks = new List<ConstructionResourceStock>();
			for (int index = 0; index < count; index++)
			{
				float stock = reader.ReadSingle();
				ConstructionResourceStock resourceStock = null;
				// A zero or negative stock marks an empty slot, so no name is read and the slot
				// becomes null. The array keeps its length and positions; for example, a count of
				// 3 with a middle stock of 0 gives { stock, null, stock }.
				if (stock > 0)
				{
					string propertyName = reader.ReadString();
					// The second constructor argument is passed as null. Only the name and the
					// stock survive transmission.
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

/// <summary>
/// Pillar buyout carried out by an army action. Its fields are appended after the complete base
/// payload.
/// </summary>
public class OrderBuyoutAndActivatePillarThroughArmy : OrderBuyoutAndActivatePillar
{
	public OrderBuyoutAndActivatePillarThroughArmy(int empireIndex, string pillarDefinitionName, WorldPosition targetPosition)
		: base(empireIndex, pillarDefinitionName, targetPosition)
	{
		// Starts as StaticString.Empty rather than null, because Pack calls ToString on it.
		this.ArmyActionName = StaticString.Empty;
	}

	public static new StaticString AuthenticationPath = "GameServer/OrderBuyoutAndActivatePillarThroughArmy";

	[Flow(Control.Write)]
	public StaticString ArmyActionName { get; set; }
	[Flow(Control.Write)]
	public float ArmyActionCooldownDuration { get; set; }
	[Flow(Control.Write)]
	public GameEntityGUID ArmyGUID { get; set; }
	[Flow(Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	/// <summary>
	/// The base payload comes first, including its variable-length stock list, so these four fields
	/// always sit after that list. Unpack must read them in this order: GUID, name, points,
	/// cooldown.
	/// </summary>
	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)this.ArmyGUID);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ArmyActionName = (StaticString)reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
	}
}

/// <summary>
/// Order that buys out a terraforming device and places it through an army action.
/// </summary>
public class OrderBuyoutAndPlaceTerraformationDevice : Cyrotor.Unity.Game.Orders.Order
{
	public OrderBuyoutAndPlaceTerraformationDevice(int empireIndex,
		GameEntityGUID armyGuid, StaticString armyActionName, string terraformDeviceDefinitionName)
	{
		// Both checks run before any field is assigned, so an invalid call leaves no partly built
		// order.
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
		// Pack calls ToString on this value, so it must not be null.
		this.ArmyActionName = armyActionName;
		this.TerraformDeviceDefinitionName = terraformDeviceDefinitionName;
		// Zero until a value is filled in.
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

	/// <summary>
	/// Field order is: empire, army, action name, device name, device GUID, then the stock list.
	/// Unpack mirrors that order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.EmpireIndex);
		writer.Write((UInt64)this.ArmyGuid);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.TerraformDeviceDefinitionName);
		writer.Write((UInt64)this.TerraformDeviceGameEntityGUID);

		// The stock list uses the same encoding as the pillar order. Null and empty arrays both go
		// out as a count of 0, and a null entry goes out as a zero that reads back as stock 0.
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
		if (count > 0) // not 0 or -1
		{
			List<ConstructionResourceStock> stocks = new List<ConstructionResourceStock>();
			for (int index = 0; index < count; index++)
			{
				float stock = reader.ReadSingle();
				ConstructionResourceStock resourceStock = null;
				// Only a positive stock is followed by a name on the wire. Any other value gives a
				// null slot that keeps its place in the array.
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

/// <summary>
/// Spends currency to finish a construction queued in a city.
/// </summary>
public class OrderBuyoutConstruction : Order
{
	public OrderBuyoutConstruction(int empireIndex, GameEntityGUID cityGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
		// The city is the context that holds the construction queue.
		ContextGUID = cityGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutConstruction";

	public GameEntityGUID ContextGUID { get; private set; }
	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderBuyoutConstruction.AuthenticationPath; }
	}

	/// <summary>
	/// Not set by the constructor. It is sent with whatever value it holds, 0 by default.
	/// </summary>
	public float BuyoutCost { get; set; }

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, contruction guid: {1:X8}, buyout cost: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.BuyoutCost);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The construction GUID goes before the city GUID on the wire, the reverse of the
		// constructor's parameter order.
		writer.Write((UInt64)ConstructionGameEntityGUID);
		writer.Write((UInt64)ContextGUID);
		writer.Write(BuyoutCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		BuyoutCost = reader.ReadSingle();
	}
}

/// <summary>
/// Buys out a spell during a battle encounter and plays it at a target position.
/// </summary>
public class OrderBuyoutSpellAndPlayBattleAction : Cyrotor.Unity.Game.Orders.Order
{
	public OrderBuyoutSpellAndPlayBattleAction(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid,
		WorldPosition targetPosition, SpellDefinition spellDefinition)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}
		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}
		if (!targetPosition.IsValid)
		{
			throw new ArgumentNullException("Target position is not valid.");
		}
		if (spellDefinition == null)
		{
			throw new ArgumentNullException("spellDefinition");
		}

		ContenderGUID = contenderGuid;
		EncounterGUID = encounterGuid;
		TargetPosition = targetPosition;
		// Only the name is kept, so Pack and Unpack never need the definition object itself.
		SpellDefinitionName = spellDefinition.Name;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderBuyoutSpellAndPlayBattleAction";

	[Flow(Control.Write)]
	public StaticString SpellDefinitionName { get; private set; }
	[Flow(Control.Write)]
	public GameEntityGUID ContenderGUID { get; private set; }
	[Flow(Control.Write)]
	public GameEntityGUID EncounterGUID { get; set; }
	[Flow(Control.Write)]
	public WorldPosition TargetPosition { get; private set; }
	[Flow(Control.ReadWrite)]
	public ConstructionResourceStock[] ConstructionResourceStocks { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		// Base fields are written before the null check on writer.
		base.Pack(writer);

		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}

		// Field order is: encounter, contender, row, column, spell name, then the stock list.
		writer.Write((UInt64)this.EncounterGUID);
		writer.Write((UInt64)this.ContenderGUID);
		writer.Write(this.TargetPosition.Row);
		writer.Write(this.TargetPosition.Column);
		writer.Write(this.SpellDefinitionName.ToString());

		int index;
		if (ConstructionResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			// A count of 0 stands for both a null and an empty array, and Unpack returns null for
			// either.
			writer.Write(ConstructionResourceStocks.Length);
			for (index = 0; index < ConstructionResourceStocks.Length; index++)
			{
				if (ConstructionResourceStocks[index] == null)
				{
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

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8}.", this.EncounterGUID);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		if (reader == null)
		{
			throw new System.ArgumentNullException("reader");
		}

		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();

		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.TargetPosition = new WorldPosition(row, column);

		this.SpellDefinitionName = (StaticString)reader.ReadString();

		// A non-positive count leaves the array null. A positive count yields an array of exactly
		// that length, with null in each slot whose stock was zero or less.
		int count = reader.ReadInt32();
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

/// <summary>
/// Buys a quantity of a tradable. Price and tendency are Read fields that come back filled in.
/// </summary>
public class OrderBuyoutTradable : Order
{
	public OrderBuyoutTradable(int empireIndex, ulong tradableUID, float quantity) : base(empireIndex)
	{
		TradableUID = tradableUID;
		Quantity = quantity;
	}

	public static StaticString AuthenticationPath = "DepartmentOfPlanificationAndDevelopment/OrderBuyTradable";

	[Flow(Control.Read)]
	public float Price { get; set; }
	[Flow(Control.Write)]
	public float Quantity { get; private set; }
	[Flow(Control.Write)]
	public ulong TradableUID { get; private set; }
	[Flow(Control.Read)]
	public float UpdatedTradableCategoryTendency { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", tradable uid: {0:X8}, quantity: {1}", this.TradableUID, this.Quantity);
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		// The uid is written as a raw ulong, with no GameEntityGUID conversion.
		writer.Write(this.TradableUID);
		writer.Write(this.Quantity);
		// Price and tendency are sent even on the outgoing order, so their defaults of 0 travel
		// until they are filled in.
		writer.Write(this.Price);
		writer.Write(this.UpdatedTradableCategoryTendency);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		this.TradableUID = reader.ReadUInt64();
		this.Quantity = reader.ReadSingle();
		this.Price = reader.ReadSingle();
		this.UpdatedTradableCategoryTendency = reader.ReadSingle();
	}
}

/// <summary>
/// Buys a tradable unit. Its fields are appended after the base tradable fields.
/// </summary>
public class OrderBuyoutTradableUnit : OrderBuyoutTradable
{
	public OrderBuyoutTradableUnit(int empireIndex, ulong tradableUID, float quantity, GameEntityGUID destination) : base(empireIndex, tradableUID, quantity)
	{
		Destination = destination;
		// Invalid until a spawn location is filled in. Its row and column are still written as
		// they stand.
		this.SpawnLocation = WorldPosition.Invalid;
	}

	[Flow(Control.Write)]
	public GameEntityGUID Destination { get; set; }
	[Flow(Control.Read)]
	public WorldPosition SpawnLocation { get; set; }
	[Flow(Control.Read)]
	public GameEntityGUID SpawnNewArmyGUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		// Order is destination, spawn row, spawn column, then the new army GUID. Unpack mirrors
		// that order.
		writer.Write((UInt64)Destination);
		writer.Write(this.SpawnLocation.Row);
		writer.Write(this.SpawnLocation.Column);
		writer.Write((UInt64)this.SpawnNewArmyGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", tradable unit uid: {0:X8}, quantity: {1}, destination: {2:X8}", this.TradableUID, this.Quantity, this.Destination);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		Destination = (GameEntityGUID)reader.ReadUInt64();

		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.SpawnLocation = new WorldPosition(row, column);

		SpawnNewArmyGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}

/// <summary>
/// Removes a queued construction from its context.
/// </summary>
public class OrderCancelConstruction : Order
{
	public OrderCancelConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
		ContextGUID = contextGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderCancelConstruction";

	public GameEntityGUID ContextGUID { get; private set; }
	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelConstruction.AuthenticationPath; }
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", context guid: {0:X8}, contruction guid: {1:X8}", this.ContextGUID, this.ConstructionGameEntityGUID);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// The construction GUID goes before the context GUID, the same order
		// OrderBuyoutConstruction uses.
		writer.Write((UInt64)ConstructionGameEntityGUID);
		writer.Write((UInt64)ContextGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}

public class OrderCancelMove : Order
{
	public OrderCancelMove(int empireIndex, Army army) : base(empireIndex)
	{
		if (army == null)
		{
			throw new System.ArgumentNullException("army");
		}
		this.GameEntityGUID = army.GUID;
	}

	/// <summary>
	/// Rejects an invalid GUID up front, so a cancel is never sent for no army.
	/// </summary>
	public OrderCancelMove(int empireIndex, GameEntityGUID armyGUID) : base(empireIndex)
	{
		if (!armyGUID.IsValid)
		{
			throw new System.InvalidOperationException("army");
		}
		this.GameEntityGUID = armyGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderCancelMove";

	public GameEntityGUID GameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelMove.AuthenticationPath; }
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)this.GameEntityGUID);
	}

	public override string ToString()
	{
		return base.ToString() + "Army = " + this.GameEntityGUID;
	}

	public override void Unpack(  BinaryReader reader)
	{
		base.Unpack(reader);

		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}

public class OrderCancelResearch : Order
{
	/// <summary>
	/// The research is identified through a field named ConstructionGameEntityGUID.
	/// </summary>
	public OrderCancelResearch(int empireIndex, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderCancelResearch";

	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelResearch.AuthenticationPath; }
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)ConstructionGameEntityGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", research guid: {0:X8}", this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}

/// <summary>
/// JailerEmpireIndex travels as an Int32 after the unit GUID.
/// </summary>
public class OrderCaptureHero : Order
{
	public OrderCaptureHero(int empireIndex, GameEntityGUID unitGuid, int jailerEmpireIndex) : base(empireIndex)
	{
		this.UnitGuid = unitGuid;
		this.JailerEmpireIndex = jailerEmpireIndex;
	}

	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderCaptureHero";

	[Flow(Control.Write)]
	public GameEntityGUID UnitGuid { get; set; }
	public int JailerEmpireIndex { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((System.UInt64)this.UnitGuid);
		writer.Write(this.JailerEmpireIndex);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitGuid = (GameEntityGUID)reader.ReadUInt64();
		this.JailerEmpireIndex = reader.ReadInt32();
	}
}
public class OrderCaptureHeroByInfiltration : Order, IOrderByInfiltration
{
	public OrderCaptureHeroByInfiltration(int empireIndex, GameEntityGUID cityGuid, string infiltrationActionName) : base (empireIndex)
	{
		InfiltratedCityGUID = cityGuid;
		InfiltrationActionName = infiltrationActionName;
	}

	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderCaptureHeroByInfiltration";

	public GameEntityGUID InfiltratedCityGUID { get; set; }
	public string InfiltrationActionName { get; set; }
	public ConstructionCost[] InfiltrationCosts { get; set; }
	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; set; }
	public float AntiSpyParameter { get; set; }

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	/// <summary>
	/// After the base fields, the shared infiltration helper writes the infiltration members.
	/// Unpack relies on that same helper to read them back symmetrically.
	/// </summary>
	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		IOrderByInfiltrationExtension.Pack(this, writer);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		IOrderByInfiltrationExtension.Unpack(this, reader);
	}
}
public class OrderChangeAdministrationSpeciality : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// A non-empty speciality turns AI administration on. An empty one leaves the flag at its
	/// default of false, which the ToString override reports as disabled.
	/// </summary>
	public OrderChangeAdministrationSpeciality(GameEntityGUID cityGuid, StaticString administrationSpeciality)
	{
		CityGuid = cityGuid;

		if (administrationSpeciality != StaticString.Empty)
		{
			EnableAdministrationByAI = true;
		}

		AdministrationSpeciality = administrationSpeciality;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderChangeAdministrationSpeciality";

	/// <summary>
	/// Shared name constant. It has no effect on the Pack or Unpack of this order.
	/// </summary>
	public static StaticString AdministrationByAIActivated = "EnableAIOnPlayerCity";

	[Flow(Control.Write)]
	public GameEntityGUID CityGuid { get; set; }
	[Flow(Control.Write)]
	public StaticString AdministrationSpeciality { get; set; }
	[Flow(Control.Write)]
	public bool EnableAdministrationByAI { get; set; }


	public override StaticString Path
	{
		get { return OrderChangeAdministrationSpeciality.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)CityGuid);
		// The speciality must not be null, because ToString is called on it. StaticString.Empty is
		// the value that means disabled.
		writer.Write(AdministrationSpeciality.ToString());
		writer.Write(this.EnableAdministrationByAI);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		CityGuid = (GameEntityGUID)reader.ReadUInt64();
		AdministrationSpeciality = (StaticString)reader.ReadString();
		this.EnableAdministrationByAI = reader.ReadBoolean();
	}

	public override string ToString()
	{
		if (EnableAdministrationByAI)
		{
			return base.ToString() + string.Format(", city guid: {0:X8}, Administration Speciality enabled: {1}.", CityGuid, AdministrationSpeciality);
		}
		else
		{
			return base.ToString() + string.Format(", city guid: {0:X8}, Administration Speciality disabled.", CityGuid);
		}
	}
}
public class OrderChangeContenderState : Cyrotor.Unity.Game.Orders.Order
{
	public OrderChangeContenderState(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, ContenderState contenderState)
	{
		EncounterGUID = encounterGuid;
		ContenderGUID = contenderGuid;
		this.ContenderState = contenderState;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderChangeContenderState";

	[Flow(Control.Write)]
	public GameEntityGUID ContenderGUID { get; set; }
	[Flow(Control.Write)]
	public GameEntityGUID EncounterGUID { get; set; }
	[Flow(Control.Write)]
	public ContenderState ContenderState { get; set; }

	public override StaticString Path
	{
		get { return OrderChangeContenderState.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)EncounterGUID);
		writer.Write((UInt64)ContenderGUID);
		// The state is sent as a short, so its enum values must fit in Int16. Unpack casts the
		// short back to ContenderState without any range check.
		writer.Write((short)this.ContenderState);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderState = (ContenderState)reader.ReadInt16();
	}
}
public class OrderChangeDryDockWorldPosition : Order
{
	public OrderChangeDryDockWorldPosition(int empireIndex, GameEntityGUID cityGUID, WorldPosition worldposition) : base(empireIndex)
	{
		// The city GUID is checked, while the position is taken without a check.
		if (!cityGUID.IsValid)
		{
			throw new System.InvalidOperationException("city");
		}
		this.GameEntityGUID = cityGUID;
		this.WorldPosition = worldposition;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeDryDockWorldPosition";

	public GameEntityGUID GameEntityGUID { get; private set; }
	public WorldPosition WorldPosition { get; private set; }

	public override StaticString Path
	{
		get { return OrderChangeDryDockWorldPosition.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)this.GameEntityGUID);
		// Row then Column, read back as two Int16 values in that order.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
	}

	public override string ToString()
	{
		return base.ToString() + "City = " + this.GameEntityGUID;
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();

		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
	}

}
