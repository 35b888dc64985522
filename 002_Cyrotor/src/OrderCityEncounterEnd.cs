/*
 * Server-flow order holding the end of an encounter at a city: the attacking empire index, the
 * attacking garrison's GUID, the city's GUID and whether the city is still defended. Pack writes
 * these four values in that order, GUIDs as 64-bit unsigned integers, and Unpack reads them back
 * the same way.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCityEncounterEnd : Cyrotor.Unity.Game.Orders.Order
{
    public OrderCityEncounterEnd(int attackerEmpireIndex, GameEntityGUID attackerGarrisonGUID, GameEntityGUID cityGuid, bool cityIsStillDefended)
	{
        this.AttackerEmpireIndex = attackerEmpireIndex;
        this.AttackerGarrisonGUID = attackerGarrisonGUID;
        this.CityGUID = cityGuid;
        this.CityIsStillDefended = cityIsStillDefended;

    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCityEncounterEnd";

    [Order.Flow(Order.Control.Server)]
    public int AttackerEmpireIndex { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID AttackerGarrisonGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID CityGUID { get; set; }
    /// <summary>
    /// This is set only through the constructor or Unpack, unlike the other three properties, which
    /// have public setters.
    /// </summary>
    [Order.Flow(Order.Control.Server)]
    public bool CityIsStillDefended { get; private set; }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.AttackerEmpireIndex);
        writer.Write((ulong)this.AttackerGarrisonGUID);
        writer.Write((ulong)this.CityGUID);
        writer.Write(this.CityIsStillDefended);
    }

    public override string ToString()
    {
        // The text shows only the city and its defended flag; the attacker fields are left out.
        return base.ToString() + string.Format(" City={0} StillDefended={1}", this.CityGUID, this.CityIsStillDefended);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.AttackerEmpireIndex = reader.ReadInt32();
        this.AttackerGarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
        this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.CityIsStillDefended = reader.ReadBoolean();
    }
}
