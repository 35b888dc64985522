/*
 * Asks to fortify a city's defenses by an amount, optionally through an army action, and carries
 * the army GUID, the action name, the action points to spend and a cooldown duration. The
 * constructor sets only the city and the amount, with an empty action name so that Pack can call
 * ToString on it; the other fields keep their defaults unless a caller sets them. Pack and Unpack
 * share one field order: amount, city, army, action name, action points, cooldown.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderFortifyCityDefensesThroughArmy : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderFortifyCityDefensesThroughArmy");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID CityGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public float Amount
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID ArmyGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public float NumberOfActionPointsToSpend
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public float ArmyActionCooldownDuration
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderFortifyCityDefensesThroughArmy.AuthenticationPath;
		}
	}

	public OrderFortifyCityDefensesThroughArmy(int empireIndex, GameEntityGUID cityToFortifyGUID, float amount) : base(empireIndex)
	{
		this.Amount = amount;
		this.ArmyActionName = StaticString.Empty;
		this.CityGUID = cityToFortifyGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		writer.Write(this.CityGUID);
		writer.Write(this.ArmyGUID);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		this.CityGUID = reader.ReadUInt64();
		this.ArmyGUID = reader.ReadUInt64();
		// The name was written as a plain string and is turned back into a StaticString here.
		this.ArmyActionName = reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
	}
}
