/*
 * Carries a new quest objective for an army. Pack writes the army GUID and then lets
 * QuestArmyObjective serialize itself. Unpack creates a fresh objective and calls Deserialize on
 * it, so the objective's own Serialize and Deserialize must stay symmetric.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderUpdateArmyObjective : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpdateObjective";

	public override StaticString Path
	{
		get
		{
			return OrderUpdateArmyObjective.AuthenticationPath;
		}
	}

	public GameEntityGUID ArmyGUID { get; set; }

	public QuestArmyObjective Objective { get; set; }

	public OrderUpdateArmyObjective(int empireIndex, GameEntityGUID armyGUID, QuestArmyObjective objective) : base(empireIndex)
	{
		this.ArmyGUID = armyGUID;
		this.Objective = objective;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ArmyGUID);
		this.Objective.Serialize(writer);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, objective: {2}", this.EmpireIndex, this.ArmyGUID, this.Objective.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGUID = (GameEntityGUID)reader.ReadUInt64();
		// A new instance is created here because Deserialize is called on an existing object to
		// fill it.
		this.Objective = new QuestArmyObjective();
		this.Objective.Deserialize(reader);
	}
}
