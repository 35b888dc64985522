/*
 * Describes what a quest-driven army should do: a behaviour type, an optional target city or
 * empire, a number of siege turns and how many turns pass before it leaves a region. The same
 * fields round-trip through three formats: a fixed-order binary layout, System.Xml.Serialization
 * attributes with the city GUID exposed as a string, and a versioned Cyrotor XML element made only
 * of attributes. IsValid tells whether the chosen behaviour has the targets it needs.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.IO;
using System.Xml.Serialization;

public class QuestArmyObjective : Cyrotor.Xml.Serialization.IXmlSerializable
{
    public enum QuestBehaviourType
    {
        Roaming,
        Offense,
        PacifistRoaming,
        SeaMonsterRoaming,
        Undefined,
        FleeRoaming
    }

    /// <summary>
    /// Defaults are no target (empire -1, city 0), Undefined behaviour, 4 siege turns and 10 turns
    /// before leaving a region. Older XML versions keep these values for fields they do not
    /// contain.
    /// </summary>
    public QuestArmyObjective()
    {
        this.TargetEmpireIndex = -1;
        this.BehaviourType = QuestBehaviourType.Undefined;
        this.TargetCityGUID = GameEntityGUID.Zero;

        this.SiegeTurnsNumber = 4;
        this.TurnBeforeLeavingRegion = 10;
    }

    public QuestArmyObjective(QuestBehaviourType behaviourType)
    {
        this.TargetEmpireIndex = -1;
        this.BehaviourType = behaviourType;
        this.TargetCityGUID = GameEntityGUID.Zero;

        this.SiegeTurnsNumber = 4;
        this.TurnBeforeLeavingRegion = 10;
    }

    /// <summary>
    /// Built with the parameterless constructor, so its behaviour is Undefined and IsValid is
    /// false.
    /// </summary>
    public static QuestArmyObjective Invalid = new QuestArmyObjective();

    //Properties

    [XmlElement]
    public QuestBehaviourType BehaviourType { get; set; }

    [XmlElement]
    public int SiegeTurnsNumber { get; set; }

    [XmlElement]
    public int TurnBeforeLeavingRegion { get; set; }

    public bool IsValid
    {
        get
        {
            // The roaming kinds need no target. Offense needs a target city or empire, so Offense
            // with city 0 and empire -1 is invalid. Undefined and any value outside the enum are
            // invalid.
            switch (this.BehaviourType)
            {
                case QuestBehaviourType.Roaming:
                case QuestBehaviourType.PacifistRoaming:
                case QuestBehaviourType.SeaMonsterRoaming:
                case QuestBehaviourType.FleeRoaming:
                    return true;

                case QuestBehaviourType.Offense:
                    return this.TargetCityGUID != 0ul || this.TargetEmpireIndex != -1;

                default:
                case QuestBehaviourType.Undefined:
                    return false;
            }
        }
    }

    [XmlElement]
    public int TargetEmpireIndex { get; set; }

    /// <summary>
    /// Hidden from XmlSerializer and exposed as a string under the same element name. The setter
    /// ignores text that does not parse as a ulong, keeping the current value, so "42" sets 42 and
    /// "abc" changes nothing.
    /// </summary>
    [XmlIgnore]
    public ulong TargetCityGUID { get; set; }

    [XmlElement("TargetCityGUID")]
    public string XmlSerializableTargetCityGUID
    {
        get
        {
            return TargetCityGUID.ToString();
        }
        set
        {
            ulong tryValue;
            if (ulong.TryParse(value, out tryValue))
            {
                TargetCityGUID = tryValue;
            }
        }
    }

    //Public methods

    public void Deserialize(BinaryReader reader)
    {
        // The field order must match Serialize exactly: an 8-byte city GUID followed by four
        // 4-byte ints, 24 bytes in all.
        this.TargetCityGUID = reader.ReadUInt64();
        this.TargetEmpireIndex = reader.ReadInt32();
        this.BehaviourType = (QuestBehaviourType)reader.ReadInt32();
        this.SiegeTurnsNumber = reader.ReadInt32();
        this.TurnBeforeLeavingRegion = reader.ReadInt32();
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(this.TargetCityGUID);
        writer.Write(this.TargetEmpireIndex);
        writer.Write((int)this.BehaviourType);
        writer.Write(this.SiegeTurnsNumber);
        writer.Write(this.TurnBeforeLeavingRegion);
    }

    public override string ToString()
    {
        return string.Format("Behaviour: {0}, Target City GUID: {1}, Target Empire: {2}, Siege Turns Number {3}",
                            this.BehaviourType, this.TargetCityGUID, this.TargetEmpireIndex, this.SiegeTurnsNumber);
    }

    #region Implementation of IXmlSerializable
    public void ReadXml(XmlReader reader)
    {
        // Later versions add fields: 3 adds SiegeTurnsNumber and 4 adds TurnBeforeLeavingRegion;
        // fields absent from older data keep their constructor defaults.
        int version = reader.ReadVersionAttribute();
        
        this.TargetEmpireIndex = reader.GetAttribute<int>("TargetEmpireIndex");

        if (version >= 4)
        {
            this.TurnBeforeLeavingRegion = reader.GetAttribute<int>("TurnBeforeLeavingRegion");
        }

        if (version >= 3)
        {
            this.SiegeTurnsNumber = reader.GetAttribute<int>("SiegeTurnsNumber");
        }

        if (version >= 2)
        {
            this.BehaviourType = (QuestBehaviourType)reader.GetAttribute<int>("Behaviour");
            this.TargetCityGUID = reader.GetAttribute<ulong>("TargetCityGUID");
        }
        else
        {
            // Before version 2, the behaviour was stored as the enum member's name and the city
            // under TargetGUID; Enum.Parse throws on a name that is not a QuestBehaviourType
            // member.
            this.BehaviourType = (QuestBehaviourType)System.Enum.Parse(typeof(QuestBehaviourType), reader.GetAttribute<string>("Behaviour"));
            this.TargetCityGUID = reader.GetAttribute<ulong>("TargetGUID");
        }

        reader.ReadStartElement();

        // Version 1 elements also have a TargetPosition child, which is skipped because this class
        // keeps no position.
        if (version < 2)
        {
            //skip the target position
            reader.Skip("TargetPosition");
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        // Always writes version 4, with every field as an attribute and no child elements,
        // matching the newest branch of ReadXml.
        writer.WriteVersionAttribute(4);
        writer.WriteAttributeString<int>("Behaviour", (int)this.BehaviourType);
        writer.WriteAttributeString<int>("TargetEmpireIndex", this.TargetEmpireIndex);
        writer.WriteAttributeString<ulong>("TargetCityGUID", this.TargetCityGUID);
        writer.WriteAttributeString<int>("SiegeTurnsNumber", this.SiegeTurnsNumber);
        writer.WriteAttributeString<int>("TurnBeforeLeavingRegion", this.TurnBeforeLeavingRegion);
    }
    #endregion
}
