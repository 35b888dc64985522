/*
 * Describes one kind of mirage as read from XML: where it may spawn, which unit designs, army
 * level and behaviour it uses, its season and its noise settings. The serializer fills string and
 * struct proxy properties, and their setters turn them into the StaticString name, the
 * StaticString unit design array and the Vector4 buffer data that game code reads. The constructor
 * sets the defaults that remain when the XML omits the terrain or behaviour attributes.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class MirageDefinition : IDatatableElement
{
	public enum TerrainType
	{
		Any,
		Land,
		Ocean
	}

	public class GenerationSettings
	{
		public struct NoiseData
		{
			[XmlElement(typeof(NoiseFunctionSetting))]
			public NoiseFunctionSetting F0Settings { get; set; }

			[XmlElement(typeof(NoiseFunctionSetting))]
			public NoiseFunctionSetting F1Settings { get; set; }

			[XmlElement(typeof(NoiseFunctionSetting))]
			public NoiseFunctionSetting F2Settings { get; set; }

			[XmlElement(typeof(NoiseFunctionSetting))]
			public NoiseFunctionSetting F3Settings { get; set; }
		}

		public struct GenerationOverrides
		{
			[XmlAttribute]
			public string OverrideKey { get; set; }

			[XmlAttribute]
			public float ThresholdMultiplier { get; set; }
		}

		public struct NoiseFunctionSetting
		{
			[XmlAttribute]
			public float Frequency;

			[XmlAttribute]
			public float Cyrotor;
		}

		/// <summary>
		/// Compared against each tile's noise after it is normalized to 0..1, once any season
		/// override multiplier is applied. A result above 1 makes generation skip this definition.
		/// </summary>
		[XmlElement]
		public float Threshold { get; set; }

		/// <summary>
		/// An entry whose OverrideKey equals the current season intensity name scales Threshold.
		/// The first matching entry wins.
		/// </summary>
		[XmlElement(typeof(GenerationOverrides), ElementName = "Overrides")]
		public GenerationOverrides[] Overrides { get; set; }

		[XmlElement(typeof(NoiseData), ElementName = "NoiseData")]
		public NoiseData XmlSerializableNoiseData
		{
			get
			{
				// Reading this property always throws. It exists only so deserialization can pass
				// noise data into the setter.
				throw new InvalidOperationException("XmlSerializableNoiseData should never be use in game.");
			}
			set
			{
				// Each noise function becomes a Vector4 with zero offsets in x and y, frequency in
				// z and cyrotor in w; offsets are added later per generation.
				BufferGenerationData = new NoiseHelper.BufferGenerationData
				{
					F0Settings = new Vector4(0f, 0f, value.F0Settings.Frequency, value.F0Settings.Cyrotor),
					F1Settings = new Vector4(0f, 0f, value.F1Settings.Frequency, value.F1Settings.Cyrotor),
					F2Settings = new Vector4(0f, 0f, value.F2Settings.Frequency, value.F2Settings.Cyrotor),
					F3Settings = new Vector4(0f, 0f, value.F3Settings.Frequency, value.F3Settings.Cyrotor)
				};
			}
		}

		[XmlIgnore]
		public NoiseHelper.BufferGenerationData BufferGenerationData { get; private set; }
	}

	[XmlAttribute]
	public TerrainType AllowedTerrain { get; set; }

	[XmlAttribute]
	public QuestArmyObjective.QuestBehaviourType ArmyBehaviour { get; set; }

	[XmlAttribute]
	public int ArmyLevel { get; set; }

	/// <summary>
	/// Definitions are sorted by Order when loaded, and one with Order 0 is never generated for a
	/// season.
	/// </summary>
	[XmlAttribute]
	public int Order { get; set; }

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute]
	public bool AllowNeutralRegionsOnly { get; set; }

	[XmlElement("Droplist")]
	public string DroplistName { get; set; }

	[XmlAttribute]
	public string SeasonType { get; set; }

	[XmlIgnore]
	public StaticString[] UnitDesigns { get; private set; }

	[XmlElement("UnitDesigns")]
	public string SerializedUnitDesigns
	{
		get
		{
			return string.Join(",", Array.ConvertAll(UnitDesigns, (StaticString unitDesign) => (string)unitDesign));
		}
		set
		{
			// Splits on commas without trimming, so spaces around a name stay part of it and an
			// empty string yields one empty name.
			string[] unitDesignNames = value.Split(',');
			UnitDesigns = Array.ConvertAll(unitDesignNames, (string unitDesign) => (StaticString)unitDesign);
		}
	}

	[XmlElement]
	public GenerationSettings Settings { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name.ToString();
		}
		set
		{
			Name = new StaticString(value);
		}
	}

	public MirageDefinition()
	{
		// These are the values kept when the XML omits AllowedTerrain or ArmyBehaviour.
		AllowedTerrain = TerrainType.Land;
		ArmyBehaviour = QuestArmyObjective.QuestBehaviourType.FleeRoaming;
	}
}
