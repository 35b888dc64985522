/*
 * Describes a Server-flow order that creates an encounter, holding the encounter GUID, the
 * contender GUIDs, the encounter mode and two flags. The constructor always builds a two-element
 * contender array, but the wire format carries an explicit count, so Unpack accepts any number.
 * Simulated, Spectator and IsAutomaticBattle are derived from the stored mode and the Instant
 * flag, and they are not serialized.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public OrderCreateEncounter(GameEntityGUID encounterGuid, GameEntityGUID attackerGUID, GameEntityGUID defenderGUID, bool instant, bool isAttackAllowedByDiplomacy, EncounterOptionChoice encounterMode = EncounterOptionChoice.Manual)
	{
        this.EncounterGUID = encounterGuid;
        // Position encodes the role: index 0 holds the attacker and index 1 the defender.
        this.ContenderGUIDs = new GameEntityGUID[]
        {
        attackerGUID,
        defenderGUID
        };
        this.Instant = instant;
        this.EncounterMode = encounterMode;
        this.IsAttackAllowedByDiplomacy = isAttackAllowedByDiplomacy;
    }

    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderCreateEncounter";

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID[] ContenderGUIDs { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID EncounterGUID { get; set; }

    [Order.Flow(Order.Control.Server)]
    public bool Instant { get; set; }

    /// <summary>
    /// This is true when Instant is set or the mode is Simulated. For example, Instant false with
    /// Simulated gives true, while Instant false with Manual or Spectator gives false.
    /// </summary>
    public bool IsAutomaticBattle
    {
        get
        {
            return this.Instant || this.Simulated;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public bool Simulated
    {
        get
        {
            return this.EncounterMode == EncounterOptionChoice.Simulated;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public bool Spectator
    {
        get
        {
            return this.EncounterMode == EncounterOptionChoice.Spectator;
        }
    }

    [Order.Flow(Order.Control.Server)]
    public EncounterOptionChoice EncounterMode { get; set; }


    [Order.Flow(Order.Control.Server)]
    public bool IsAttackAllowedByDiplomacy { get; set; }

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
        writer.Write((ulong)this.EncounterGUID);
        // The length is written as an int before the GUIDs so Unpack can size its array. A
        // subclass appends its own fields after IsAttackAllowedByDiplomacy.
        writer.Write(this.ContenderGUIDs.Length);
        for (int i = 0; i < this.ContenderGUIDs.Length; i++)
        {
            writer.Write((ulong)this.ContenderGUIDs[i]);
        }
        writer.Write((int)this.EncounterMode);
        writer.Write(this.Instant);
        writer.Write(this.IsAttackAllowedByDiplomacy);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        int contenderCount = reader.ReadInt32();
        this.ContenderGUIDs = new GameEntityGUID[contenderCount];
        for (int i = 0; i < contenderCount; i++)
        {
            this.ContenderGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }
        this.EncounterMode = (EncounterOptionChoice)reader.ReadInt32();
        this.Instant = reader.ReadBoolean();
        this.IsAttackAllowedByDiplomacy = reader.ReadBoolean();
    }
}
