/*
 * Holds the AI's record of one battle: its state, the opponent, whether this side attacked, unit
 * and hero counts and power for both sides, and per-category pattern statistics. The constructor
 * marks the message as Battle feedback. ReadXml and WriteXml use a version-2 layout: scalar
 * attributes first, then the base message, then a UnitPatternStats element with one
 * UnitPatternStat child per category. Military power attributes exist from version 2, and older
 * data reads them as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;

public class FeedbackMessage_Battle : FeedbackMessage
{
    public FeedbackMessage_Battle()
        : base(BlackboardLayerID.Empire)
    {
        this.MessageType = FeedbackMessageType.Battle;
        // StrategyDecisionResults starts empty, while UnitPatternStats stays null until ReadXml or
        // a caller assigns it.
        this.StrategyDecisionResults = new List<DecisionResult>();
    }

    public int AllyHeroCount
    {
        get;
        set;
    }

    public float AllyMilitaryPower
    {
        get;
        set;
    }

    public int AllyUnitCount
    {
        get;
        set;
    }

    public float AllyUnitPatternPower
    {
        get;
        set;
    }

    public BattleStateType BattleState
    {
        get;
        set;
    }

    public bool IsAttacking
    {
        get;
        set;
    }

    public int OpponentEmpireIndex
    {
        get;
        set;
    }

    public int OpponentHeroCount
    {
        get;
        set;
    }

    public float OpponentMilitaryPower
    {
        get;
        set;
    }

    public int OpponentUnitCount
    {
        get;
        set;
    }

    public float OpponentUnitPatternPower
    {
        get;
        set;
    }

    public List<DecisionResult> StrategyDecisionResults { get; set; }

    /// <summary>
    /// The dictionary is keyed by pattern category and each key appears once, so saved data with a
    /// repeated category makes ReadXml throw from Dictionary.Add.
    /// </summary>
    public Dictionary<StaticString, UnitPatternStatistics> UnitPatternStats { get; set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();

        this.BattleState = (BattleStateType)reader.GetAttribute<int>("BattleState");
        this.OpponentEmpireIndex = reader.GetAttribute<int>("OpponentEmpireIndex");
        this.IsAttacking = reader.GetAttribute<bool>("IsAttacking");
        this.AllyUnitCount = reader.GetAttribute<int>("AllyUnitCount");
        this.AllyHeroCount = reader.GetAttribute<int>("AllyHeroCount");
        this.OpponentUnitCount = reader.GetAttribute<int>("OpponentUnitCount");
        this.OpponentHeroCount = reader.GetAttribute<int>("OpponentHeroCount");
        // The pattern powers are saved under the shorter attribute names AllyPower and
        // OpponentPower.
        this.AllyUnitPatternPower = reader.GetAttribute<float>("AllyPower");
        this.OpponentUnitPatternPower = reader.GetAttribute<float>("OpponentPower");
        if (version >= 2)
        {
            this.AllyMilitaryPower = reader.GetAttribute<float>("AllyMilitaryPower");
            this.OpponentMilitaryPower = reader.GetAttribute<float>("OpponentMilitaryPower");
        }
        else
        {
            // Version 1 data has no military power, so both sides are set to 0.
            this.AllyMilitaryPower = 0f;
            this.OpponentMilitaryPower = 0f;
        }
        base.ReadXml(reader);

        // Count is read after base.ReadXml, from the UnitPatternStats element that WriteXml writes
        // at that point, before ReadStartElement enters it.
        int unitPatternStatCount = reader.GetAttribute<int>("Count");
        this.UnitPatternStats = new Dictionary<StaticString, UnitPatternStatistics>();
        reader.ReadStartElement("UnitPatternStats");
        // Exactly Count children are read: with Count 3, three UnitPatternStat elements are
        // consumed, and Skip moves past each one after its attributes are taken.
        for (int i = 0; i < unitPatternStatCount; i++)
        {
            UnitPatternStatistics unitPatternStatistics = new UnitPatternStatistics();
            unitPatternStatistics.AllyCount = reader.GetAttribute<int>("AllyCount");
            unitPatternStatistics.AllyPower = reader.GetAttribute<float>("AllyPower");
            unitPatternStatistics.OpponentCount = reader.GetAttribute<int>("OpponentCount");
            unitPatternStatistics.OpponentPower = reader.GetAttribute<float>("OpponentPower");
            // The category attribute string becomes the dictionary key.
            this.UnitPatternStats.Add(reader.GetAttribute<string>("Category"), unitPatternStatistics);
            reader.Skip();
        }
        reader.ReadEndElement();
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        int empireVersion = writer.WriteVersionAttribute(2);

        writer.WriteAttributeString<int>("BattleState", (int)this.BattleState);
        writer.WriteAttributeString<int>("OpponentEmpireIndex", this.OpponentEmpireIndex);
        writer.WriteAttributeString<bool>("IsAttacking", this.IsAttacking);
        writer.WriteAttributeString<int>("AllyUnitCount", this.AllyUnitCount);
        writer.WriteAttributeString<int>("AllyHeroCount", this.AllyHeroCount);
        writer.WriteAttributeString<float>("AllyPower", (float)this.AllyUnitPatternPower);
        writer.WriteAttributeString<int>("OpponentUnitCount", this.OpponentUnitCount);
        writer.WriteAttributeString<int>("OpponentHeroCount", this.OpponentHeroCount);
        writer.WriteAttributeString<float>("OpponentPower", (float)this.OpponentUnitPatternPower);
        if (empireVersion >= 2)
        {
            writer.WriteAttributeString<float>("AllyMilitaryPower", (float)this.AllyMilitaryPower);
            writer.WriteAttributeString<float>("OpponentMilitaryPower", (float)this.OpponentMilitaryPower);
        }
        base.WriteXml(writer);

        writer.WriteStartElement("UnitPatternStats");
        // Count is written first so that ReadXml knows how many children to read; UnitPatternStats
        // must be assigned before WriteXml is called.
        writer.WriteAttributeString<int>("Count", this.UnitPatternStats.Count);
        foreach (KeyValuePair<StaticString, UnitPatternStatistics> keyValuePair in this.UnitPatternStats)
        {
            writer.WriteStartElement("UnitPatternStat");
            writer.WriteAttributeString<int>("AllyCount", keyValuePair.Value.AllyCount);
            writer.WriteAttributeString<float>("AllyPower", keyValuePair.Value.AllyPower);
            writer.WriteAttributeString<int>("OpponentCount", keyValuePair.Value.OpponentCount);
            writer.WriteAttributeString<float>("OpponentPower", keyValuePair.Value.OpponentPower);
            writer.WriteAttributeString<string>("Category", keyValuePair.Key.ToString());
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// The state is saved as an int, so reordering these members changes how stored battles are
    /// read back.
    /// </summary>
    public enum BattleStateType
    {
        Unknown,
        Deployment,
        Targeting,
        Finished_Draw,
        Finished_Won,
        Finished_Lost
    }

    /// <summary>
    /// Counts and power for both sides within one pattern category; all values are zero until set.
    /// </summary>
    public class UnitPatternStatistics
    {
        public UnitPatternStatistics()
        {
            this.AllyCount = 0;
            this.OpponentCount = 0;
            this.AllyPower = 0f;
            this.OpponentPower = 0f;
        }

        public int AllyCount { get; set; }

        public float AllyPower { get; set; }

        public int OpponentCount { get; set; }

        public float OpponentPower { get; set; }
    }


}
