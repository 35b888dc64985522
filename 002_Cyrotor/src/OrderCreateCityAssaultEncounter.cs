/*
 * Extends the encounter-creation order for an assault on a city, adding the city's GUID and a
 * militia GUID. Pack and Unpack both call the base first, so the base encounter fields lead on the
 * wire and the two extra GUIDs are appended after them. Overriding Path makes this order use its
 * own authentication path instead of the base one.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateCityAssaultEncounter : OrderCreateEncounter
{
	public OrderCreateCityAssaultEncounter(GameEntityGUID encounterGuid, GameEntityGUID attackerGUID, GameEntityGUID defenderGUID, GameEntityGUID cityGuid, GameEntityGUID militiaGuid, bool instant, bool isAttackAllowedByDiplomacy, EncounterOptionChoice encounterMode = EncounterOptionChoice.Manual) : base(encounterGuid, attackerGUID, defenderGUID, instant, isAttackAllowedByDiplomacy, encounterMode)
	{
        this.CityGUID = cityGuid;
        this.MilitiaGUID = militiaGuid;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCreateCityAssaultEncounter";

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID CityGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID MilitiaGUID { get; set; }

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
        writer.Write((ulong)this.CityGUID);
        writer.Write((ulong)this.MilitiaGUID);
    }

    public override string ToString()
    {
        // Only the city GUID is appended to the base description; the militia GUID is not shown.
        return base.ToString() + " City=" + this.CityGUID;
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MilitiaGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
