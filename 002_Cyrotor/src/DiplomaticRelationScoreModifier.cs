/*
 * Tracks one diplomatic score modifier whose raw value follows an animation curve over several
 * turns, and saves that progress to XML. The constructor and ReadXml both resolve a definition and
 * a curve from the databases, with an optional curve override taking precedence over the
 * definition's curve. Each turn EndTurnUpdate calls RefreshTrend, which uses ComputeTheoricalTrend
 * to measure the gap to the next curve point, then advances CurveProgressionPercent and adds Trend
 * to the raw value. Value scales that raw value by both multipliers.
 */
using System;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using AnimationCurve = Cyrotor.Unity.Framework.AnimationCurve;

public class DiplomaticRelationScoreModifier : IXmlSerializable
{
	/// <summary>
	/// Raw curve value before multipliers; WriteXml saves this figure rather than the scaled Value.
	/// </summary>
	private float internalValue;
	/// <summary>
	/// Curve actually followed, either the definition's curve or an override; when null, the turn
	/// update and trend computation log an error.
	/// </summary>
	private AnimationCurve curve;

	/// <summary>
	/// Negative multipliers and a null definition throw before any state is set. A non-empty
	/// curveReferenceOverride found in the AnimationCurve database replaces the definition's curve;
	/// an unknown name keeps the definition's curve.
	/// </summary>
	public DiplomaticRelationScoreModifier(DiplomaticRelationScoreModifierDefinition definition, int id, float turnDurationFactor, float multiplier, float personalityMultiplier, string curveReferenceOverride)
	{
		if (multiplier < 0f)
			throw new ArgumentOutOfRangeException("multiplier");
		if (personalityMultiplier < 0f)
			throw new ArgumentOutOfRangeException("personalityMultiplier");
		if (definition == null)
			throw new ArgumentNullException("Definition");
		this.Definition = definition;
		this.TurnDurationFactor = turnDurationFactor;
		this.Id = id;
		this.Multiplier = multiplier;
		this.PersonalityMultiplier = personalityMultiplier;
		// Definition and TurnDurationFactor must already be set because MinimumTurnDuration reads
		// both. A rounded duration of zero or less starts the modifier complete: duration 10 at
		// factor 0.04 gives 0.4, which rounds to 0, so progress starts at 1.
		this.CurveProgressionPercent = (this.MinimumTurnDuration <= 0) ? 1 : 0;
		this.curve = this.Definition.Curve;
		if (!string.IsNullOrEmpty(curveReferenceOverride))
		{
			IDatabase<AnimationCurve> database = Databases.GetDatabase<AnimationCurve>(false);
			Diagnostics.Assert(database != null);
			AnimationCurve overrideCurve;
			if (database.TryGetValue((StaticString)curveReferenceOverride, out overrideCurve))
				this.curve = overrideCurve;
		}
		// Seeds the raw value from the curve at progress 0, or at 1 when already complete, using
		// the score-axis bounds; with no curve it starts at 0.
		this.internalValue = ((this.curve == null) ? 0 : this.curve.EvaluateAndUnnormalize((this.IsProgressionFinished ? 1 : 0), this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue));
		this.Trend = 0f;
	}

	/// <summary>
	/// Reads elements in the order WriteXml writes them; versions below 2 default
	/// TurnDurationFactor to 1 and versions below 4 default PersonalityMultiplier to 1.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();
		this.Id = reader.GetAttribute<int>("ID");
		reader.ReadStartElement();
		if (version >= 2)
			this.TurnDurationFactor = reader.ReadElementString<float>("TurnDurationFactor");
		else
			this.TurnDurationFactor = 1f;
		this.Multiplier = reader.ReadElementString<float>("Multiplier");
		if (version >= 4)
			this.PersonalityMultiplier = reader.ReadElementString<float>("PersonalityMultiplier");
		else
			this.PersonalityMultiplier = 1f;
		this.CurveProgressionPercent = reader.ReadElementString<float>("CurveProgressionPercent");
		this.Trend = reader.ReadElementString<float>("Trend");
		this.internalValue = reader.ReadElementString<float>("Value");
		string definitionReference = reader.ReadElementString<string>("DefinitionReference");
		// Saves that used the old fortress definition name are mapped to the current name before
		// lookup.
		if ((StaticString)definitionReference == AILayer_Attitude.AttitudeScoreDefinitionReferences.OldFortressesOwnedInTheSameRegion)
			definitionReference = (string)AILayer_Attitude.AttitudeScoreDefinitionReferences.FortressesOwnedInTheSameRegion;
		IDatabase<DiplomaticRelationScoreModifierDefinition> definitionDatabase = Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false);
		Diagnostics.Assert(definitionDatabase != null);
		DiplomaticRelationScoreModifierDefinition definition;
		// A missing definition is only logged; if Definition ends up null, EndTurnUpdate logs and
		// does nothing.
		if (!definitionDatabase.TryGetValue((StaticString)definitionReference, out definition))
		{
			Diagnostics.LogError("Can't retrieve DiplomaticRelationScoreModifierDefinition {0} from database.", new object[]
			{
				definitionReference
			});
		}
		this.Definition = definition;
		// Version 3 and later store the curve name; an unknown name falls back to the definition's
		// curve below.
		if (version >= 3)
		{
			string curveReference = reader.ReadElementString<string>("CurveReference");
			IDatabase<AnimationCurve> curveDatabase = Databases.GetDatabase<AnimationCurve>(false);
			Diagnostics.Assert(curveDatabase != null);
			AnimationCurve savedCurve;
			if (curveDatabase.TryGetValue((StaticString)curveReference, out savedCurve))
				this.curve = savedCurve;
		}
		if (this.curve == null)
			this.curve = ((this.Definition == null) ? null : this.Definition.Curve);
	}

	/// <summary>
	/// Writes version 4 in the order ReadXml expects. Value holds the raw value, so reloading does
	/// not apply the multipliers twice.
	/// </summary>
	public void WriteXml(XmlWriter writer)
	{
		int version = writer.WriteVersionAttribute(4);
		writer.WriteAttributeString<int>("ID", this.Id);
		if (version >= 2)
			writer.WriteElementString<float>("TurnDurationFactor", this.TurnDurationFactor);
		writer.WriteElementString<float>("Multiplier", this.Multiplier);
		writer.WriteElementString<float>("PersonalityMultiplier", this.PersonalityMultiplier);
		writer.WriteElementString<float>("CurveProgressionPercent", this.CurveProgressionPercent);
		writer.WriteElementString<float>("Trend", this.Trend);
		writer.WriteElementString<float>("Value", this.internalValue);
		Diagnostics.Assert(this.Definition != null);
		writer.WriteElementString<string>("DefinitionReference", (string)this.Definition.Name);
		if (version >= 3)
			writer.WriteElementString<string>("CurveReference", (this.curve == null) ? string.Empty : this.curve.Name.ToString());
	}

	public float CurveProgressionPercent
	{
		get;
		protected set;
	}
	
	public float Debug_InternalValue
	{
		get
		{
			return this.internalValue;
		}
	}
	
	public DiplomaticRelationScoreModifierDefinition Definition
	{
		get;
		private set;
	}

	public int Id
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// Example: raw value 0.5 with Multiplier 0.1 and PersonalityMultiplier 1 gives Value 0.05, so
	/// once progress reaches 1 the modifier counts as finished.
	/// </summary>
	public bool IsFinished
	{
		get
		{
			return this.IsProgressionFinished && !this.IsTheValueSignificant;
		}
	}

	public bool IsProgressionFinished
	{
		get
		{
			return this.CurveProgressionPercent >= 1f;
		}
	}
	
	public bool IsTheValueSignificant
	{
		get
		{
			return Mathf.Abs(this.Value) >= 0.1f;
		}
	}

	public float Multiplier
	{
		get;
		set;
	}
	
	public float PersonalityMultiplier
	{
		get;
		set;
	}
	
	public float Trend
	{
		get;
		protected set;
	}

	public float TurnDurationFactor
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Example: raw 10, Multiplier 0.5, PersonalityMultiplier 2 gives 10.
	/// </summary>
	public float Value
	{
		get
		{
			return this.internalValue * this.Multiplier * this.PersonalityMultiplier;
		}
	}

	/// <summary>
	/// Definition turns scaled by TurnDurationFactor and rounded: 10 turns at factor 1.5 give 15.
	/// </summary>
	protected int MinimumTurnDuration
	{
		get
		{
			Diagnostics.Assert(this.Definition != null);
			return Mathf.RoundToInt(this.Definition.MinimumTurnDuration * this.TurnDurationFactor);
		}
	}

	/// <summary>
	/// Definition bound divided by TurnDurationFactor: 6 at factor 2 gives 3.
	/// </summary>
	protected float MinimumCumulativeTrendValue
	{
		get
		{
			Diagnostics.Assert(this.Definition != null);
			Diagnostics.Assert(this.TurnDurationFactor > 0f);
			return this.Definition.MinimumCumulativeTrendValue / this.TurnDurationFactor;
		}
	}

	protected float MaximumCumulativeTrendValue
	{
		get
		{
			Diagnostics.Assert(this.Definition != null);
			Diagnostics.Assert(this.TurnDurationFactor > 0f);
			return this.Definition.MaximumCumulativeTrendValue / this.TurnDurationFactor;
		}
	}

	/// <summary>
	/// Returns the gap between the raw value and the curve point one step ahead. Example:
	/// MinimumTurnDuration 4 gives a step of 0.25, so at progress 0.5 the curve is read at 0.75; a
	/// target of 30 against a raw value of 20 yields 10. With no curve it logs and aims at
	/// ScoreAxisMinimumValue.
	/// </summary>
	public float ComputeTheoricalTrend()
	{
		if (this.IsProgressionFinished)
		{
			return 0f;
		}
		Diagnostics.Assert(this.Definition != null);
		float progressionStep = (this.MinimumTurnDuration <= 0) ? 0f : (1f / this.MinimumTurnDuration);
		float targetValue = this.Definition.ScoreAxisMinimumValue;
		if (this.curve != null)
		{
			targetValue = this.curve.EvaluateAndUnnormalize(this.CurveProgressionPercent + progressionStep, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue);
		}
		else
		{
			Diagnostics.LogError("The diplomatic relation modifier {0} has no curve.", new object[]
			{
				this.Definition.Name
			});
		}
		return targetValue - this.internalValue;
	}

	/// <summary>
	/// Trend is refreshed before the curve check, so a modifier without a curve still gets a new
	/// Trend but no value change.
	/// </summary>
	public void EndTurnUpdate(float trendRatio)
	{
		if (this.Definition == null)
		{
			Diagnostics.LogError("The diplomatic relation modifier {0} has no definition.", new object[]
			{
				this.Id
			});
			return;
		}
		this.RefreshTrend(trendRatio);
		if (this.curve == null)
		{
			Diagnostics.LogError("The diplomatic relation modifier {0} has no curve.", new object[]
			{
				this.Definition.Name
			});
			return;
		}
		// Once complete, the raw value is pinned to the curve's end point instead of accumulating
		// Trend.
		if (this.IsProgressionFinished)
		{
			this.internalValue = this.curve.EvaluateAndUnnormalize(1f, this.Definition.ScoreAxisMinimumValue, this.Definition.ScoreAxisMaximumValue);
		}
		else
		{
			Diagnostics.Assert(this.Definition != null);
			float progressionStep = (this.MinimumTurnDuration <= 0) ? 0f : (1f / this.MinimumTurnDuration);
			float progressionDelta = 0f;
			// With a partial trend, progress moves only to the curve point matching the new value:
			// the next value is normalized across the score axis (axis -100 to 100 with next value
			// 20 gives 0.6) and searched for within one step, tolerance 0.002.
			if (trendRatio < 1f)
			{
				float nextValue = this.internalValue + this.Trend;
				float inputValue = (nextValue - this.Definition.ScoreAxisMinimumValue) / (this.Definition.ScoreAxisMaximumValue - this.Definition.ScoreAxisMinimumValue);
				progressionDelta = this.curve.FindNearestXValue(inputValue, this.CurveProgressionPercent, this.CurveProgressionPercent + progressionStep, 0.002f) - this.CurveProgressionPercent;
			}
			else
			{
				progressionDelta = progressionStep;
			}
			// Clamping keeps progress from going backward or moving more than one step per turn.
			this.CurveProgressionPercent += Mathf.Clamp(progressionDelta, 0f, progressionStep);
			this.internalValue += this.Trend;
		}
	}

	/// <summary>
	/// Example: a gap of 10 at ratio 0.5 gives Trend 5; complete modifiers get 0.
	/// </summary>
	public void RefreshTrend(float trendRatio)
	{
		if (this.IsProgressionFinished)
		{
			this.Trend = 0f;
			return;
		}
		float theoricalTrend = this.ComputeTheoricalTrend();
		this.Trend = theoricalTrend * trendRatio;
	}

	public static class Categories
	{
		public static readonly StaticString Affinity = new StaticString("Affinity");

		public static readonly StaticString RelationStateChaos = new StaticString("RelationStateChaos");
        public static readonly StaticString DiscussionChaos = new StaticString("DiscussionChaos");
        public static readonly StaticString ForceStatusChaos = new StaticString("ForceStatusChaos");
        public static readonly StaticString VisionChaos = new StaticString("VisionChaos");
        public static readonly StaticString BordersChaos = new StaticString("BordersChaos");
        public static readonly StaticString CommercialChaos = new StaticString("CommercialChaos");
        public static readonly StaticString ResearchChaos = new StaticString("ResearchChaos");
        public static readonly StaticString MarketBanChaos = new StaticString("MarketBanChaos");
        public static readonly StaticString BlackSpotChaos = new StaticString("BlackSpotChaos");
    }

    public static class Names
	{
		public static readonly StaticString Peaceful = new StaticString("DiplomaticRelationScoreModifierPeaceful");

		public static readonly StaticString StateWar = new StaticString("DiplomaticRelationScoreModifierStateWar");

		public static readonly StaticString StatePeace = new StaticString("DiplomaticRelationScoreModifierStatePeace");

		public static readonly StaticString StateAlliance = new StaticString("DiplomaticRelationScoreModifierStateAlliance");

		public static readonly StaticString LastWar = new StaticString("DiplomaticRelationScoreModifierLastWar");

		public static readonly StaticString PositiveContractSigned = new StaticString("DiplomaticRelationScoreModifierPositiveContractSigned");

		public static readonly StaticString NegativeContractSigned = new StaticString("DiplomaticRelationScoreModifierNegativeContractSigned");

		public static readonly StaticString RelationStateChangeChaos = new StaticString("DiplomaticRelationScoreModifierRelationStateChangeChaos");

        public static readonly StaticString DiscussionChaos = new StaticString("DiplomaticRelationScoreModifierDiscussionChaos");
        public static readonly StaticString ForceStatusChaos = new StaticString("DiplomaticRelationScoreModifierForceStatusChaos");
        public static readonly StaticString VisionChaos = new StaticString("DiplomaticRelationScoreModifierVisionChaos");
        public static readonly StaticString BordersChaos = new StaticString("DiplomaticRelationScoreModifierBordersChaos");
        public static readonly StaticString CommercialChaos = new StaticString("DiplomaticRelationScoreModifierCommercialChaos");
        public static readonly StaticString ResearchChaos = new StaticString("DiplomaticRelationScoreModifierResearchChaos");
        public static readonly StaticString MarketBanChaos = new StaticString("DiplomaticRelationScoreModifierMarketBanChaos");
        public static readonly StaticString BlackSpotChaos = new StaticString("DiplomaticRelationScoreModifierBlackSpotChaos");
    }
}
