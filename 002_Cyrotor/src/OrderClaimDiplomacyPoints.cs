/*
 * Carries a request from an empire to claim diplomacy points through a named interaction. It also
 * holds the instigator, an optional target, a world position, an army action name, a droplist name
 * and how many action points to spend. Quest rewards and the empire point cost are marked as
 * server-controlled. Pack and Unpack share one fixed field order, and quest rewards travel as a
 * count followed by each reward's own serialization.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderClaimDiplomacyPoints : Order
{
	/// <summary>
	/// Target, position and army action start at their zero, invalid or empty values, and the cost
	/// starts at -1. DroplistName and NumberOfActionPointsToSpend keep their default values until
	/// they are set.
	/// </summary>
	public OrderClaimDiplomacyPoints(int empireIndex, GameEntityGUID instigatorGuid, string interactionName)
	{
		this.EmpireIndex = empireIndex;
		this.InstigatorGUID = instigatorGuid;
		this.TargetGUID = GameEntityGUID.Zero;
		this.WorldPosition = global::WorldPosition.Invalid;
		this.InteractionName = interactionName;
		this.ArmyActionName = StaticString.Empty;
		this.EmpirePointsCost = -1f;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderClaimDiplomacyPoints");

	[Order.Flow(Order.Control.Client)]
	public StaticString ArmyActionName { get; set; }

	[Order.Flow(Order.Control.Client)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID InstigatorGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public string InteractionName { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public string DroplistName { get; set; }

	[Order.Flow(Order.Control.Client)]
	public float NumberOfActionPointsToSpend { get; set; }

	[Order.Flow(Order.Control.Server)]
	public float EmpirePointsCost { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderClaimDiplomacyPoints.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public QuestReward[] QuestRewards { get; set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID TargetGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public WorldPosition WorldPosition { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.InstigatorGUID);
		writer.Write((ulong)this.TargetGUID);
		// Unpack reads Row and Column back as two Int16 values, in this order.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		writer.Write(this.ArmyActionName.ToString());
		// A null reward array is written as a count of 0, so after Unpack it comes back as an
		// empty array, not null.
		if (this.QuestRewards != null)
		{
			writer.Write(this.QuestRewards.Length);
			for (int i = 0; i < this.QuestRewards.Length; i++)
			{
				this.QuestRewards[i].Serialize(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
		writer.Write(this.InteractionName);
		writer.Write(this.DroplistName);
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.EmpirePointsCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new global::WorldPosition(row, column);
		this.ArmyActionName = reader.ReadString();
		// Each reward is given a minimum size of 1 byte, so the check only rejects counts larger
		// than the bytes left in a seekable stream; for example, 10 rewards with 6 bytes remaining
		// throws.
		int rewardCount = OrderClaimDiplomacyPoints.CheckElementCount(reader, reader.ReadInt32(), 1L);
		this.QuestRewards = new QuestReward[rewardCount];
		for (int i = 0; i < rewardCount; i++)
		{
			this.QuestRewards[i] = new QuestReward();
			this.QuestRewards[i].Deserialize(reader);
		}
		this.InteractionName = reader.ReadString();
		this.DroplistName = reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.EmpirePointsCost = reader.ReadSingle();
	}

	/// <summary>
	/// Same bounds check as the other orders: counts outside 0 to int.MaxValue throw
	/// InvalidDataException, and too few bytes left in a seekable stream throws
	/// EndOfStreamException.
	/// </summary>
	private static int CheckElementCount(BinaryReader reader, long count, long minElementSize)
	{
		if (count < 0L || count > int.MaxValue)
		{
			throw new InvalidDataException("The element count is not valid.");
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count * minElementSize > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return (int)count;
	}
}
