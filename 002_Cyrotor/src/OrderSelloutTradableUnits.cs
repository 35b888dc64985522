/*
 * Describes a sell-out order for units, listing their GUIDs. Quantity is set to the number of
 * GUIDs. The GUIDs are packed as a count plus one ulong each after the base sell-out fields.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableUnits : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableUnits");

	[Flow(Order.Control.Read)]
	public GameEntityGUID[] GameEntityGUIDs { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// The array is stored without a copy. Quantity starts at 0 and becomes the array length when
	/// the array is non-null. For example, four GUIDs give Quantity 4, and a null array gives 0.
	/// </summary>
	public OrderSelloutTradableUnits(int empireIndex, GameEntityGUID[] gameEntityGUIDs)
		: base(empireIndex)
	{
		GameEntityGUIDs = gameEntityGUIDs;
		base.Quantity = 0f;
		if (GameEntityGUIDs != null)
		{
			base.Quantity = GameEntityGUIDs.Length;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null array packs as count 0 and therefore unpacks as an empty array rather than null.
		int guidCount = (GameEntityGUIDs != null) ? GameEntityGUIDs.Length : 0;
		writer.Write(guidCount);
		for (int i = 0; i < guidCount; i++)
		{
			writer.Write((ulong)GameEntityGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int guidCount = reader.ReadInt32();
		GameEntityGUIDs = new GameEntityGUID[guidCount];
		for (int i = 0; i < GameEntityGUIDs.Length; i++)
		{
			GameEntityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
