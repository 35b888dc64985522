/*
 * Asks to add one or more contenders to an encounter identified by its GUID. Each contender is a
 * ContenderInfo record. The two single-contender constructors build one record with fixed
 * defaults, while the list constructor keeps the caller's list as it is. Pack writes the encounter
 * GUID, the record count, and then each record field by field with its Deployment in the middle.
 * Unpack rebuilds the list from that exact layout, so both loops must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounter : Order
{
    [ObjectExtension.DumpableStruct]
    public struct ContenderInfo
    {
        public Deployment Deployment;
        public GameEntityGUID ContenderGUID;
        public byte Group;
        public bool IsReinforcement;
        public bool IsTakingPartInBattle;
        public int ReinforcementRanking;
        public bool IsValid;
        public bool IsCity;
        public bool IsCamp;
        public bool IsVillage;
    }

    [Flow(Control.Client)]
    public List<ContenderInfo> ContenderInfos { get; set; }

    [Flow(Control.Client)]
    public GameEntityGUID EncounterGUID { get; set; }


    public static StaticString AuthenticationPath = "GameServer/OrderJoinEncounter";

    public override StaticString Path => AuthenticationPath;

    public OrderJoinEncounter(GameEntityGUID encounterGuid, List<ContenderInfo> contenderInfo)
    {
        EncounterGUID = encounterGuid;

        // A null list throws ArgumentNullException. The list is stored by reference, so later
        // changes the caller makes to it show up in this order.
        if (contenderInfo == null)
        {
            throw new ArgumentNullException("contender");
        }

        ContenderInfos = contenderInfo;
    }

    /// <summary>
    /// Builds a single contender from an Army, taking its GUID; a null army throws
    /// ArgumentNullException. Unlike the GUID overload, ReinforcementRanking defaults to 0 here.
    /// </summary>
    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, Army contender, bool isReinforcement = false, int reinforcementRanking = 0)
    {
        EncounterGUID = encounterGuid;

        if (contender == null)
        {
            throw new ArgumentNullException("contender");
        }

        ContenderInfos = new List<ContenderInfo>();

        // Starting from default zeroes every field, so only the ones set below carry meaning.
        // IsTakingPartInBattle and IsValid are forced true, and the three settlement flags are set
        // false.
        ContenderInfo contenderInfo = default(ContenderInfo);
        contenderInfo.Group = group;
        contenderInfo.IsReinforcement = isReinforcement;
        contenderInfo.IsTakingPartInBattle = true;
        contenderInfo.ReinforcementRanking = reinforcementRanking;

        contenderInfo.Deployment = new Deployment();

        contenderInfo.ContenderGUID = contender.GUID;
        contenderInfo.IsValid = true;
        contenderInfo.IsCity = false;
        contenderInfo.IsCamp = false;
        contenderInfo.IsVillage = false;

        ContenderInfos.Add(contenderInfo);
    }

    /// <summary>
    /// Builds the same record as the Army overload but from a raw GUID, with no null check, and
    /// ReinforcementRanking defaults to -1.
    /// </summary>
    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, GameEntityGUID contenderGuid, bool isReinforcement = false, int reinforcementRanking = -1)
    {
        EncounterGUID = encounterGuid;

        ContenderInfos = new List<ContenderInfo>();

        ContenderInfo contenderInfo = default(ContenderInfo);
        contenderInfo.Group = group;
        contenderInfo.IsReinforcement = isReinforcement;
        contenderInfo.ReinforcementRanking = reinforcementRanking;
        contenderInfo.IsTakingPartInBattle = true;

        contenderInfo.Deployment = new Deployment();

        contenderInfo.ContenderGUID = contenderGuid;
        contenderInfo.IsValid = true;
        contenderInfo.IsCity = false;
        contenderInfo.IsCamp = false;
        contenderInfo.IsVillage = false;

        ContenderInfos.Add(contenderInfo);
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)EncounterGUID);

        // The count goes first so that Unpack knows how many records to read.
        writer.Write(ContenderInfos.Count);

        for (int index = 0; index < ContenderInfos.Count; index++)
        {
            ContenderInfo contenderInfo = ContenderInfos[index];
            writer.Write((ulong)contenderInfo.ContenderGUID);
            writer.Write(contenderInfo.Group);
            writer.Write(contenderInfo.IsReinforcement);
            writer.Write(contenderInfo.IsTakingPartInBattle);
            writer.Write(contenderInfo.ReinforcementRanking);
            writer.Write(contenderInfo.IsValid);
            // Each Deployment must be non-null. Entries built by these constructors always get
            // one, but entries in a caller's list must supply their own.
            contenderInfo.Deployment.Pack(writer);
            writer.Write(contenderInfo.IsCity);
            writer.Write(contenderInfo.IsCamp);
            writer.Write(contenderInfo.IsVillage);
        }
    }

    public override string ToString()
    {
        string subString = string.Empty;

        for (int i = 0; i < ContenderInfos.Count; i++)
        {
            // Adds one line per contender; for example, index 0 in group 1 gives a line like "[0]
            // = Guid=…, Group=1, TakingPartInBattle=True".
            subString += string.Format("\n[{0}] = Guid={1}, Group={2}, TakingPartInBattle={3}", i, ContenderInfos[i].ContenderGUID, ContenderInfos[i].Group, ContenderInfos[i].IsTakingPartInBattle);
        }

        return base.ToString() + string.Format(", encounter guid: {0}, contender(s) count: {1} {2}", EncounterGUID, ContenderInfos.Count, subString);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();

        int contenderCount = reader.ReadInt32();
        // The list is rebuilt from scratch, and a count of 0 yields an empty list.
        ContenderInfos = new List<ContenderInfo>();

        for (int i = 0; i < contenderCount; i++)
        {
            ContenderInfo contenderInfo = default(ContenderInfo);
            contenderInfo.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
            contenderInfo.Group = reader.ReadByte();
            contenderInfo.IsReinforcement = reader.ReadBoolean();
            contenderInfo.IsTakingPartInBattle = reader.ReadBoolean();
            contenderInfo.ReinforcementRanking = reader.ReadInt32();
            contenderInfo.IsValid = reader.ReadBoolean();

            contenderInfo.Deployment = new Deployment();
            contenderInfo.Deployment.Unpack(reader);

            contenderInfo.IsCity = reader.ReadBoolean();
            contenderInfo.IsCamp = reader.ReadBoolean();
            contenderInfo.IsVillage = reader.ReadBoolean();

            ContenderInfos.Add(contenderInfo);
        }
    }
}
