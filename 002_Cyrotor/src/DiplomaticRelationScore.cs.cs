/*
 * Keeps a diplomatic relation score as a sum of named, timed modifiers and moves it forward turn
 * by turn. Each modifier belongs to a name, and every name has one ModifiersData aggregate that
 * caps the combined trend and value of all its modifiers. AddModifier, RemoveModifiers,
 * EndTurnUpdate and ReadXml change the modifier list and then call RefreshScore. RefreshScore
 * rebuilds every aggregate, applies the trend caps to each modifier, clamps each name's value and
 * then the overall Value. The per-name totals are never saved: WriteXml stores only the modifiers
 * and the id counter, and loading rebuilds the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Holds the active modifiers, one aggregate per modifier name, and the summed Value and Trend.
/// Value is clamped to [MinimumScore, MaximumScore]; Trend is not.
/// </summary>
[Diagnostics.Tag("UnitTests")]
public class DiplomaticRelationScore : IXmlSerializable, IDumpable, IRelationScoreProvider
{
    /// <summary>
    /// Per-name aggregate shared by every modifier with the same definition name. The outer class
    /// writes its public counters and resets them on each refresh.
    /// </summary>
    public class ModifiersData
    {
        public int ModifiersCount;
        public float TotalTrend;
        public float TotalValue;

        /// <summary>
        /// Divides the trend bounds only, not the value bounds. For example, a definition maximum
        /// trend of 10 with a factor of 2 allows 5.
        /// </summary>
        private readonly float turnDurationFactor;

        /// <summary>
        /// The definition kept here is the one from the first modifier added or loaded under this
        /// name; later modifiers with the same name reuse this aggregate.
        /// </summary>
        public ModifiersData(DiplomaticRelationScoreModifierDefinition definition, float turnDurationFactor)
        {
            this.turnDurationFactor = turnDurationFactor;

            this.Definition = definition;
        }

        public StaticString Category
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.Category;
            }
        }

        public StaticString Name
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.Name;
            }
        }

        /// <summary>
        /// Per-turn trend cap scaled by the turn duration factor. A factor of 0 would make it
        /// infinite.
        /// </summary>
        public float MaximumCumulativeTrendValue
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.MaximumCumulativeTrendValue / this.turnDurationFactor;
            }
        }

        public float MinimumCumulativeTrendValue
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.MinimumCumulativeTrendValue / this.turnDurationFactor;
            }
        }

        /// <summary>
        /// Unlike the trend bounds, the value bounds are taken from the definition unscaled.
        /// </summary>
        public float MaximumCumulativeValue
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.MaximumCumulativeValue;
            }
        }

        public float MinimumCumulativeValue
        {
            get
            {
                Diagnostics.Assert(this.Definition != null);
                return this.Definition.MinimumCumulativeValue;
            }
        }

        protected DiplomaticRelationScoreModifierDefinition Definition
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the factor that scales each modifier's trend so the name's summed trend fits its
        /// bounds. With max 10 and TotalTrend 15 it gives 10/15 ≈ 0.67. With min -10 and TotalTrend
        /// -20 it gives 0.5. Inside the bounds it gives 1. The argument is only checked by the
        /// assert.
        /// </summary>
        public float ComputeTrendRatio(float turnDurationRatio)
        {
            Diagnostics.Assert(turnDurationRatio > 0);

            float maximumTrendValue = this.MaximumCumulativeTrendValue;
            float minimumTrendValue = this.MinimumCumulativeTrendValue;

            // The max test comes first, so when TotalTrend exceeds the maximum the minimum is
            // never looked at.
            float trendRatio = this.TotalTrend > maximumTrendValue ?
                maximumTrendValue / this.TotalTrend :
                this.TotalTrend < minimumTrendValue ?
                    minimumTrendValue / this.TotalTrend :
                    1f;

            // Abs keeps the ratio non-negative even when a bound and the total have opposite
            // signs.
            return UnityEngine.Mathf.Abs(trendRatio);
        }
    }

    /// <summary>
    /// Grows on every add and is saved and loaded, so ids are never reused after removal, even
    /// across a reload.
    /// </summary>
    private int nextModifierId;

    /// <summary>
    /// Names in the order first seen, used for deterministic iteration over the aggregates. Names
    /// stay here after their last modifier is removed, and refresh zeroes their totals.
    /// </summary>
    private List<StaticString> modifierNames = new List<StaticString>();

    private List<DiplomaticRelationScoreModifier> modifiers = new List<DiplomaticRelationScoreModifier>();

    /// <summary>
    /// One aggregate per name, always kept in step with modifierNames.
    /// </summary>
    private Dictionary<StaticString, ModifiersData> mofifiersDataByModifiersName = new Dictionary<StaticString, ModifiersData>();

    /// <summary>
    /// With the defaults, the score is bounded to [-100, 100] and trend caps are not scaled.
    /// </summary>
    public DiplomaticRelationScore(float defaultTurnDurationFactor = 1, float minimumScore = -100, float maximumScore = 100)
    {
        this.DefaultTurnDurationFactor = defaultTurnDurationFactor;
        this.MinimumScore = minimumScore;
        this.MaximumScore = maximumScore;

        this.Trend = 0f;
        this.Value = 0f;
    }

    /// <summary>
    /// Exposes the internal list itself, not a copy, for the debug viewer.
    /// </summary>
    public IEnumerable<DiplomaticRelationScoreModifier> Debug_Mofifiers { get { return this.modifiers; } }

    public float DefaultTurnDurationFactor { get; private set; }

    public float MaximumScore { get; private set; }

    public float MinimumScore { get; private set; }

    /// <summary>
    /// The enumeration order follows the dictionary, not modifierNames.
    /// </summary>
    public IEnumerable<ModifiersData> MofifiersDatas
    {
        get
        {
            Diagnostics.Assert(this.mofifiersDataByModifiersName != null);
            return this.mofifiersDataByModifiersName.Values;
        }
    }
    /// <summary>
    /// Both are recomputed only by RefreshScore; between calls they reflect the last refresh.
    /// </summary>
    public float Trend { get; protected set; }
    public float Value { get; protected set; }

    /// <summary>
    /// Returns the new modifier id, or -1 without changes when a multiplier is negative or the
    /// definition is null. A multiplier of 0 is accepted.
    /// </summary>
    public int AddModifier(DiplomaticRelationScoreModifierDefinition definition, float multiplier = 1f, float personalityMultiplier = 1f, string curveReferenceOverride = null)
    {
        if (multiplier < 0f)
        {
            Diagnostics.LogError("multiplier must be positive.");
            return -1;
        }
        if (personalityMultiplier < 0f)
        {
            Diagnostics.LogError("personalityMultiplier must be positive.");
            return -1;
        }
        if (definition == null)
        {
            Diagnostics.LogError("Can't add diplomatic relation score modifier because the definition is null.");
            return -1;
        }

        Diagnostics.Assert(!StaticString.IsNullOrEmpty(definition.Name));
        Diagnostics.Assert(this.modifiers != null && this.mofifiersDataByModifiersName != null && this.modifierNames != null);

        // Registers the name and its aggregate only once, so several modifiers of the same
        // definition share one cap.
        if (!this.modifierNames.Contains(definition.Name))
        {
            this.modifierNames.Add(definition.Name);
        }
        if (!this.mofifiersDataByModifiersName.ContainsKey(definition.Name))
        {
            this.mofifiersDataByModifiersName.Add(definition.Name, new ModifiersData(definition, this.DefaultTurnDurationFactor));
        }

        // The id is the counter value before it is incremented, so the first modifier gets 0 and
        // the next gets 1.
        DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = new DiplomaticRelationScoreModifier(definition, this.nextModifierId, this.DefaultTurnDurationFactor, multiplier, personalityMultiplier, curveReferenceOverride);

        this.modifiers.Add(diplomaticRelationScoreModifier);

        // Refreshes right away so Value and Trend include the new modifier before the caller reads
        // them.
        this.RefreshScore();

        this.nextModifierId++;

        return diplomaticRelationScoreModifier.Id;
    }

    /// <summary>
    /// A null predicate counts every modifier.
    /// </summary>
    public int CountModifiers(Func<DiplomaticRelationScoreModifier, bool> predicate)
    {
        Diagnostics.Assert(this.modifiers != null);

        if (predicate == null)
        {
            return this.modifiers.Count;
        }

        return this.modifiers.Count(predicate);
    }

    /// <summary>
    /// Advances one turn. It drops finished modifiers, computes the trend ratios from the survivors
    /// only, lets each survivor advance with its ratio, and then rebuilds the totals.
    /// </summary>
    public void EndTurnUpdate()
    {
        Diagnostics.Assert(this.modifiers != null && this.mofifiersDataByModifiersName != null && this.modifierNames != null);

        // Starts each name's trend sum from zero; counts and values are rebuilt later by
        // RefreshScore.
        for (int i = 0; i < this.modifierNames.Count; i++)
        {
            StaticString modifierName = this.modifierNames[i];

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
            Diagnostics.Assert(modifiersData != null);

            modifiersData.TotalTrend = 0f;
        }

        // Pour chaque modifieur flaggé pour supression on le supprime.
        for (int i = this.modifiers.Count - 1; i >= 0; i--)
        {
            // Walking backwards lets RemoveAt run without shifting entries that have not been
            // visited yet.
            DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = this.modifiers[i];
            Diagnostics.Assert(diplomaticRelationScoreModifier != null && diplomaticRelationScoreModifier.Definition != null);

            if (diplomaticRelationScoreModifier.IsFinished)
            {
                this.modifiers.RemoveAt(i);
            }
            else
            {
                Diagnostics.Assert(!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifier.Definition.Name));
                Diagnostics.Assert(this.mofifiersDataByModifiersName.ContainsKey(diplomaticRelationScoreModifier.Definition.Name));

                ModifiersData modifiersData = this.mofifiersDataByModifiersName[diplomaticRelationScoreModifier.Definition.Name];
                Diagnostics.Assert(modifiersData != null);

                // Only the surviving modifiers contribute, so a finished modifier no longer takes
                // up part of its name's trend cap.
                modifiersData.TotalTrend += diplomaticRelationScoreModifier.ComputeTheoricalTrend();
            }
        }

        // Pour chaque modifieur on applique la tendance
        for (int i = 0; i < this.modifiers.Count; i++)
        {
            DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = this.modifiers[i];
            Diagnostics.Assert(diplomaticRelationScoreModifier != null && diplomaticRelationScoreModifier.Definition != null);

            Diagnostics.Assert(!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifier.Definition.Name));
            Diagnostics.Assert(this.mofifiersDataByModifiersName.ContainsKey(diplomaticRelationScoreModifier.Definition.Name));

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[diplomaticRelationScoreModifier.Definition.Name];
            Diagnostics.Assert(modifiersData != null);

            // All modifiers of one name get the same ratio, because it comes from their shared
            // aggregate.
            float trendRatio = modifiersData.ComputeTrendRatio(diplomaticRelationScoreModifier.TurnDurationFactor);

            diplomaticRelationScoreModifier.EndTurnUpdate(trendRatio);
        }

        // Rebuilds the aggregates and totals from the advanced modifiers.
        this.RefreshScore();
    }

    /// <summary>
    /// Returns null when no modifier has this id.
    /// </summary>
    public DiplomaticRelationScoreModifier GetModifier(int modifierId)
    {
        Diagnostics.Assert(this.modifiers != null);

        return this.modifiers.Find(modifier => modifier.Id == modifierId);
    }

    /// <summary>
    /// Without a predicate it returns the live internal list; with one it returns a new list from
    /// FindAll.
    /// </summary>
    public IEnumerable<DiplomaticRelationScoreModifier> GetModifiers(Predicate<DiplomaticRelationScoreModifier> match = null)
    {
        Diagnostics.Assert(this.modifiers != null);

        if (match == null)
        {
            return this.modifiers;
        }

        return this.modifiers.FindAll(match);
    }

    /// <summary>
    /// Sums the clamped per-name totals from the last refresh for every name in the category;
    /// returns 0 if none match. The sum is not clamped to the score range.
    /// </summary>
    public float GetScoreByCategory(StaticString categoryName)
    {
        if (StaticString.IsNullOrEmpty(categoryName))
        {
            throw new ArgumentNullException("categoryName");
        }

        float totalScore = 0f;

        Diagnostics.Assert(this.modifierNames != null && this.mofifiersDataByModifiersName != null);

        for (int i = 0; i < this.modifierNames.Count; i++)
        {
            StaticString modifierName = this.modifierNames[i];

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
            // A category can cover several names, so every name is checked rather than stopping at
            // the first match.
            if (modifiersData.Category != categoryName)
            {
                continue;
            }

            totalScore += modifiersData.TotalValue;
        }
        
        return totalScore;
    }

    /// <summary>
    /// Returns the clamped total of one name from the last refresh, or 0 for a name never added.
    /// </summary>
    public float GetScoreByName(StaticString modifierName)
    {
        if (StaticString.IsNullOrEmpty(modifierName))
        {
            throw new ArgumentNullException("modifierName");
        }

        Diagnostics.Assert(this.mofifiersDataByModifiersName != null);

        if (!this.mofifiersDataByModifiersName.ContainsKey(modifierName))
        {
            return 0f;
        }

        Diagnostics.Assert(this.mofifiersDataByModifiersName[modifierName] != null);

        return this.mofifiersDataByModifiersName[modifierName].TotalValue;
    }

    /// <summary>
    /// Maps a name's total onto [0, 1] within its value bounds. With min -20, max 30 and total 5,
    /// this gives (5 + 20) / 50 = 0.5.
    /// </summary>
    public float GetNormalizedScoreByName(StaticString modifierName)
    {
        if (StaticString.IsNullOrEmpty(modifierName))
        {
            throw new ArgumentNullException("modifierName");
        }

        Diagnostics.Assert(this.mofifiersDataByModifiersName != null);

        if (!this.mofifiersDataByModifiersName.ContainsKey(modifierName))
        {
            return 0f;
        }

        Diagnostics.Assert(this.mofifiersDataByModifiersName[modifierName] != null);

        float range = this.mofifiersDataByModifiersName[modifierName].MaximumCumulativeValue - this.mofifiersDataByModifiersName[modifierName].MinimumCumulativeValue;
        // A zero or inverted range returns 0 instead of dividing by it.
        if (range <= float.Epsilon)
        {
            return 0f;
        }

        return UnityEngine.Mathf.Clamp01((this.mofifiersDataByModifiersName[modifierName].TotalValue - this.mofifiersDataByModifiersName[modifierName].MinimumCumulativeValue) / range);
    }

    /// <summary>
    /// Recomputes everything from the modifier list in four passes. It sums theoretical trends per
    /// name, scales each modifier's trend by its name's ratio, accumulates the capped trends and
    /// values per name, and then clamps and totals. The first reset is needed because the sums add
    /// to existing values.
    /// </summary>
    public void RefreshScore()
    {
        // Without this reset, the trend sums below would add to totals left over from an earlier
        // call.
        this.ResetAllModifersData();

        Diagnostics.Assert(this.modifiers != null && this.mofifiersDataByModifiersName != null && this.modifierNames != null);

        // The order is irrelevant here, since this pass only adds to sums.
        for (int i = this.modifiers.Count - 1; i >= 0; i--)
        {
            DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = this.modifiers[i];
            Diagnostics.Assert(diplomaticRelationScoreModifier != null && diplomaticRelationScoreModifier.Definition != null);

            Diagnostics.Assert(!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifier.Definition.Name));
            Diagnostics.Assert(this.mofifiersDataByModifiersName.ContainsKey(diplomaticRelationScoreModifier.Definition.Name));

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[diplomaticRelationScoreModifier.Definition.Name];
            Diagnostics.Assert(modifiersData != null);

            modifiersData.TotalTrend += diplomaticRelationScoreModifier.ComputeTheoricalTrend();
        }

        // On normalise la tendance par modifieur.
        for (int i = 0; i < this.modifiers.Count; i++)
        {
            DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = this.modifiers[i];
            Diagnostics.Assert(diplomaticRelationScoreModifier != null && diplomaticRelationScoreModifier.Definition != null);

            Diagnostics.Assert(!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifier.Definition.Name));
            Diagnostics.Assert(this.mofifiersDataByModifiersName.ContainsKey(diplomaticRelationScoreModifier.Definition.Name));

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[diplomaticRelationScoreModifier.Definition.Name];
            Diagnostics.Assert(modifiersData != null);

            // The ratio uses the theoretical totals from the pass above, so every modifier must be
            // summed before any trend is scaled.
            float trendRatio = modifiersData.ComputeTrendRatio(diplomaticRelationScoreModifier.TurnDurationFactor);

            diplomaticRelationScoreModifier.RefreshTrend(trendRatio);
        }

        // Clears the theoretical sums so TotalTrend can hold the capped trends read back from the
        // modifiers.
        this.ResetAllModifersData();

        Diagnostics.Assert(this.modifiers != null && this.mofifiersDataByModifiersName != null && this.modifierNames != null);

        for (int i = 0; i < this.modifiers.Count; i++)
        {
            DiplomaticRelationScoreModifier diplomaticRelationScoreModifier = this.modifiers[i];
            Diagnostics.Assert(diplomaticRelationScoreModifier != null && diplomaticRelationScoreModifier.Definition != null);

            Diagnostics.Assert(!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifier.Definition.Name));
            Diagnostics.Assert(this.mofifiersDataByModifiersName.ContainsKey(diplomaticRelationScoreModifier.Definition.Name));

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[diplomaticRelationScoreModifier.Definition.Name];
            Diagnostics.Assert(modifiersData != null);

            // The count tells the final pass which names still have modifiers.
            modifiersData.ModifiersCount++;

            modifiersData.TotalTrend += diplomaticRelationScoreModifier.Trend;
            modifiersData.TotalValue += diplomaticRelationScoreModifier.Value;
        }

        // Totals are rebuilt from the aggregates, so earlier values must not carry over.
        this.Value = 0f;
        this.Trend = 0f;

        for (int i = 0; i < this.modifierNames.Count; i++)
        {
            StaticString modifierName = this.modifierNames[i];

            ModifiersData modifiersData = this.mofifiersDataByModifiersName[modifierName];
            Diagnostics.Assert(modifiersData != null);

            // A name whose modifiers are all removed contributes nothing, and its totals stay at
            // zero.
            if (modifiersData.ModifiersCount == 0)
            {
                modifiersData.TotalTrend = 0f;
                modifiersData.TotalValue = 0f;
                continue;
            }

            Diagnostics.Assert(modifiersData.TotalTrend <= modifiersData.MaximumCumulativeTrendValue + 0.0001f && modifiersData.TotalTrend >= modifiersData.MinimumCumulativeTrendValue - 0.0001f, "Total trend value {0} must be in [{1},{2}]", modifiersData.TotalTrend, modifiersData.MinimumCumulativeTrendValue, modifiersData.MaximumCumulativeTrendValue);
            // Caps a name's combined value. For example, two modifiers worth 30 and 40 under a
            // maximum of 50 yield 50.
            modifiersData.TotalValue = UnityEngine.Mathf.Clamp(modifiersData.TotalValue, modifiersData.MinimumCumulativeValue, modifiersData.MaximumCumulativeValue);

            this.Trend += modifiersData.TotalTrend;
            this.Value += modifiersData.TotalValue;
        }

        // The overall clamp is applied after summing, so names can offset each other before the
        // bounds apply; by default a sum of 130 becomes 100.
        this.Value = UnityEngine.Mathf.Clamp(this.Value, this.MinimumScore, this.MaximumScore);
    }

    /// <summary>
    /// Returns true if at least one modifier with the id was removed.
    /// </summary>
    public bool RemoveModifier(int modifierId)
    {
        return this.RemoveModifiers(match => match.Id == modifierId) > 0;
    }

    /// <summary>
    /// Returns how many modifiers matched. It refreshes only when something was removed, so a
    /// no-match call leaves Value and Trend untouched.
    /// </summary>
    public int RemoveModifiers(Predicate<DiplomaticRelationScoreModifier> match)
    {
        Diagnostics.Assert(this.modifiers != null);

        int count = this.modifiers.RemoveAll(match);
        if (count > 0)
        {
            this.RefreshScore();
        }

        return count;
    }

    /// <summary>
    /// Writes the category sums in the round-trip "R" format so dumped values compare exactly.
    /// </summary>
    public virtual void DumpAsText(StringBuilder content, string indent = "")
    {
        content.AppendFormat(
            "{0}AffinityScore={1} RelationStateChaosScore={2} DiscussionChaosScore={3}\r\n"
            , indent
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.Affinity).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.RelationStateChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.DiscussionChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.BordersChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.VisionChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.CommercialChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.ResearchChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.MarketBanChaos).ToString("R")
            , this.GetScoreByCategory(DiplomaticRelationScoreModifier.Categories.BlackSpotChaos).ToString("R"));
    }

    public virtual byte[] DumpAsBytes()
    {
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        using (new System.IO.BinaryWriter(stream))
        {
        }

        byte[] data = stream.ToArray();
        stream.Close();

        return data;
    }

    public void ReadXml(XmlReader reader)
    {
        // The version decides whether the turn duration factor is present. Data older than version
        // 2 gets a factor of 1.
        int version = reader.ReadVersionAttribute();
        reader.ReadStartElement();

        this.nextModifierId = reader.ReadElementString<int>("NextModifierId");

        // The factor must be read before the loop, because the aggregates created below are built
        // with it.
        if (version >= 2)
        {
            this.DefaultTurnDurationFactor = reader.ReadElementString<float>("DefaultTurnDurationFactor");
        }
        else
        {
            this.DefaultTurnDurationFactor = 1f;
        }

        // The count is an attribute of the list element, so it is read before entering that
        // element.
        int count = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("RelationScoreModifiers");

        Diagnostics.Assert(this.modifiers != null && this.modifierNames != null && this.mofifiersDataByModifiersName != null);

        for (int i = 0; i < count; i++)
        {
            DiplomaticRelationScoreModifier modifier = reader.ReadElementSerializable<DiplomaticRelationScoreModifier>();

            // A modifier whose definition is missing (its ReadXml logs it) cannot be scored or
            // saved again, so it is dropped.
            if (modifier.Definition == null)
            {
                continue;
            }

            Diagnostics.Assert(modifier != null && modifier.Definition != null);

            StaticString name = modifier.Definition.Name;
            Diagnostics.Assert(!StaticString.IsNullOrEmpty(name));

            // Loaded modifiers are added to the current collections, and names are registered once
            // as in AddModifier.
            this.modifiers.Add(modifier);
            if (!this.modifierNames.Contains(name))
            {
                this.modifierNames.Add(name);
            }

            if (!this.mofifiersDataByModifiersName.ContainsKey(name))
            {
                this.mofifiersDataByModifiersName.Add(name, new ModifiersData(modifier.Definition, this.DefaultTurnDurationFactor));
            }
        }

        reader.ReadEndElement("RelationScoreModifiers");

        // Totals are not stored in the XML, so they are rebuilt from the loaded modifiers.
        this.RefreshScore();
    }

    /// <summary>
    /// The write order must match ReadXml: the id counter, the factor, then the modifier list with
    /// its Count attribute.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        // Always writes version 2, so the factor element is always present for ReadXml.
        int version = writer.WriteVersionAttribute(2);

        writer.WriteElementString("NextModifierId", this.nextModifierId);

        if (version >= 2)
        {
            writer.WriteElementString("DefaultTurnDurationFactor", this.DefaultTurnDurationFactor);
        }

        writer.WriteStartElement("RelationScoreModifiers");

        Diagnostics.Assert(this.modifiers != null);
        // Count equals the number of elements written below, which ReadXml relies on to know how
        // many to read.
        writer.WriteAttributeString("Count", this.modifiers.Count);

        for (int i = 0; i < this.modifiers.Count; i++)
        {
            IXmlSerializable serializableObject = this.modifiers[i];
            writer.WriteElementSerializable(ref serializableObject);
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Zeroes the count and totals of every registered name, including names with no modifiers
    /// left.
    /// </summary>
    private void ResetAllModifersData()
    {
        Diagnostics.Assert(this.mofifiersDataByModifiersName != null && this.modifierNames != null);

        for (int i = 0; i < this.modifierNames.Count; i++)
        {
            StaticString name = this.modifierNames[i];

            ModifiersData data = this.mofifiersDataByModifiersName[name];
            Diagnostics.Assert(data != null);

            data.ModifiersCount = 0;
            data.TotalTrend = 0f;
            data.TotalValue = 0f;
        }
    }

    /// <summary>
    /// Checks that one Peaceful modifier evolves consistently over 10 turns: each refreshed Value
    /// must equal the previous Value plus the previous Trend.
    /// </summary>
    [Cyrotor.Test.UnitTestMethod("Game", Cyrotor.Test.UnitTestMethodAttribute.Scope.Release)]
    public static void UnitTest_DiplomaticRelationScoreModifierPeaceful(Cyrotor.Test.UnitTestResult unitTestResult)
    {
        var diplomaticRelationScoreModifierDatabase = Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false);
        if (diplomaticRelationScoreModifierDatabase == null)
        {
            unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;
            unitTestResult.TestMessage = string.Format("Can't retrieve diplomatic relation modifier database.");
            return;
        }

        DiplomaticRelationScoreModifierDefinition definition;
        if (!diplomaticRelationScoreModifierDatabase.TryGetValue(DiplomaticRelationScoreModifier.Names.Peaceful, out definition))
        {
            unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;
            unitTestResult.TestMessage = string.Format("Can't retrieve diplomatic relation modifier {0}.", DiplomaticRelationScoreModifier.Names.Peaceful);
            return;
        }

        DiplomaticRelationScore diplomaticRelationScore = new DiplomaticRelationScore();

        // A fresh score uses the defaults, so the value is clamped to [-100, 100]; reaching that
        // bound would break the check below.
        diplomaticRelationScore.AddModifier(definition);

        float lastScore = 0f;
        float lastTrend = 0f;
        for (int i = 0; i < 10; i++)
        {
            diplomaticRelationScore.RefreshScore();

            Diagnostics.Log("Turn {2} - {0} ({1})", GuiFormater.FormatGui(diplomaticRelationScore.Value, false, false, false, 2), GuiFormater.FormatGui(diplomaticRelationScore.Trend, false, false, true, 2), i);

            // For example, a value of 5 with a trend of 2 must be followed by 7 within 0.01.
            if (System.Math.Abs(lastScore + lastTrend - diplomaticRelationScore.Value) > 0.01f)
            {
                unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Failed;

                unitTestResult.TestMessage = string.Format("Turn {2} - Last score {0} ({1}) => {3}", GuiFormater.FormatGui(lastScore, false, false, false, 2), GuiFormater.FormatGui(lastTrend, false, false, true, 2), i, GuiFormater.FormatGui(diplomaticRelationScore.Value, false, false, false, 2));
                return;
            }

            lastScore = diplomaticRelationScore.Value;
            lastTrend = diplomaticRelationScore.Trend;

            // The end of each turn is followed by a refresh, and the next iteration reads the
            // result.
            diplomaticRelationScore.EndTurnUpdate();
            diplomaticRelationScore.RefreshScore();
        }

        unitTestResult.State = Cyrotor.Test.UnitTestResult.UnitTestState.Passed;
    }
}
