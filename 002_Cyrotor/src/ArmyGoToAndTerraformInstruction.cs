/*
 * Extends an army go-to instruction so that, once the move stops, a terraformation device is
 * bought and placed where the army arrived. OnStopMoving runs the base handling first and then
 * looks up the army by GUID in the game's entity repository. If the move wasn't cancelled, the
 * army isn't locked and it stands on the path destination, an order is posted through the empire's
 * server player controller. The action and device names round-trip through XML after the base
 * data.
 */
using System;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;

public class ArmyGoToAndTerraformInstruction : ArmyGoToInstruction, IXmlSerializable
{
	public StaticString ArmyActionName { get; set; }
	public StaticString TerraformDeviceDefinitionName { get; set; }

	public ArmyGoToAndTerraformInstruction(Army army, StaticString armyActionName, StaticString terraformDeviceDefinitionName) :
		base(army.GUID)
	{
		this.ArmyActionName = armyActionName;
		this.TerraformDeviceDefinitionName = terraformDeviceDefinitionName;
	}

	/// <summary>
	/// Leaves both names unset; ReadXml fills them after construction.
	/// </summary>
	protected ArmyGoToAndTerraformInstruction()
	{
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Reads the two elements in the same order WriteXml writes them, after the base data;
		// changing the order on one side only breaks loading. The element is named ArmyAction, not
		// ArmyActionName.
		this.ArmyActionName = (StaticString)reader.ReadElementString("ArmyAction");
		this.TerraformDeviceDefinitionName = (StaticString)reader.ReadElementString("TerraformDeviceDefinitionName");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteElementString<StaticString>("ArmyAction", this.ArmyActionName);
		writer.WriteElementString<StaticString>("TerraformDeviceDefinitionName", this.TerraformDeviceDefinitionName);
	}


	protected override void OnStopMoving()
	{
		base.OnStopMoving();

		// A cancelled move places nothing.
		if (base.IsMoveCancelled)
		{
			return;
		}

		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);

		IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();

		Diagnostics.Assert(gameEntityRepositoryService != null);
		IGameEntity gameEntity;

		if (gameEntityRepositoryService.TryGetValue(this.ArmyGUID, out gameEntity))
		{
			Army army = gameEntity as Army;
			Diagnostics.Assert(gameEntity != null);

			// A locked army drops the request with only a log message.
			if (army.IsLocked)
			{
				Diagnostics.Log("Terraformation request has been canceled because the unit is locked.");
				return;
			}

			// A move that stopped short of the path destination posts no order.
			if (army.WorldPosition == this.WorldPath.Destination)
			{
				OrderBuyoutAndPlaceTerraformationDevice orderBuyoutAndPlaceTerraformationDevice = new OrderBuyoutAndPlaceTerraformationDevice(this.Empire.Index, this.ArmyGUID, this.ArmyActionName, (string)this.TerraformDeviceDefinitionName);
				Diagnostics.Assert(this.Empire.PlayerControllers.Server != null, "Empire player controller (server) is null.");
				// The device is placed by posting an order to the server controller, not by
				// changing the army here.
				this.Empire.PlayerControllers.Server.PostOrder(orderBuyoutAndPlaceTerraformationDevice);
			}
		}
		else
		{
			Diagnostics.LogError("Failed to retrieve the game entity (army) (guid: {0}) from the repository.", this.ArmyGUID);
		}
	}
}
