/*
 * Server-flow order that carries a quest's GUID and its QuestState, both copied from a live Quest
 * at construction. Pack writes the GUID as a 64-bit value and the state as an int, and Unpack
 * casts them back in the same order, so the QuestState enum values must match on both ends.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCompleteQuest : Cyrotor.Unity.Game.Orders.Order
{
    public OrderCompleteQuest(Quest quest)
    {
        this.QuestGUID = quest.GUID;
        this.QuestState = quest.QuestState;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCompleteQuest";

    public override StaticString Path
    {
        get
        {
            return OrderCompleteQuest.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID QuestGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public QuestState QuestState { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.QuestGUID);
        writer.Write((int)this.QuestState);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.QuestGUID = (GameEntityGUID)reader.ReadUInt64();
        this.QuestState = (QuestState)reader.ReadInt32();
    }
}
