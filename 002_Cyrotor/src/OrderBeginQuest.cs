/*
 * Builds a Server-flow order that starts a quest for one empire, copying the quest's GUID,
 * definition name and rewards, plus the quest giver's GUID, out of a live Quest at construction.
 * Pack writes the scalar fields, then a reward count followed by each reward's own serialized
 * form. Unpack reads them back in the same sequence and rebuilds each reward by constructing a
 * fresh QuestReward and letting it deserialize itself.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBeginQuest : Cyrotor.Unity.Game.Orders.Order
{
    public OrderBeginQuest(int empireIndex, Quest quest, GameEntityGUID questGiverGUID)
    {
        this.EmpireIndex = empireIndex;
        // The quest is dereferenced here and through its QuestDefinition, so a null quest or
        // definition throws in the constructor.
        this.QuestGUID = quest.GUID;
        this.QuestDefinition = quest.QuestDefinition.Name;
        this.QuestRewards = quest.QuestRewards;
        this.QuestGiverGUID = questGiverGUID;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderBeginQuest";

    [Order.Flow(Order.Control.Server)]
    public int EmpireIndex { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderBeginQuest.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID QuestGiverGUID { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public StaticString QuestDefinition { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID QuestGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public QuestReward[] QuestRewards { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        writer.Write((ulong)this.QuestGUID);
        writer.Write((string)this.QuestDefinition);
        writer.Write((ulong)this.QuestGiverGUID);

        // A null reward array is sent as a count of zero, so the receiver gets an empty array
        // rather than null.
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


    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.QuestGUID = (GameEntityGUID)reader.ReadUInt64();
        this.QuestDefinition = (StaticString)reader.ReadString();
        this.QuestGiverGUID = (GameEntityGUID)reader.ReadUInt64();

        int questRewardsLength = reader.ReadInt32();
        this.QuestRewards = new QuestReward[questRewardsLength];

        for (int i = 0; i < questRewardsLength; i++)
        {
            // Each reward reads its own fields from the stream, so its layout must match what
            // QuestReward.Serialize wrote on the sending side.
            this.QuestRewards[i] = new QuestReward();
            this.QuestRewards[i].Deserialize(reader);
        }
    }
}
