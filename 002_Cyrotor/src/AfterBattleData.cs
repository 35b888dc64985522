/*
 * Keeps a per-unit ring buffer of encounter statistics with one slot per turn, plus modifiers
 * built from an AfterBattleDefinition. Initialize must run first, because it sizes the buffer and
 * creates the modifiers. TurnUpdate picks the slot for the current turn and clears it if it holds
 * an older turn. RegisterEncounterData adds into that slot, and GetEncounterData sums a name
 * across all slots. Analyzers read those sums and call SetModifierBoost. ReadXml and WriteXml
 * store the buffer, the current index and the unit name, but not the modifiers.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AfterBattleData : IXmlSerializable
{
    /// <summary>
    /// Slot in encounterData for the current turn, set by TurnUpdate as the turn number modulo the
    /// buffer length.
    /// </summary>
    private int currentEncounterDataIndex;
    private List<AIParameter.AIModifier>[] encounterData;
    /// <summary>
    /// Turn each slot last held, or -1 if it has never been used; TurnUpdate compares against it to
    /// decide whether to clear the slot.
    /// </summary>
    private int[] encounterDataLastTurn;

    public AfterBattleData()
    {
    }

    public AfterBattleDefinition AfterBattleDefinition { get; set; }

    public List<AIParameter.AIModifier>[] EncounterData
    {
        get
        {
            return encounterData;
        }
    }

    public int[] EncounterDataLastTurn
    {
        get
        {
            return encounterDataLastTurn;
        }
    }

    public AfterBattleDataModifier[] Modifiers { get; set; }

    public StaticString UnitBodyName { get; set; }

    /// <summary>
    /// Adds the first entry with this name from each slot; the break stops at the first match per
    /// slot. A name that is absent everywhere gives 0. Because slots are cleared only when reused,
    /// the sum covers up to the last encounterDataMemorySize turns.
    /// </summary>
    public float GetEncounterData(StaticString encounterDataName)
    {
        float result = 0.0f;
        for (int i = 0; i < encounterData.Length; i++)
        {
            for (int j = 0; j < encounterData[i].Count; j++)
            {
                if (encounterData[i][j].Name == encounterDataName)
                {
                    result = result + encounterData[i][j].Value;
                    break;
                }
            }
        }

        return result;
    }

    public float GetModifierValue(StaticString modifierName)
    {
        for (int i = 0; i < this.Modifiers.Length; i++)
        {
            if (this.Modifiers[i].Name == modifierName)
                return this.Modifiers[i].Value;
        }
        // Falls back to 0.5 when no modifier has this name.
        return 0.5f;
    }

    public void Initialize(StaticString name, AfterBattleDefinition afterBattleDefinition, int encounterDataMemorySize = 5)
    {
        // The other overload sets UnitBodyName from the definition, so it must run before the
        // assignment below for the given name to win.
        Initialize(afterBattleDefinition, encounterDataMemorySize);

        UnitBodyName = name;
    }

    public void Initialize(AfterBattleDefinition afterBattleDefinition, int encounterDataMemorySize = 5)
    {
        UnitBodyName = afterBattleDefinition.Name;
        encounterData = new List<AIParameter.AIModifier>[encounterDataMemorySize];
        encounterDataLastTurn = new int[encounterDataMemorySize];
        for (int i = 0; i < encounterDataMemorySize; i++)
        {
            encounterData[i] = new List<AIParameter.AIModifier>();
            // Marking a slot -1 means the first TurnUpdate for any non-negative turn will claim
            // and clear it.
            encounterDataLastTurn[i] = -1;
        }
        this.AfterBattleDefinition = afterBattleDefinition;
        this.Modifiers = new AfterBattleDataModifier[afterBattleDefinition.AIModifiers.Length];
        for (int i = 0; i < this.Modifiers.Length; i++)
        {
            this.Modifiers[i] = new AfterBattleDataModifier();
            this.Modifiers[i].Name = afterBattleDefinition.AIModifiers[i].Name;
            this.Modifiers[i].BaseValue = afterBattleDefinition.AIModifiers[i].Value;
            // RefreshValue scales each modifier's clamped Boost by this 0.2, and Boost starts at
            // 0.
            this.Modifiers[i].BoostModifier = 0.2f;
        }
    }

    public void ReadXml(XmlReader reader)
    {
        UnitBodyName = (StaticString)reader.GetAttribute("Name");
        int nbEncounterData = reader.GetAttribute<int>("EncounterCount");
        currentEncounterDataIndex = reader.GetAttribute<int>("CurrentEncounterIndex");
        reader.ReadStartElement("AfterBattleData");
        // The arrays are reallocated only when missing or shorter than the saved count; lists
        // already present are kept, and read entries are appended to them.
        if (encounterData == null || encounterData.Length < nbEncounterData)
        {
            encounterData =  new List<AIParameter.AIModifier>[nbEncounterData];
            encounterDataLastTurn = new int[nbEncounterData];
        }
        for (int i = 0; i < nbEncounterData; i++)
        {
            if (encounterData[i] == null)
                encounterData[i] = new List<AIParameter.AIModifier>();
            // Reads attributes of the current EncounterData element; a missing LastTurn gives -1
            // and a missing Count gives 0.
            int lastTurn = reader.GetAttribute<int>("LastTurn", -1);
            encounterDataLastTurn[i] = lastTurn;
            int nbData = reader.GetAttribute<int>("Count", 0);
            // An empty slot's element is skipped whole; otherwise each Modifier child has its
            // attributes read and is then skipped.
            if (nbData == 0)
                reader.Skip();
            else
            {
                reader.ReadStartElement("EncounterData");
                for (int j = 0; j < nbData; j++)
                {
                    string name = reader.GetAttribute("Name");
                    float value = reader.GetAttribute<float>("Value");
                    reader.Skip();
                    encounterData[i].Add(new AIParameter.AIModifier((StaticString)name, value));
                }
                reader.ReadEndElement();
            }
        }
    }

    /// <summary>
    /// Works on the slot chosen by the last TurnUpdate, or on the slot restored by ReadXml. A
    /// matching entry is incremented, otherwise a new one is appended, so registering NumberOfHit
    /// with 1 twice gives 2.
    /// </summary>
    public void RegisterEncounterData(StaticString encounterDataName, float value)
    {
        for (int i = 0; i < encounterData[currentEncounterDataIndex].Count; i++)
        {
            if (encounterData[currentEncounterDataIndex][i].Name == encounterDataName)
            {
                encounterData[currentEncounterDataIndex][i].Value += value;
                return;
            }
        }

        encounterData[currentEncounterDataIndex].Add(new AIParameter.AIModifier(encounterDataName, value));
    }

    /// <summary>
    /// Every modifier with a matching name has its boost combined through AILayer.Boost; an unknown
    /// name changes nothing.
    /// </summary>
    public void SetModifierBoost(StaticString modifierName, float boost)
    {
        for (int i = 0; i < Modifiers.Length; i++)
        {
            if (Modifiers[i].Name == modifierName)
                Modifiers[i].Boost = AILayer.Boost(Modifiers[i].Boost, boost);
        }
    }

    public override string ToString()
    {
        return string.Format("{0}", this.AfterBattleDefinition.Name);
    }

    public void TurnUpdate(int turnNumber)
    {
        // With a buffer of 5, turn 12 maps to slot 2 and turn 17 maps to the same slot.
        currentEncounterDataIndex = turnNumber % encounterData.Length;
        // A slot that already belongs to this turn keeps its counts, so repeated calls in one turn
        // lose nothing. Stale entries are set to 0 rather than removed, so their names stay in the
        // list.
        if (encounterDataLastTurn[currentEncounterDataIndex] != turnNumber)
        {
            for (int i = 0; i < encounterData[currentEncounterDataIndex].Count; i++)
                encounterData[currentEncounterDataIndex][i].Value = 0.0f;
            encounterDataLastTurn[currentEncounterDataIndex] = turnNumber;
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<StaticString>("Name", UnitBodyName);
        // These attributes and the child elements below follow the layout ReadXml expects.
        writer.WriteAttributeString<int>("EncounterCount", encounterData.Length);
        writer.WriteAttributeString<int>("CurrentEncounterIndex", currentEncounterDataIndex);
        for (int i = 0; i < encounterData.Length; i++)
        {
            writer.WriteStartElement("EncounterData");
            writer.WriteAttributeString<int>("Count", encounterData[i].Count);
            writer.WriteAttributeString<int>("LastTurn", encounterDataLastTurn[i]);
            for (int j = 0; j < encounterData[i].Count; j++)
            {
                writer.WriteStartElement("Modifier");
                writer.WriteAttributeString<StaticString>("Name", encounterData[i][j].Name);
                writer.WriteAttributeString<float>("Value", encounterData[i][j].Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
