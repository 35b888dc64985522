/*
 * Describes an order to retrofit a set of units. It carries the unit GUIDs plus the retrofit costs
 * and resource stocks. Pack writes three count-prefixed sections in a fixed order: units, then
 * costs, then stocks. Unpack reads the same three sections in the same order, so any change to one
 * method must be mirrored in the other.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderRetrofitUnit : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderRetrofitUnit");

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Write)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	[Flow(Order.Control.Write)]
	public IConstructionCost[] RetrofitCosts { get; set; }

	[Flow(Order.Control.Read)]
	public GameEntityGUID[] UnitGuids { get; set; }

	/// <summary>
	/// Because of params, callers can pass GUIDs one by one. Passing an explicit null array leaves
	/// UnitGuids null, which Pack writes as count 0.
	/// </summary>
	public OrderRetrofitUnit(int empireIndex, params GameEntityGUID[] unitGuids)
		: base(empireIndex)
	{
		UnitGuids = unitGuids;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Each null array is packed as count 0 and unpacked as an empty array.
		writer.Write((UnitGuids != null) ? UnitGuids.Length : 0);
		if (UnitGuids != null)
		{
			GameEntityGUID[] unitGuids = UnitGuids;
			foreach (GameEntityGUID unitGuid in unitGuids)
			{
				writer.Write((ulong)unitGuid);
			}
		}
		writer.Write((RetrofitCosts != null) ? RetrofitCosts.Length : 0);
		if (RetrofitCosts != null)
		{
			IConstructionCost[] retrofitCosts = RetrofitCosts;
			foreach (IConstructionCost constructionCost in retrofitCosts)
			{
				// Each cost is written as its type's FullName followed by its own serialized data.
				// Unpack uses that name to pick the concrete class to instantiate.
				writer.Write(constructionCost.GetType().FullName);
				constructionCost.Serialize(writer);
			}
		}
		writer.Write((ResourceStocks != null) ? ResourceStocks.Length : 0);
		if (ResourceStocks != null)
		{
			ConstructionResourceStock[] resourceStocks = ResourceStocks;
			for (int i = 0; i < resourceStocks.Length; i++)
			{
				// Unlike the costs, stocks carry no type name, because every entry is read back as
				// a ConstructionResourceStock.
				resourceStocks[i].Serialize(writer);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = reader.ReadInt32();
		UnitGuids = new GameEntityGUID[unitCount];
		for (int i = 0; i < UnitGuids.Length; i++)
		{
			UnitGuids[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		int retrofitCostCount = reader.ReadInt32();
		RetrofitCosts = new IConstructionCost[retrofitCostCount];
		for (int j = 0; j < RetrofitCosts.Length; j++)
		{
			string typeName = reader.ReadString();
			// Type.GetType with a name that has no assembly part only finds types in the calling
			// assembly or the core library, so cost types must resolve that way.
			Type type = Type.GetType(typeName);
			if (type == null || !typeof(IConstructionCost).IsAssignableFrom(type))
			{
				// An unknown name, or a type that does not implement IConstructionCost, stops the
				// read with InvalidDataException instead of yielding a null entry.
				throw new InvalidDataException("Unexpected construction cost type: " + typeName);
			}
			// Activator.CreateInstance(type) needs a public parameterless constructor on the cost
			// type.
			RetrofitCosts[j] = (Activator.CreateInstance(type) as IConstructionCost);
			Diagnostics.Assert(RetrofitCosts[j] != null);
			RetrofitCosts[j].Deserialize(reader);
		}
		int resourceStockCount = reader.ReadInt32();
		ResourceStocks = new ConstructionResourceStock[resourceStockCount];
		for (int k = 0; k < ResourceStocks.Length; k++)
		{
			// Each stock is created with an empty name and null, and then Deserialize is called on
			// it with the same reader.
			ResourceStocks[k] = new ConstructionResourceStock(StaticString.Empty, null);
			ResourceStocks[k].Deserialize(reader);
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}", EmpireIndex);
	}
}
