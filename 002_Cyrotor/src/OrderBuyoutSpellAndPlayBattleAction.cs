/*
 * Asks to buy out a spell and play it as a battle action for one contender in an encounter, aimed
 * at a world position. The constructor rejects invalid encounter or contender ids, an invalid
 * position and a null spell definition. Construction resource stocks are not set by the
 * constructor and travel in the payload after the spell name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;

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
		// Only the definition's name is kept and serialized; the order does not hold the
		// definition object itself.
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
		base.Pack(writer);

		if (writer == null)
		{
			throw new System.ArgumentNullException("writer");
		}

		// Fields go out as encounter, contender, row, column, spell name, then the stock list.
		// Unpack reads them in exactly this order, and Row and Column must stay 16-bit to match
		// its ReadInt16 calls.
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
			writer.Write(ConstructionResourceStocks.Length);
			for (index = 0; index < ConstructionResourceStocks.Length; index++)
			{
				if (ConstructionResourceStocks[index] == null)
				{
					// A null entry becomes an int 0 on the wire, which is read back as a float 0
					// and so as a null entry.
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
		// Only the encounter id is added to the base text; contender, position and spell are left
		// out.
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

		int count = reader.ReadInt32();
		// A count of zero or less leaves the array null. For example, entries with stocks 5 and 0
		// are sent as count 2, then 5 with its name, then 0 alone, and arrive as one stock
		// followed by one null.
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
