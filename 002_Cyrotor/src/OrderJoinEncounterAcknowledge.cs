/*
 * Acknowledges that a contender joined an encounter, stamped with the local Steam user's ID when
 * one is available. Pack writes the base data, then the encounter GUID, the contender GUID and the
 * Steam ID, each as eight bytes. Unpack reads the same three values in order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounterAcknowledge : Order
{
    [Flow(Control.Server)]
    public GameEntityGUID ContenderGUID { get; private set; }

    [Flow(Control.Server)]
    public GameEntityGUID EncounterGUID { get; private set; }

    [Flow(Control.Server)]
    public SteamID SteamIDUser { get; private set; }


    public static StaticString AuthenticationPath = "GameServer/OrderJoinEncounterAcknowledge";

    public override StaticString Path => AuthenticationPath;

    public OrderJoinEncounterAcknowledge(GameEntityGUID encounterGuid, GameEntityGUID contenderGUID)
    {
        EncounterGUID = encounterGuid;
        ContenderGUID = contenderGUID;

        // Starts at SteamID.Zero and keeps that value when SteamAPI.SteamUser returns null.
        SteamIDUser = SteamID.Zero;

        SteamUser steamUser = SteamAPI.SteamUser;
        if (steamUser != null)
        {
            SteamIDUser = steamUser.SteamID;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)EncounterGUID);
        writer.Write((ulong)ContenderGUID);
        writer.Write((ulong)SteamIDUser);
    }

    public override string ToString() => base.ToString() + string.Format(", encounter guid: {0}, contenderguid: {1}", EncounterGUID, ContenderGUID);

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        ContenderGUID = (GameEntityGUID)reader.ReadUInt64();

        // The Steam ID is rebuilt from its raw ulong value.
        SteamIDUser = new SteamID(reader.ReadUInt64());
    }
}
