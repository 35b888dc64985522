/*
 * Extends the go-to order with an army action name and a terraform device definition name, written
 * as strings in that order after the base go-to fields. Unlike the other go-to orders here, its
 * path begins with GameServer rather than DepartmentOfTransportation.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndTerraform : OrderGoTo
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderGoToAndTerraform");

	[Order.Flow(Order.Control.Enforce)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public StaticString TerraformDeviceDefinitionName
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndTerraform.AuthenticationPath;
		}
	}

	/// <summary>
	/// Only the path's destination is passed on; the moving army is given by armyGuid.
	/// </summary>
	public OrderGoToAndTerraform(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPath worldPath, StaticString terraformDeviceDefinitionName) : base(empireIndex, armyGuid, worldPath.Destination)
	{
		this.ArmyActionName = armyActionName;
		this.TerraformDeviceDefinitionName = terraformDeviceDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.TerraformDeviceDefinitionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyActionName = reader.ReadString();
		this.TerraformDeviceDefinitionName = reader.ReadString();
	}
}
