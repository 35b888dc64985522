/*
 * Describes a sell-out order for a named resource. The caller supplies the amount and a magic
 * flag. After the base sell-out fields, Pack writes the resource name and then the flag, and
 * Unpack reads them in the same order.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableResource : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableResources");

	[Flow(Order.Control.Read)]
	public bool IsMagicSellout { get; private set; }

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Read)]
	public string ResourceName { get; private set; }

	/// <summary>
	/// Quantity comes straight from the caller and is not checked against any range.
	/// </summary>
	public OrderSelloutTradableResource(int empireIndex, string resourceName, float quantity, bool magicSellout)
		: base(empireIndex)
	{
		IsMagicSellout = magicSellout;
		base.Quantity = quantity;
		ResourceName = resourceName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// BinaryWriter.Write(string) throws on null, so ResourceName must be set before packing.
		// The string is length-prefixed, and Unpack's ReadString relies on that prefix.
		writer.Write(ResourceName);
		writer.Write(IsMagicSellout);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ResourceName = reader.ReadString();
		IsMagicSellout = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", ResourceName: {0}, IsMagicSellout: {1}", ResourceName, IsMagicSellout);
	}
}
