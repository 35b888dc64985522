/*
 * Carries an interaction request from an empire's instigator toward a target entity or world
 * position, along with the reply fields Rewarding and QuestRewards. The constructor sets the
 * target to guid 0, the position to WorldPosition.Invalid, the tags to an empty set and the army
 * action name to empty. Pack and Unpack share one fixed order: empire, instigator, target,
 * position as row and column, tags and action name as strings, and the Rewarding flag. Next comes
 * a reward block, present only when that flag is set, then the interaction name and the action
 * points.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderInteractWith : Cyrotor.Unity.Game.Orders.Order
{
	public static readonly StaticString QuestGiverDescriptorName = (StaticString)"QuestGiver";

	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderQueryInteraction";

	[Flow(Control.Client)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public int EmpireIndex
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID InstigatorGUID
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public string InteractionName
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public float NumberOfActionPointsToSpend
	{
		get;
		set;
	}

	public override StaticString Path => OrderInteractWith.AuthenticationPath;

	[Flow(Control.Server)]
	public QuestReward[] QuestRewards
	{
		get;
		set;
	}

	[Flow(Control.Server)]
	public bool Rewarding
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public Tags Tags
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID TargetGUID
	{
		get;
		set;
	}

	[Flow(Control.Client)]
	public WorldPosition WorldPosition
	{
		get;
		set;
	}

	public OrderInteractWith(int empireIndex, GameEntityGUID instigatorGuid, string interactionName)
	{
		this.EmpireIndex = empireIndex;
		this.InstigatorGUID = instigatorGuid;
		this.TargetGUID = (GameEntityGUID)0UL;
		this.WorldPosition = global::WorldPosition.Invalid;
		this.Tags = new Tags();
		this.InteractionName = interactionName;
		this.ArmyActionName = StaticString.Empty;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.InstigatorGUID);
		writer.Write((ulong)this.TargetGUID);
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		// Tags travel as their string form, and Unpack rebuilds them with ParseTags.
		writer.Write(this.Tags.ToString());
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.Rewarding);
		// The reward block exists only when Rewarding is true. A true flag with null rewards
		// writes count 0, so Unpack still finds a count to read.
		if (this.Rewarding)
		{
			if (this.QuestRewards != null)
			{
				writer.Write(this.QuestRewards.Length);
				for (int i = 0; i < this.QuestRewards.Length; i++)
				{
					// Each reward writes its own fields, and QuestReward.Deserialize reads them
					// back in the same order.
					this.QuestRewards[i].Serialize(writer);
				}
			}
			else
			{
				writer.Write(0);
			}
		}
		// InteractionName comes after the optional reward block, so a reader must read Rewarding
		// before it can reach this field.
		writer.Write(this.InteractionName);
		writer.Write(this.NumberOfActionPointsToSpend);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
		// Row and column are read as two Int16 values, so Pack must write them as shorts or every
		// later field shifts.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
		this.Tags = new Tags();
		this.Tags.ParseTags(reader.ReadString());
		this.ArmyActionName = (StaticString)reader.ReadString();
		this.Rewarding = reader.ReadBoolean();
		// When Rewarding is false, QuestRewards is not assigned and keeps its previous value.
		if (this.Rewarding)
		{
			// The count is used as read; a count of 0 gives an empty array.
			int questRewardCount = reader.ReadInt32();
			this.QuestRewards = new QuestReward[questRewardCount];
			for (int i = 0; i < questRewardCount; i++)
			{
				this.QuestRewards[i] = new QuestReward();
				this.QuestRewards[i].Deserialize(reader);
			}
		}
		this.InteractionName = reader.ReadString();
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
	}
}
