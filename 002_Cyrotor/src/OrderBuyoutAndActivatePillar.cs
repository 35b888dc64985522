/*
 * Describes a request to buy out a pillar of a named definition at a map position for an empire,
 * in a binary form that can be sent and rebuilt. The constructor fills the empire, definition name
 * and position. The pillar entity id starts at zero and the resource stock list starts unset, and
 * both travel in the same payload. Pack and Unpack must keep one field order: base payload, empire
 * index, definition name, pillar id, row, column, then the stock list.
 */
using System.Collections.Generic;
using Cyrotor;

public class OrderBuyoutAndActivatePillar : Cyrotor.Unity.Game.Orders.Order
{
	public OrderBuyoutAndActivatePillar(int empireIndex, string pillarDefinitionName, WorldPosition targetPosition)
	{
		// An empty name is rejected as well as null, so the ArgumentNullException also covers an
		// empty string.
		if (string.IsNullOrEmpty(pillarDefinitionName))
		{
			throw new System.ArgumentNullException("pillarDefinitionName", "String argument is null or empty.");
		}

		this.EmpireIndex = empireIndex;
		this.PillarDefinitionName = pillarDefinitionName;
		// Starts at the zero id and is written by Pack whether or not anything has set it since.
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

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write(this.EmpireIndex);
		writer.Write(this.PillarDefinitionName);
		writer.Write((System.UInt64)this.PillarGameEntityGUID);
		// Unpack reads Row and Column back with ReadInt16, so both must stay 16-bit for the two
		// sides to line up.
		writer.Write(this.TargetPosition.Row);
		writer.Write(this.TargetPosition.Column);


		int index;

		if (ConstructionResourceStocks == null)
		{
			// A null array is sent as count 0, which Unpack turns back into null.
			writer.Write(0);
		}
		else
		{
			writer.Write(ConstructionResourceStocks.Length);
			for (index = 0; index < ConstructionResourceStocks.Length; index++)
			{
				if (ConstructionResourceStocks[index] == null)
				{
					// A null entry writes an int 0, four zero bytes that Unpack reads as a float
					// 0; that is not above zero, so no name is read and the slot comes back null.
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
		// Any count of zero or less leaves the array null, so an empty array sent by Pack also
		// arrives as null.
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
					// A stock of zero or below is sent as the float alone and comes back as a null
					// slot, so the rebuilt array always has exactly count entries.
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
