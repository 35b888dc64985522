/*
 * Keeps an AI blackboard message whose worth is weighed against per-city production and buy
 * options, and moves it through an evaluation state machine. Callers record options with
 * UpdateProductionEvaluation and UpdateBuyEvaluation, pick one with the Validate methods, then
 * report progress through SetBeingObtained, SetObtained, SetFailedToObtain or Cancel; each of
 * these, when it acts, also sets the base timeout to 1. Interest is set from a global motivation
 * and a local opportunity, and BuyEvaluation turns it into a per-option buyout score. ReadXml and
 * WriteXml mirror each other by version, storing chosen options as list indices so the references
 * can be rebuilt once the lists are read.
 */
#region Using Directives

using Cyrotor;
using System;
using System.Collections.Generic;
using AmiMath = Cyrotor.Mathematics;
using Cyrotor.Path;
using Cyrotor.Mathematics.Geometry;

#endregion

// Base class
[Cyrotor.Diagnostics.Tag("AI")]
public class EvaluableMessage : BlackboardMessage
{
	// Enumerations
	public enum EvaluableMessageState
	{
		/// <summary>
		/// Apart from ReadXml, None is set only by the protected constructor, while the public
		/// constructor and ResetState start at Pending.
		/// </summary>
		None,
		Pending,
		Pending_MissingResource,
		Validate,
		Obtaining,
		Obtained,
		/// <summary>
		/// No method in this class sets Reset; EvaluableMessage_BuildingProduction.Tick folds it
		/// back into Pending.
		/// </summary>
		Reset,
		Cancel
	}

	// Constructors
	public EvaluableMessage(BlackboardLayerID layerId, int timeout, StaticString accountTag)
		: base(layerId)
	{
		// The public constructor starts an active message: in progress, Pending, no chosen option
		// and Interest at float.MinValue until SetInterest runs.
		base.TimeOut = timeout;

		this.ProductionEvaluations = new List<ProductionEvaluation>();
		this.BuyEvaluations = new List<BuyEvaluation>();

		this.AccountTag = accountTag;
		this.State = StateValue.Message_InProgress;
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
		this.ChosenProductionEvaluation = null;
		this.ChosenBuyEvaluation = null;
		// float.MinValue ranks below every value SetInterest can produce, which are all zero or
		// above.
		this.Interest = new HeuristicValue(float.MinValue);
	}

	// Constructors - for inheritants
	protected EvaluableMessage(BlackboardLayerID layerId)
		: base(layerId)
	{
		// Leaves the message inert with Message_None, state None and an empty account tag; the
		// shown subclasses call this from their parameterless constructors, and ReadXml then fills
		// the fields.
		this.AccountTag = StaticString.Empty;
		this.State = StateValue.Message_None;
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.None;

		this.ProductionEvaluations = new List<ProductionEvaluation>();
		this.BuyEvaluations = new List<BuyEvaluation>();

		this.ChosenProductionEvaluation = null;
		this.ChosenBuyEvaluation = null;
		this.Interest = new HeuristicValue(float.MinValue);
	}

	// Properties
	public StaticString AccountTag { get; protected set; }
	public List<BuyEvaluation> BuyEvaluations { get; protected set; }
	public BuyEvaluation ChosenBuyEvaluation { get; protected set; }
	public ProductionEvaluation ChosenProductionEvaluation { get; protected set; }
	/// <summary>
	/// Set by SetBeingObtained and by ReadXml to the entity being obtained.
	/// </summary>
	public GameEntityGUID ElementGuid { get; protected set; }
	public EvaluableMessage.EvaluableMessageState EvaluationState { get; protected set; }
	public HeuristicValue Interest { get; protected set; }
	public List<ProductionEvaluation> ProductionEvaluations { get; protected set; }

	public virtual string Summary(Empire empire, Blackboard blackboard)
	{
		return "No summary available for this evaluable message.";
	}

	// Methods
	public void Cancel()
	{
		// Cancel only applies before obtaining starts; once Obtaining or Obtained, or when already
		// in Cancel, the call does nothing.
		if ((this.EvaluationState != EvaluableMessage.EvaluableMessageState.Obtaining) &&
			(this.EvaluationState != EvaluableMessage.EvaluableMessageState.Obtained) &&
			(this.EvaluationState != EvaluableMessage.EvaluableMessageState.Cancel))
		{
			this.EvaluationState = EvaluableMessage.EvaluableMessageState.Cancel;
			this.State = StateValue.Message_Canceled;
			base.TimeOut = 1;
		}
	}

	public void CancelBuyEvaluation(StaticString layerTag, GameEntityGUID cityGUID)
	{
		// The Update methods add an entry only when this city and layer lookup finds none, so
		// through them it finds the single entry for the pair.
		BuyEvaluation _be = this.BuyEvaluations.Find(delegate(BuyEvaluation match) { return match.CityGuid == cityGUID && match.LayerTag == layerTag; });

		if (_be != null)
		{
			// The warning is logged but the chosen reference stays set; RevokeChosenBuyEvaluation
			// clears it first so this branch is not taken.
			if (_be == this.ChosenBuyEvaluation)
			{
				Diagnostics.LogWarning("[SCORING] BuyEvaluation was canceled while it was the chosen buy evaluation");
			}
			_be.State = BuyEvaluation.EvaluationState.Cancelled;
		}
	}

	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// Reads this class's attributes, then base.ReadXml, then the two evaluation lists; this
		// order mirrors WriteXml and must stay in step with it.
		int _version = reader.ReadVersionAttribute();

		string state = reader.GetAttribute<string>("EvaluationState");
		// The names BeingObtained, Producing and Produced map onto Obtaining and Obtained; any
		// other value must be an exact enum member name, or Enum.Parse throws.
		switch (state)
		{
			case "BeingObtained":
			case "Producing": this.EvaluationState = EvaluableMessage.EvaluableMessageState.Obtaining; break;
			case "Produced": this.EvaluationState = EvaluableMessage.EvaluableMessageState.Obtained; break;
			default: this.EvaluationState = (EvaluableMessage.EvaluableMessageState)Enum.Parse(typeof(EvaluableMessage.EvaluableMessageState), state); break;
		}

		this.AccountTag = reader.GetAttribute<string>("AccountTag");
		this.ElementGuid = reader.GetAttribute<ulong>("ElementGuid");
		// Interest is reset, then rebuilt from whatever the saved version holds.
		this.Interest.Reset();

		int buyEvaluationIndex = -1, productionEvaluationIndex = -1;
		// Version 2 and up store Interest directly; version 3 also stores the chosen options' list
		// indices, where -1 means no choice.
		if (_version >= 2)
		{
			this.Interest.Add(reader.GetAttribute<float>("Interest"), "From Serialization");

			if (_version >= 3)
			{
				buyEvaluationIndex = reader.GetAttribute<int>("ChosenBuyEvaluationIndex");
				productionEvaluationIndex = reader.GetAttribute<int>("ChosenProductionEvaluationIndex");
			}
		}
		else
		{
			// Version 1 data holds a MilitaryStress value instead, which becomes the interest
			// after Clamp01.
			float _militaryStress = reader.GetAttribute<float>("MilitaryStress");
			Interest.Add(_militaryStress, "Military stress from Serialization");
			Interest.Clamp01();
		}

		base.ReadXml(reader);

		if (_version >= 3)
		{
			// After base.ReadXml the reader stands on the BuyEvaluations element, so its Count
			// attribute is read before entering it; a Count of 0 skips the element whole.
			int _buyEvaluationsCount = reader.GetAttribute<int>("Count");
			this.BuyEvaluations.Clear();
			if (_buyEvaluationsCount > 0)
			{
				reader.ReadStartElement("BuyEvaluations");
				for (int i = 0; i < _buyEvaluationsCount; i++)
				{
					this.BuyEvaluations.Add(reader.ReadElementSerializable<BuyEvaluation>());
				}
				reader.ReadEndElement();
			}
			else
			{
				reader.Skip();
			}

			int _productionEvaluationsCount = reader.GetAttribute<int>("Count");
			this.ProductionEvaluations.Clear();
			if (_productionEvaluationsCount > 0)
			{
				reader.ReadStartElement("ProductionEvaluations");
				for (int i = 0; i < _productionEvaluationsCount; i++)
				{
					this.ProductionEvaluations.Add(reader.ReadElementSerializable<ProductionEvaluation>());
				}
				reader.ReadEndElement();
			}
			else
			{
				reader.Skip();
			}

			// Indices are resolved only after both lists are filled; -1, as written for a null
			// choice, leaves the choice null.
			if (buyEvaluationIndex >= 0)
			{
				ChosenBuyEvaluation = BuyEvaluations[buyEvaluationIndex];
			}
			if (productionEvaluationIndex >= 0)
			{
				ChosenProductionEvaluation = ProductionEvaluations[productionEvaluationIndex];
			}
		}
	}

	/// <summary>
	/// Sets the timeout to 1 in every state except Obtained.
	/// </summary>
	public void Refresh()
	{
		if (this.EvaluationState != EvaluableMessage.EvaluableMessageState.Obtained)
		{
			base.TimeOut = 1;
		}
	}

	public override bool Release()
	{
		this.ProductionEvaluations.Clear();
		this.BuyEvaluations.Clear();

		return base.Release();
	}

	public void ResetState()
	{
		// Returns the message to Pending and marks every evaluation None without removing any, so
		// later Update calls refresh the same entries; the base State and timeout are left
		// unchanged.
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
		this.ChosenBuyEvaluation = null;
		this.ChosenProductionEvaluation = null;

		for (int i = 0; i < BuyEvaluations.Count; i++)
		{
			BuyEvaluations[i].State = BuyEvaluation.EvaluationState.None;
		}
		for (int i = 0; i < ProductionEvaluations.Count; i++)
		{
			ProductionEvaluations[i].State = ProductionEvaluation.EvaluationState.None;
		}
	}

	public void RevokeChosenBuyEvaluation()
	{
		if (this.ChosenBuyEvaluation != null)
		{
			// The choice is cleared before cancelling so CancelBuyEvaluation no longer sees the
			// entry as chosen and does not log its warning.
			BuyEvaluation chosen = this.ChosenBuyEvaluation;
			this.ChosenBuyEvaluation = null;
			this.CancelBuyEvaluation(chosen.LayerTag, chosen.CityGuid);
		}
	}

	public void SetBeingObtained(GameEntityGUID elementGUID)
	{
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.Obtaining;
		base.TimeOut = 1;
		this.ElementGuid = elementGUID;

		// With no purchase chosen, only buy options in the chosen production's city are kept; this
		// reads ChosenProductionEvaluation, so a production option must already be validated.
		if (this.ChosenBuyEvaluation == null)
		{
			// Abandon all buy evaluation attempts not in the same city as the chose production evaluation
			this.BuyEvaluations.RemoveAll(delegate(BuyEvaluation match)
				{
					return match.CityGuid != this.ChosenProductionEvaluation.CityGuid;
				});
		}
	}

	public void SetFailedToObtain()
	{
		// A message already in Cancel keeps its current base State instead of being marked failed.
		if (this.EvaluationState != EvaluableMessage.EvaluableMessageState.Cancel)
		{
			this.State = StateValue.Message_Failed;
			this.EvaluationState = EvaluableMessage.EvaluableMessageState.Cancel;
			base.TimeOut = 1;
		}
	}

	public void SetInterest(float globalMotivation, float localOpportunity)
	{
		SetInterest(new HeuristicValue(globalMotivation), new HeuristicValue(localOpportunity));
	}

	/// <summary>
	/// Both inputs must lie in [0, 1]; Interest then becomes motivation times opportunity, e.g. 0.8
	/// and 0.5 give 0.4. Any input outside that range logs a warning and sets a fixed fallback
	/// value instead.
	/// </summary>
	public void SetInterest(HeuristicValue globalMotivation, HeuristicValue localOpportunity)
	{
		Interest.Reset();
		if (((float)globalMotivation < 0f) || ((float)globalMotivation > 1f) || ((float)localOpportunity < 0f) || ((float)localOpportunity > 1f))
		{
			Diagnostics.LogWarning("[SCORING] One or more component of score are wrong (glob: {0} loc: {1}), setting Interest to 0.12345", globalMotivation, localOpportunity);
			Interest.Add(0.1234f, "Invalid global motivation ({0}) or local motivation ({1})", globalMotivation, localOpportunity);
		}
		else
		{
			Interest.Add(globalMotivation, "Global motivation");
			Interest.Multiply(localOpportunity, "Local motivation");
		}
	}

	public void SetMissingResource()
	{
		// Only the evaluation state changes; the base State and timeout stay as they are.
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending_MissingResource;
	}

	public void SetObtained()
	{
		this.EvaluationState = EvaluableMessage.EvaluableMessageState.Obtained;
		this.State = StateValue.Message_Success;
		base.TimeOut = 1;
	}

	public void UpdateBuyEvaluation(StaticString layerTag, GameEntityGUID cityGUID, float dustCost, int turnGain, float distance, ulong tradableUID)
	{
		// An existing entry for the city and layer is refreshed in place, which keeps a Purchased
		// state; otherwise a new entry is appended.
		BuyEvaluation _be = this.BuyEvaluations.Find(delegate(BuyEvaluation match) { return match.CityGuid == cityGUID && match.LayerTag == layerTag; });

		// It is a new buy evaluation
		if (_be == null)
		{
			_be = new BuyEvaluation(layerTag, dustCost, turnGain, distance, cityGUID, tradableUID);
			this.BuyEvaluations.Add(_be);
		}
		else
		{
			_be.Refresh(dustCost, turnGain, distance, tradableUID);
		}
	}

	public void UpdateProductionEvaluation(StaticString layerTag, GameEntityGUID cityGUID, float productionScore, float productionCost, int durationInTurn, float economicalStress)
	{
		// Same city and layer lookup as for buy options; a match is refreshed through
		// ProductionEvaluation.Refresh rather than replaced.
		ProductionEvaluation _pe = this.ProductionEvaluations.Find(delegate(ProductionEvaluation match) { return match.CityGuid == cityGUID && match.LayerTag == layerTag; });

		// It is a new production evaluation
		if (_pe == null)
		{
			_pe = new ProductionEvaluation(layerTag, cityGUID, economicalStress, productionScore, productionCost, durationInTurn);
			this.ProductionEvaluations.Add(_pe);
		}
		else
		{
			_pe.Refresh(economicalStress, productionScore, productionCost, durationInTurn);
		}
	}

	public void ValidateBuyEvaluation(BuyEvaluation buyEvaluation)
	{
		// A buy choice may arrive while the message is already Obtaining; that state is kept,
		// otherwise the message moves to Validate.
		this.ChosenBuyEvaluation = buyEvaluation;
		this.ChosenBuyEvaluation.State = BuyEvaluation.EvaluationState.Purchased;

		if (EvaluationState != EvaluableMessageState.Obtaining)
		{
			this.EvaluationState = EvaluableMessageState.Validate;
		}
	}

	public void ValidateProductionEvaluation(ProductionEvaluation productionEvaluation)
	{
		this.ChosenProductionEvaluation = productionEvaluation;
		this.ChosenProductionEvaluation.State = ProductionEvaluation.EvaluationState.Validated;

		// The assertion expects production to be validated only from Pending.
		Diagnostics.Assert(this.EvaluationState == EvaluableMessageState.Pending);
		this.EvaluationState = EvaluableMessageState.Validate;
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		// WriteVersionAttribute returns the version written, here 3, and the branches follow it so
		// ReadXml meets the same layout.
		int _version = writer.WriteVersionAttribute(3);

		writer.WriteAttributeString<EvaluableMessage.EvaluableMessageState>("EvaluationState", this.EvaluationState);
		writer.WriteAttributeString<string>("AccountTag", (string)this.AccountTag);
		writer.WriteAttributeString<ulong>("ElementGuid", (ulong)this.ElementGuid);

		if (_version >= 2)
		{
			writer.WriteAttributeString<float>("Interest", (float)this.Interest);

			if (_version >= 3)
			{
				// IndexOf gives -1 for a null choice or one not in the list, which ReadXml turns
				// back into no choice.
				writer.WriteAttributeString<int>("ChosenBuyEvaluationIndex", BuyEvaluations.IndexOf(ChosenBuyEvaluation));
				writer.WriteAttributeString<int>("ChosenProductionEvaluationIndex", ProductionEvaluations.IndexOf(ChosenProductionEvaluation));
			}
		}

		base.WriteXml(writer);

		if (_version >= 3)
		{
			// Each list is written as an element whose Count attribute comes before its items;
			// ReadXml reads Count first and skips the element when it is zero.
			writer.WriteStartElement("BuyEvaluations");
			if (this.BuyEvaluations != null)
			{
				writer.WriteAttributeString<int>("Count", this.BuyEvaluations.Count);
				for (int i = 0; i < this.BuyEvaluations.Count; i++)
				{
					Cyrotor.Xml.Serialization.IXmlSerializable item = this.BuyEvaluations[i];
					writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref item);
				}
			}
			else
			{
				writer.WriteAttributeString<int>("Count", 0);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("ProductionEvaluations");
			if (this.ProductionEvaluations != null)
			{
				writer.WriteAttributeString<int>("Count", this.ProductionEvaluations.Count);
				for (int i = 0; i < this.ProductionEvaluations.Count; i++)
				{
					Cyrotor.Xml.Serialization.IXmlSerializable item = this.ProductionEvaluations[i];
					writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>(ref item);
				}
			}
			else
			{
				writer.WriteAttributeString<int>("Count", 0);
			}
			writer.WriteEndElement();
		}
	}
}

// Buyout evaluation
[Cyrotor.Diagnostics.Tag("AI")]
public class BuyEvaluation : Cyrotor.Xml.Serialization.IXmlSerializable
{
	public enum EvaluationState
	{
		None,
		Evaluate,
		Purchased,
		Cancelled
	}

	/// <summary>
	/// Read once from the runtime registry when the type is initialised; ComputeFinalBuyoutScore
	/// caps TurnGain at this value and divides by it.
	/// </summary>
	public static float MaxTurnGain = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("AI/BuyoutBoundaries/AIMaxTurnGain");

	public BuyEvaluation()
	{
		this.CityGuid = 0;
		this.BuyoutFinalScore = 0;
		this.LayerTag = StaticString.Empty;
	}

	public BuyEvaluation(StaticString layerTag, float dustCost, int turnGain, float distance, GameEntityGUID cityGuid, GameEntityGUID tradableUID)
	{
		this.CityGuid = cityGuid;
		this.BuyoutFinalScore = 0;
		this.LayerTag = layerTag;
		// New entries go through Refresh, so they start in Evaluate.
		this.Refresh(dustCost, turnGain, distance, tradableUID);
	}

	// Properties
	public float BuyoutFinalScore { get; protected set; }
	public GameEntityGUID CityGuid { get; protected set; }
	public float Distance { get; protected set; }
	public float DustCost { get; protected set; }
	public StaticString LayerTag { get; protected set; }
	public EvaluationState State { get; set; }
	public GameEntityGUID TradableUID { get; protected set; }
	public int TurnGain { get; protected set; }

	public virtual void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		int version = reader.ReadVersionAttribute();

		if (version >= 1)
		{
			this.Distance = reader.GetAttribute<float>("Distance");
			this.LayerTag = (StaticString)reader.GetAttribute<string>("LayerTag");
			this.State = reader.GetAttribute<BuyEvaluation.EvaluationState>("State");
			this.DustCost = reader.GetAttribute<float>("DustCost");
			this.BuyoutFinalScore = reader.GetAttribute<float>("BuyoutFinalScore");
			this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
			this.TradableUID = (GameEntityGUID)reader.GetAttribute<ulong>("TradableUID");
			this.TurnGain = reader.GetAttribute<int>("TurnGain");
			// ReadStartElement moves the reader past this element once its attributes are read.
			reader.ReadStartElement();
		}
	}

	/*
	 * Method to set the computed buyout score value
	 */
	public void ComputeFinalBuyoutScore(float parentInterest, float moneyInAccount)
	{
		// A turn gain of 1 or less, or an empty account, gives -1. Otherwise turn gain and cost
		// are each normalised to [0, 1] and turned into two boosts of at most a quarter, applied
		// to the parent interest through AILayer.Boost. Example with MaxTurnGain 10: TurnGain 5
		// gives 0.5, DustCost 50 out of 200 gives 0.25, so the turn boost is (0.5 - 0.25) / 4 =
		// 0.0625.
		if ((TurnGain <= 1) || (moneyInAccount <= 0))
		{
			// Cancel purchasing by setting score to -1
			BuyoutFinalScore = -1;
		}
		else
		{
			// Normalize turn gain value
			float _normalizedTurnGain = Math.Min(TurnGain, MaxTurnGain) / MaxTurnGain;
			Diagnostics.Assert(_normalizedTurnGain >= 0 && _normalizedTurnGain <= 1);

			// Normalize Cost
			float _normalizedCost = (DustCost > moneyInAccount) ? 1 : DustCost / moneyInAccount;
			Diagnostics.Assert(_normalizedCost >= 0 && _normalizedCost <= 1);

			// Boost with turn gain in [-1/4, 1/4]
			float _turnGainboost = (_normalizedTurnGain - _normalizedCost) / 4;

			// Boost with distance in [-1/4, 1/4]
			Diagnostics.Assert(Distance >= -1 && Distance <= 1);
			// Distance is expected in [-1, 1], as Refresh also asserts, so this boost stays within
			// a quarter; Distance 0.4 gives 0.1.
			float _distanceBoost = Distance / 4;

			// Compute the final score
			BuyoutFinalScore = AILayer.Boost(AILayer.Boost(parentInterest, _distanceBoost), _turnGainboost);
		}
	}

	// Methods
	public void Refresh(float dustCost, int turnGain, float distance, GameEntityGUID tradableGUID)
	{
		// A Purchased entry stays Purchased on refresh; every other state, Cancelled included,
		// returns to Evaluate.
		if (this.State != EvaluationState.Purchased)
		{
			this.State = EvaluationState.Evaluate;
		}
		this.Distance = distance;
		Diagnostics.Assert(Distance >= -1 && Distance <= 1);
		this.DustCost = dustCost;
		this.TurnGain = turnGain;
		this.TradableUID = tradableGUID;
	}

	public override string ToString()
	{
		return string.Format("State: {0}, Cost: {1}, Buyout final score: {2}, Turn gain: {3}", State, DustCost.ToString("0.000"), BuyoutFinalScore.ToString("0.000"), TurnGain);
	}

	public virtual void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		// Version 1 is the only layout, and ReadXml reads these same attributes.
		int version = writer.WriteVersionAttribute(1);

		if (version >= 1)
		{
			writer.WriteAttributeString<float>("Distance", Distance);
			writer.WriteAttributeString<StaticString>("LayerTag", LayerTag);
			writer.WriteAttributeString<BuyEvaluation.EvaluationState>("State", this.State);
			writer.WriteAttributeString<float>("DustCost", this.DustCost);
			writer.WriteAttributeString<float>("BuyoutFinalScore", this.BuyoutFinalScore);
			writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
			writer.WriteAttributeString<ulong>("TradableUID", (ulong)this.TradableUID);
			writer.WriteAttributeString<int>("TurnGain", this.TurnGain);
		}
	}
}
