/*
 * Describes one kind of weather as an element that is filled from XML attributes and child
 * elements. The string name becomes a StaticString, which GetRule uses as the lookup key for a
 * pathfinding rule when the weather overrides pathfinding. Each Preferences entry turns its noise
 * XML into generation data as soon as it is read, so game code works only with the converted form.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

public class WeatherDefinition : IDatatableElement
{
    /// <summary>
    /// XmlSerializer leaves a property untouched when its attribute is absent, so these values act
    /// as defaults: a definition without the attribute stays affected by wind.
    /// </summary>
    public WeatherDefinition()
    {
        this.AffectedByWind = true;
        this.RequiredDLC = string.Empty;
    }
    [XmlIgnore]
    public StaticString Name { get; private set; }
    /// <summary>
    /// Each read builds a new StaticString from a fixed text, whatever this instance's Name is.
    /// </summary>
    [XmlIgnore]
    public StaticString WeatherDustStorm
    {
        get
        {
            return new StaticString("WeatherDustStorm");
        }
    }
    [XmlIgnore]
    public StaticString WeatherFog
    {
        get
        {
            return new StaticString("WeatherFog");
        }
    }
    /// <summary>
    /// Name is set only through this setter, which wraps the attribute text in a StaticString.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name.ToString();
        }
        set
        {
            this.Name = new StaticString(value);
        }
    }
    [XmlAttribute]
    public int Value { get; set; }
    [XmlAttribute]
    public bool AffectedByWind { get; set; }

    [XmlAttribute]
    public bool ObstructVisibility { get; set; }
    [XmlAttribute]
    public bool OverridePathfinding { get; set; }
    [XmlAttribute("DLC")]
    public string RequiredDLC { get; set; }
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
    [XmlElement]
    public string[] TerrainTypeMappings { get; set; }

    [XmlElement(ElementName = "Preferences", Type = typeof(Preferences))]
    public Preferences[] GameSettingsPreferences { get; set; }

    /// <summary>
    /// Holds the rule found by GetRule so that later calls skip the database lookup.
    /// </summary>
    private PathfindingRule rule;
    /// <summary>
    /// Returns null whenever OverridePathfinding is false, even if a rule is cached. Otherwise it
    /// looks up Name in the PathfindingRule database. A miss leaves the cache null, so the lookup
    /// runs again on the next call.
    /// </summary>
    public PathfindingRule GetRule()
    {
        if (!OverridePathfinding)
        {
            return null;
        }
        if (this.rule == null)
        {
            PathfindingRule rule;
            var db = Databases.GetDatabase<PathfindingRule>(false);
            if (db.TryGetValue(Name, out rule))
                this.rule = rule;
        }
        return this.rule;
    }
    public class Preferences
    {
        [XmlAttribute]
        public string SeasonType { get; set; }
        [XmlAttribute]
        public string GameDifficulty { get; set; }
        [XmlElement]
        public float Threshold { get; set; }
        [XmlElement]
        public float Priority { get; set; }
        [XmlElement(Type = typeof(PreferencesOverride), ElementName = "Overrides")]
        public PreferencesOverride[] Overrides { get; set; }
        /// <summary>
        /// Only the setter is meant to run, during deserialization. The getter throws, so callers
        /// must read BufferGenerationData instead.
        /// </summary>
        [XmlElement(Type = typeof(NoiseData), ElementName = "NoiseData")]
        public NoiseData XmlSerializableNoiseData
        {
            get
            {
                throw new InvalidOperationException("XmlSerializableNoiseData should never be use in game.");
            }
            set
            {
                // Each noise function keeps only frequency and cyrotor, in the z and w
                // components, while x and y stay zero.
                BufferGenerationData = new NoiseHelper.BufferGenerationData
                {
                    F0Settings = new UnityEngine.Vector4(0, 0, value.F0Settings.Frequency, value.F0Settings.Cyrotor),
                    F1Settings = new UnityEngine.Vector4(0, 0, value.F1Settings.Frequency, value.F1Settings.Cyrotor),
                    F2Settings = new UnityEngine.Vector4(0, 0, value.F2Settings.Frequency, value.F2Settings.Cyrotor),
                    F3Settings = new UnityEngine.Vector4(0, 0, value.F3Settings.Frequency, value.F3Settings.Cyrotor)
                };
            }
        }

        /// <summary>
        /// Stays at its default value unless the NoiseData element was present when the entry was
        /// read.
        /// </summary>
        [XmlIgnore]
        public NoiseHelper.BufferGenerationData BufferGenerationData { get; private set; }
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        public struct PreferencesOverride
        {
            [XmlAttribute]
            public string OverrideKey { get; set; }
            [XmlAttribute]
            public float ThresholdMultiplier { get; set; }
        }
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        public struct NoiseData
        {
            [XmlElement(Type = typeof(NoiseFunctionSetting))]
            public NoiseFunctionSetting F0Settings { get; set; }
            [XmlElement(Type = typeof(NoiseFunctionSetting))]
            public NoiseFunctionSetting F1Settings { get; set; }
            [XmlElement(Type = typeof(NoiseFunctionSetting))]
            public NoiseFunctionSetting F2Settings { get; set; }
            [XmlElement(Type = typeof(NoiseFunctionSetting))]
            public NoiseFunctionSetting F3Settings { get; set; }
        }
        /// <summary>
        /// Each setting becomes one Vector4 of the generation data. For example, Frequency 0.5 and
        /// Cyrotor 2 give (0, 0, 0.5, 2).
        /// </summary>
        public struct NoiseFunctionSetting
        {
            [XmlAttribute]
            public float Frequency;
            [XmlAttribute]
            public float Cyrotor;
        }
    }
}
