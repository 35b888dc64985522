using System.IO;
using Cyrotor;

/// <summary>
/// An army attacks a target next to it.
/// </summary>
public class OrderAttack : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderAttack");

	/// <summary>
	/// The flags with which the step from the attacker onto its target must be passable: armies,
	/// foreign districts, diplomacy, fog of war, points of interest and sieges do not block it.
	/// </summary>
	public static readonly PathfindingFlags AttackFlags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges;

	public OrderAttack(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID defenderGuid)
		: base(empireIndex)
	{
		this.AttackerGUID = attackerGuid;
		this.DefenderGUID = defenderGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID AttackerGUID { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID DefenderGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderAttack.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.AttackerGUID);
		writer.Write((ulong)this.DefenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AttackerGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DefenderGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", attacker guid: {0:X8}, defender guid: {1:X8}", this.AttackerGUID, this.DefenderGUID);
	}
}
