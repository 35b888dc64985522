using System.IO;
using Cyrotor;

public class OrderSelloutTradableUnits : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableUnits");

	[Flow(Order.Control.Read)]
	public GameEntityGUID[] GameEntityGUIDs { get; private set; }

	public override StaticString Path => AuthenticationPath;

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
		int num = (GameEntityGUIDs != null) ? GameEntityGUIDs.Length : 0;
		writer.Write(num);
		for (int i = 0; i < num; i++)
		{
			writer.Write((ulong)GameEntityGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int num = reader.ReadInt32();
		GameEntityGUIDs = new GameEntityGUID[num];
		for (int i = 0; i < GameEntityGUIDs.Length; i++)
		{
			GameEntityGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
