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

        if (contenderInfo == null)
        {
            throw new ArgumentNullException("contender");
        }

        ContenderInfos = contenderInfo;
    }

    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, Army contender, bool isReinforcement = false, int reinforcementRanking = 0)
    {
        EncounterGUID = encounterGuid;

        if (contender == null)
        {
            throw new ArgumentNullException("contender");
        }

        ContenderInfos = new List<ContenderInfo>();

        ContenderInfo i = default(ContenderInfo);
        i.Group = group;
        i.IsReinforcement = isReinforcement;
        i.IsTakingPartInBattle = true;
        i.ReinforcementRanking = reinforcementRanking;

        i.Deployment = new Deployment();

        i.ContenderGUID = contender.GUID;
        i.IsValid = true;
        i.IsCity = false;
        i.IsCamp = false;
        i.IsVillage = false;

        ContenderInfos.Add(i);
    }

    public OrderJoinEncounter(GameEntityGUID encounterGuid, byte group, GameEntityGUID contenderGuid, bool isReinforcement = false, int reinforcementRanking = -1)
    {
        EncounterGUID = encounterGuid;

        ContenderInfos = new List<ContenderInfo>();

        ContenderInfo i = default(ContenderInfo);
        i.Group = group;
        i.IsReinforcement = isReinforcement;
        i.ReinforcementRanking = reinforcementRanking;
        i.IsTakingPartInBattle = true;

        i.Deployment = new Deployment();

        i.ContenderGUID = contenderGuid;
        i.IsValid = true;
        i.IsCity = false;
        i.IsCamp = false;
        i.IsVillage = false;

        ContenderInfos.Add(i);
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)EncounterGUID);

        writer.Write(ContenderInfos.Count);

        for (int index = 0; index < ContenderInfos.Count; index++)
        {
            ContenderInfo i = ContenderInfos[index];
            writer.Write((ulong)i.ContenderGUID);
            writer.Write(i.Group);
            writer.Write(i.IsReinforcement);
            writer.Write(i.IsTakingPartInBattle);
            writer.Write(i.ReinforcementRanking);
            writer.Write(i.IsValid);
            i.Deployment.Pack(writer);
            writer.Write(i.IsCity);
            writer.Write(i.IsCamp);
            writer.Write(i.IsVillage);
        }
    }

    public override string ToString()
    {
        string subString = string.Empty;

        for (int i = 0; i < ContenderInfos.Count; i++)
        {
            subString += string.Format("\n[{0}] = Guid={1}, Group={2}, TakingPartInBattle={3}", i, ContenderInfos[i].ContenderGUID, ContenderInfos[i].Group, ContenderInfos[i].IsTakingPartInBattle);
        }

        return base.ToString() + string.Format(", encounter guid: {0}, contender(s) count: {1} {2}", EncounterGUID, ContenderInfos.Count, subString);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        EncounterGUID = (GameEntityGUID)reader.ReadUInt64();

        int num = reader.ReadInt32();
        ContenderInfos = new List<ContenderInfo>();

        for (int i = 0; i < num; i++)
        {
            ContenderInfo i2 = default(ContenderInfo);
            i2.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
            i2.Group = reader.ReadByte();
            i2.IsReinforcement = reader.ReadBoolean();
            i2.IsTakingPartInBattle = reader.ReadBoolean();
            i2.ReinforcementRanking = reader.ReadInt32();
            i2.IsValid = reader.ReadBoolean();

            i2.Deployment = new Deployment();
            i2.Deployment.Unpack(reader);

            i2.IsCity = reader.ReadBoolean();
            i2.IsCamp = reader.ReadBoolean();
            i2.IsVillage = reader.ReadBoolean();

            ContenderInfos.Add(i2);
        }
    }
}
