/*
 * Asks to buy a quantity of a tradable identified by a 64-bit id. The price and the updated
 * category tendency are not set by the constructor, so they start at 0, and they are carried in
 * the payload after the id and quantity.
 */
using Cyrotor;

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

		// The order is id, quantity, price, tendency; Unpack reads the same sequence, and the unit
		// subclass appends its own fields after these four.
		writer.Write(this.TradableUID);
		writer.Write(this.Quantity);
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
