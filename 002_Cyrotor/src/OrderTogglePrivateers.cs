using System.IO;
using Cyrotor;

/// <summary>
/// Turns a fleet into privateers or back into a regular fleet; the action's point cost travels with the order.
/// </summary>
public class OrderTogglePrivateers : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderTogglePrivateers");

	public OrderTogglePrivateers(int empireIndex, GameEntityGUID armyGuid, bool toggleState)
		: base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
		this.ToggleState = toggleState;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	/// <summary>
	/// True switches the state on, false switches it off.
	/// </summary>
	[Flow(Order.Control.Write)]
	public bool ToggleState { get; private set; }

	[Flow(Order.Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderTogglePrivateers.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ArmyGuid);
		writer.Write(this.ToggleState);
		writer.Write(this.NumberOfActionPointsToSpend);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ToggleState = reader.ReadBoolean();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", army guid: {0:X8}, state: {1}", this.ArmyGuid, this.ToggleState);
	}
}
