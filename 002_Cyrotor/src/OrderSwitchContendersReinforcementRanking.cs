/*
 * Order under a GameClient path, with properties flow-marked AnyClientOrObserver, naming one
 * encounter and two contenders whose reinforcement ranking is switched. The constructor checks the
 * encounter GUID, then the first and second contender GUIDs, and throws an ArgumentException
 * naming the first invalid one. Pack and Unpack move the three GUIDs after the base fields,
 * encounter first. Unpack does not repeat the validity checks, so decoded values are taken as
 * received.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSwitchContendersReinforcementRanking : Cyrotor.Unity.Game.Orders.Order
{
    public OrderSwitchContendersReinforcementRanking(GameEntityGUID encounterGuid, GameEntityGUID firstContenderGuid, GameEntityGUID secondContenderGuid)
	{
        if (!encounterGuid.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
        }
        if (!firstContenderGuid.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "firstContenderGuid");
        }
        if (!secondContenderGuid.IsValid)
        {
            throw new ArgumentException("Game entity guid is not valid.", "secondContenderGuid");
        }
        // Fields are assigned only after all three checks pass, so an invalid argument stops
        // construction before any state is set.
        this.FirstContenderGUID = firstContenderGuid;
        this.SecondContenderGUID = secondContenderGuid;
        this.EncounterGUID = encounterGuid;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderSwitchContendersReinforcementRanking";

    [Order.Flow(Order.Control.AnyClientOrObserver)]
    public GameEntityGUID FirstContenderGUID { get; private set; }
 
    [Order.Flow(Order.Control.AnyClientOrObserver)]
    public GameEntityGUID SecondContenderGUID { get; private set; }

    [Order.Flow(Order.Control.AnyClientOrObserver)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override StaticString Path
    {
        get 
        {
            return OrderSwitchContendersReinforcementRanking.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        // The wire order is encounter, first contender, second contender, which is not the
        // constructor's argument order; Unpack reads in this same sequence.
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.FirstContenderGUID);
        writer.Write((ulong)this.SecondContenderGUID);
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", encounter guid: {0:X8} switch {1} and {2}.", this.EncounterGUID, this.FirstContenderGUID, this.SecondContenderGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.FirstContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.SecondContenderGUID = (GameEntityGUID)reader.ReadUInt64();
    }

}
