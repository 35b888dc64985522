using System.IO;
using Cyrotor;

/// <summary>
/// Boosters bought out by an army action and activated on a city, which may belong to another
/// (friendly) empire than the army's. The action's point cost and cooldown travel with the order.
/// </summary>
public class OrderBuyoutAndActivateBoosterThroughArmy : OrderBuyoutAndActivateBooster
{
	public static new StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderBuyoutAndActivateBoosterThroughArmy");

	public OrderBuyoutAndActivateBoosterThroughArmy(int empireIndex, int targetEmpireIndex, GameEntityGUID cityGuid, BoosterDeclaration[] boosterDeclarations)
		: base(empireIndex, boosterDeclarations)
	{
		this.TargetEmpireIndex = targetEmpireIndex;
		this.TargetGUID = (ulong)cityGuid;
		// Pack calls ToString on the name, so it starts empty rather than null.
		this.ArmyActionName = StaticString.Empty;
	}

	[Flow(Order.Control.Write)]
	public int TargetEmpireIndex { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGUID { get; set; }

	[Flow(Order.Control.Write)]
	public StaticString ArmyActionName { get; set; }

	[Flow(Order.Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	[Flow(Order.Control.Write)]
	public float ArmyActionCooldownDuration { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBuyoutAndActivateBoosterThroughArmy.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetEmpireIndex);
		writer.Write((ulong)this.ArmyGUID);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetEmpireIndex = reader.ReadInt32();
		this.ArmyGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ArmyActionName = new StaticString(reader.ReadString());
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", target empire: {0}, army guid: {1:X8}, action: {2}", this.TargetEmpireIndex, this.ArmyGUID, this.ArmyActionName);
	}
}
