/*
 * Carries a season change: the new, old and following season names, the current intensity name,
 * and a snapshot of every season's timing. In its longer form it also carries the picked season
 * effect plus the preselected effects and their base votes. The constructors flatten live Season
 * and SeasonEffect objects into names and turn numbers held in PackedSeason values, so only
 * strings and ints cross the wire. Pack and Unpack share one fixed layout in which optional parts
 * are encoded as empty strings or zero counts, and Unpack maps a zero count back to null.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeSeason : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderChangeSeason";

    /// <summary>
    /// This is the shorter form. PickedSeasonEffectName and the preselected arrays stay null, and
    /// Pack sends them as an empty string and two zero counts.
    /// </summary>
    public OrderChangeSeason(Season[] seasons, string newSeasonName, string oldSeasonName, string followingSeason, string currentSeasonIntensityName)
    {
        this.NewSeasonName = newSeasonName;
        this.OldSeasonName = oldSeasonName;
        this.FollowingSeasonName = followingSeason;
        // PackedSeason is a struct, so the new array already holds default entries whose fields
        // can be assigned in place.
        this.Seasons = new OrderChangeSeason.PackedSeason[seasons.Length];
        this.CurrentSeasonIntensityName = currentSeasonIntensityName;
        for (int i = 0; i < this.Seasons.Length; i++)
        {
            this.Seasons[i].Name = seasons[i].SeasonDefinition.XmlSerializableName;
            this.Seasons[i].StartTurn = seasons[i].StartTurn;
            this.Seasons[i].EstimatedStartTurn = seasons[i].EstimatedStartTurn;
            this.Seasons[i].CurrentDuration = seasons[i].CurrentDuration;
            this.Seasons[i].EndTurn = seasons[i].EndTurn;
        }
    }
    public OrderChangeSeason(Season[] seasons, string newSeasonName, string oldSeasonName, string followingSeason, SeasonEffect pickedSeasonEffect, List<SeasonEffect> preselectedSeasonEffects, string currentSeasonIntensityName)
        : this(seasons, newSeasonName, oldSeasonName, followingSeason, currentSeasonIntensityName)
    {
        if (pickedSeasonEffect != null)
        {
            this.PickedSeasonEffectName = pickedSeasonEffect.SeasonEffectDefinition.Name;
        }
        else
        {
            this.PickedSeasonEffectName = string.Empty;
        }
        // The is-check is false for null, so a null list leaves both preselected arrays null.
        // Otherwise names and base votes go into two parallel arrays of equal length, with index i
        // describing the same effect in both.
        if (preselectedSeasonEffects is List<SeasonEffect>)
        {
            this.PreselectedSeasonEffectNames = new string[preselectedSeasonEffects.Count];
            this.PreselectedSeasonEffectBaseVotes = new int[preselectedSeasonEffects.Count];
            for (int i = 0; i < preselectedSeasonEffects.Count; i++)
            {
                this.PreselectedSeasonEffectNames[i] = preselectedSeasonEffects[i].SeasonEffectDefinition.Name;
                this.PreselectedSeasonEffectBaseVotes[i] = preselectedSeasonEffects[i].BaseVotes;
            }
        }
    }




    [Order.Flow(Order.Control.Server)]
    public string NewSeasonName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public string OldSeasonName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public OrderChangeSeason.PackedSeason[] Seasons { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public string PickedSeasonEffectName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public string[] PreselectedSeasonEffectNames { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public int[] PreselectedSeasonEffectBaseVotes { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public string CurrentSeasonIntensityName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public string FollowingSeasonName { get; private set; }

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
        writer.Write(this.NewSeasonName);
        writer.Write(this.OldSeasonName);
        writer.Write(this.CurrentSeasonIntensityName);
        // The season count is written as an int, while the two preselected arrays below use
        // one-byte counts.
        writer.Write(this.Seasons.Length);
        for (int i = 0; i < this.Seasons.Length; i++)
        {
            // Per-season fields go out as Name, StartTurn, EstimatedStartTurn, CurrentDuration,
            // EndTurn, which differs from PackedSeason's field order; Unpack follows this wire
            // order.
            writer.Write(this.Seasons[i].Name);
            writer.Write(this.Seasons[i].StartTurn);
            writer.Write(this.Seasons[i].EstimatedStartTurn);
            writer.Write(this.Seasons[i].CurrentDuration);
            writer.Write(this.Seasons[i].EndTurn);
        }
        // No picked effect (a season change without votes) is sent as an empty string.
        writer.Write(this.PickedSeasonEffectName ?? string.Empty);
        if (this.PreselectedSeasonEffectNames != null)
        {
            // Names and votes carry separate counts, so the receiver does not rely on the two
            // arrays having the same length.
            writer.Write((byte)this.PreselectedSeasonEffectNames.Length);
            for (int j = 0; j < this.PreselectedSeasonEffectNames.Length; j++)
            {
                writer.Write(this.PreselectedSeasonEffectNames[j]);
            }
        }
        else
        {
            writer.Write((byte)0);
        }
        if (this.PreselectedSeasonEffectBaseVotes != null)
        {
            writer.Write((byte)this.PreselectedSeasonEffectBaseVotes.Length);
            for (int k = 0; k < this.PreselectedSeasonEffectBaseVotes.Length; k++)
            {
                writer.Write(this.PreselectedSeasonEffectBaseVotes[k]);
            }
        }
        else
        {
            writer.Write((byte)0);
        }

        // A null following season goes out as an empty string, so after Unpack it reads as empty
        // rather than null.
        writer.Write(FollowingSeasonName ?? string.Empty);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.NewSeasonName = reader.ReadString();
        this.OldSeasonName = reader.ReadString();
        this.CurrentSeasonIntensityName = reader.ReadString();
        // Reads must mirror Pack field by field. Any change to the write order above has to be
        // repeated here, or every later value is read from the wrong bytes.
        int seasonCount = reader.ReadInt32();
        this.Seasons = new OrderChangeSeason.PackedSeason[seasonCount];
        for (int i = 0; i < this.Seasons.Length; i++)
        {
            this.Seasons[i].Name = reader.ReadString();
            this.Seasons[i].StartTurn = reader.ReadInt32();
            this.Seasons[i].EstimatedStartTurn = reader.ReadInt32();
            this.Seasons[i].CurrentDuration = reader.ReadInt32();
            this.Seasons[i].EndTurn = reader.ReadInt32();
        }
        this.PickedSeasonEffectName = reader.ReadString();
        byte count = reader.ReadByte();
        // A zero count, whether it was sent for a null array or an empty one, comes back as null,
        // so consumers must handle null rather than an empty array.
        if (count > 0)
        {
            this.PreselectedSeasonEffectNames = new string[count];
            for (int j = 0; j < this.PreselectedSeasonEffectNames.Length; j++)
            {
                this.PreselectedSeasonEffectNames[j] = reader.ReadString();
            }
        }
        else
        {
            this.PreselectedSeasonEffectNames = null;
        }
        count = reader.ReadByte();
        if (count > 0)
        {
            this.PreselectedSeasonEffectBaseVotes = new int[count];
            for (int k = 0; k < this.PreselectedSeasonEffectBaseVotes.Length; k++)
            {
                this.PreselectedSeasonEffectBaseVotes[k] = reader.ReadInt32();
            }
        }
        else
        {
            this.PreselectedSeasonEffectBaseVotes = null;
        }

        FollowingSeasonName = reader.ReadString();

    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", new season = {0}", this.NewSeasonName);
    }

    /// <summary>
    /// Flat copy of one season's turn data, holding only a name and turn numbers so it can be
    /// packed field by field.
    /// </summary>
    [ObjectExtension.DumpableStruct]
    public struct PackedSeason
    {
        public string Name;
        public int StartTurn;
        public int CurrentDuration;
        public int EndTurn;
        public int EstimatedStartTurn;
    }
}
