/*
 * Extends the pillar buyout with the army that performs it, the army action's name, its action
 * point cost and its cooldown, all written after the pillar payload.
 */
using System;
using Cyrotor;

public class OrderBuyoutAndActivatePillarThroughArmy : OrderBuyoutAndActivatePillar
{
	public OrderBuyoutAndActivatePillarThroughArmy(int empireIndex, string pillarDefinitionName, WorldPosition targetPosition)
		: base(empireIndex, pillarDefinitionName, targetPosition)
	{
		// Set to Empty so that Pack's ToString call on the name has a value when no action name
		// has been assigned.
		this.ArmyActionName = StaticString.Empty;
	}

	public static new StaticString AuthenticationPath = "GameServer/OrderBuyoutAndActivatePillarThroughArmy";

	[Flow(Control.Write)]
	public StaticString ArmyActionName { get; set; }
	[Flow(Control.Write)]
	public float ArmyActionCooldownDuration { get; set; }
	[Flow(Control.Write)]
	public GameEntityGUID ArmyGUID { get; set; }
	[Flow(Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		// The base payload goes first and Unpack reads it first; the four army fields then follow
		// in this exact order on both sides.
		base.Pack(writer);
		writer.Write((UInt64)this.ArmyGUID);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ArmyActionName = (StaticString)reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
	}
}
