/*
 * Per-city AI layer that estimates how likely an enemy spy is working in this city and turns that
 * estimate into a production parameter boost keyed by AntiSpyParameterModifier. The estimate lives
 * in a CityAntiSpyMessage on the AI player's blackboard, found through the saved message ID.
 * Infiltration and roundup events raise, scale or reset its SpyPresenceProbability. Each
 * CreateLocalNeeds pass evaluates the personality formula on the current value, registers the
 * boost, then decays the value. Load must follow Initialize, because it builds the interpreter
 * context from the city that Initialize assigns.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Framework;

[PersonalityRegistryPathAttribute("AI/MajorEmpire/AIEntity_City/AILayer_CityAntiSpy/", new object[] { })]
public class AILayer_CityAntiSpy : AILayer
{
	public AILayer_CityAntiSpy()
	{
	}

	// Key under which the computed desire is registered as a boost on the production parameter
	// modifier.
	public static StaticString AntiSpyParameterModifier = "AICityAntiSpy";

	// Blackboard ID of this city's CityAntiSpyMessage, where 0 means none exists yet; WriteXml and
	// ReadXml persist it so the same message is found again after loading.
	public ulong AntiSpyBlackboardMessageID { get; set; }

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);

		// Starts with no message; the first CreateLocalNeeds pass creates one and stores its ID
		// here.
		this.AntiSpyBlackboardMessageID = 0;

		var empireController = this.AIEntity as AIEntity_City;
		this.city = empireController.City;

		var gameService = Services.GetService<IGameService>();
		var game = gameService.Game as Game;
		// Keeps only the MajorEmpire instances, which are the empires the visibility check in
		// CreateLocalNeeds tests.
		this.majorEmpires = Array.ConvertAll(Array.FindAll(game.Empires, match => match is MajorEmpire), match => match as MajorEmpire);
		this.visibilityService = game.Services.GetService<IVisibilityService>();

		var downloadableContentService = Services.GetService<IDownloadableContentService>();
		// The event subscription and the pass registration share this check, so when it fails the
		// layer never updates or uses its estimate.
		if (downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
		{
			var eventService = Services.GetService<IEventService>();
			eventService.EventRaise += this.EventService_EventRaise;
			this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_AntiSpy_CreateLocalNeeds", this.CreateLocalNeeds, this);
		}
	}

	public override IEnumerator Load()
	{
		yield return base.Load();

		// The formula string is parsed into tokens once here and executed on every
		// CreateLocalNeeds pass.
		this.antiSpyDesireFormulaTokens = Interpreter.InfixTransform(this.productionAntiSpyDesireFormula);
		this.interpreterContext = new InterpreterContext(this.city.SimulationObject);
		// These personality values are fixed variables for the formula; SpyPresenceProbability is
		// registered per pass because it changes.
		this.interpreterContext.Register("ThriftyFactor", this.thriftyFactor);
		this.interpreterContext.Register("CarefulnessFactor", this.carefulnessFactor);
	}

	public override bool IsActive()
	{
		return this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.EmpireControlledByAI;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.AntiSpyBlackboardMessageID = reader.GetAttribute<ulong>("AntiSpyBlackboardMessageID");
		base.ReadXml(reader);
	}

	public override void Release()
	{
		var downloadableContentService = Services.GetService<IDownloadableContentService>();
		if (downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName))
		{
			var eventService = Services.GetService<IEventService>();
			// Unsubscribes under the same condition used for subscribing in Initialize, so the
			// handler does not stay attached after release.
			eventService.EventRaise -= this.EventService_EventRaise;
		}

		this.city = null;
		this.majorEmpires = null;
		this.visibilityService = null;
		base.Release();
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("AntiSpyBlackboardMessageID", this.AntiSpyBlackboardMessageID);
		base.WriteXml(writer);
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);

		// Collect CityAntiSpyMessage blackboard message.
			CityAntiSpyMessage entry = ((this.AntiSpyBlackboardMessageID != 0) ? (this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AntiSpyBlackboardMessageID) as CityAntiSpyMessage) : null);
			if (entry == null)
			{
				// The new message never times out and starts as not yet seen by another empire.
				entry = new CityAntiSpyMessage(city.GUID);
				entry.TimeOut = int.MaxValue;
				entry.HasCityBeenSeenByAnotherEmpire = false;
				this.AntiSpyBlackboardMessageID = this.AIEntity.AIPlayer.Blackboard.AddMessage(entry);
			}

			Diagnostics.Assert(this.majorEmpires != null);

		// Check whether the city has been seen by another empire.
		if (entry.HasCityBeenSeenByAnotherEmpire == false)
		{
			// Once any other major empire sees any district of this city, the flag is set and this
			// whole scan is skipped on later passes; the break only ends the district loop for the
			// current empire.
			for (int i = 0; i < this.majorEmpires.Length; i++)
			{
				var otherEmpire = this.majorEmpires[i];
				// The city's own empire is skipped, because only foreign sight counts.
				if (otherEmpire.Index == city.Empire.Index)
				{
					continue;
				}

				for (int j = 0; j < city.Districts.Count; j++)
				{
				if (this.visibilityService.IsWorldPositionVisibleFor(city.Districts[j].WorldPosition, otherEmpire))
					{
						entry.HasCityBeenSeenByAnotherEmpire = true;
						break;
					}
				}
			}
		}
		
		// Compute city anti spy desire.
		float antiSpyDesireRatio = 0f;
		// Re-registered before every execution so the formula reads the probability as updated by
		// events and by the previous decay.
		this.interpreterContext.Register("SpyPresenceProbability", entry.SpyPresenceProbability);
		object formulaResult = Interpreter.Execute(this.antiSpyDesireFormulaTokens, this.interpreterContext);
		if (formulaResult is float)
		{
			antiSpyDesireRatio = (float)formulaResult;
		}
		else
		{
			// A non-float result leaves the ratio at 0, so the registered boost is 0.
			Diagnostics.LogError("Round up desire formula does not return a float value.");
		}

		float aiLayerModifier = antiSpyDesireRatio;
		this.AIEntity.Context.RegisterBoost(AICityState.ProductionParameterModifier, "AILayer_CityAntiSpy", AntiSpyParameterModifier, aiLayerModifier, -1);

		// Multiplicative decay: with the default 0.05, a probability of 0.8 becomes 0.76 and then
		// 0.722, so decay alone never reaches 0.
		entry.SpyPresenceProbability -= entry.SpyPresenceProbability * this.spyPresenceProbabilityDecreasePercent;
	}

	// Estimates the chance that a suffered infiltration action hit this city. An on-city action at
	// this city gives 1 and marks the city seen. A Nothing result gives 1 when this is the only
	// seen city. It gives the Nothing-result probability when this city is seen among others, or
	// when no city is seen. It gives 0 when this city is unseen but others are seen. Wounded gives
	// 1 only at this city, otherwise 0. Any other result, or a missing message, gives 0.
	private float ComputeInfiltrationActionExecutedOnMyCityProbablity(EventInfiltrationActionResult eventInfiltrationActionResult)
	{
		CityAntiSpyMessage message = ((this.AntiSpyBlackboardMessageID != 0) ? (this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AntiSpyBlackboardMessageID) as CityAntiSpyMessage) : null);
		if (message == null)
		{
			return 0.0f;
		}

		InfiltrationActionOnCity infiltrationOnCity = eventInfiltrationActionResult.InfiltrationAction as InfiltrationActionOnCity;
		if (infiltrationOnCity != null)
		{
			Diagnostics.Assert(eventInfiltrationActionResult.InfiltratedCityGUID != GameEntityGUID.Zero);

			if (eventInfiltrationActionResult.InfiltratedCityGUID == this.city.GUID)
			{
				message.HasCityBeenSeenByAnotherEmpire = true;
				return 1f;
			}
		}

		float probability = 0f;
		if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Nothing)
		{
			if (message.HasCityBeenSeenByAnotherEmpire)
			{
				// Counts this player's other cities already seen by a foreign empire; these are
				// the other places the spy could be.
				int cityKnownWithAntiSpy = this.AIEntity.AIPlayer.Blackboard.GetMessages<CityAntiSpyMessage>(BlackboardLayerID.City, (CityAntiSpyMessage iteratorMessage) => iteratorMessage.CityGuid != this.city.GUID && iteratorMessage.HasCityBeenSeenByAnotherEmpire).Count();
				if (cityKnownWithAntiSpy == 0)
				{
					return 1f;
				}

				float computedProbability = DepartmentOfIntelligence.GetAntiSpyResultProbability(this.city, DepartmentOfIntelligence.AntiSpyResult.Nothing);
				probability = computedProbability;
			}
			else
			{
				// This city is unseen, so it stays a candidate only when no other city has been
				// seen either.
				int cityKnownWithAntiSpy = this.AIEntity.AIPlayer.Blackboard.GetMessages<CityAntiSpyMessage>(BlackboardLayerID.City, (CityAntiSpyMessage iteratorMessage) => iteratorMessage.CityGuid != this.city.GUID && iteratorMessage.HasCityBeenSeenByAnotherEmpire).Count();
				if (cityKnownWithAntiSpy == 0)
				{
					float computedProbability = DepartmentOfIntelligence.GetAntiSpyResultProbability(this.city, DepartmentOfIntelligence.AntiSpyResult.Nothing);
					probability = computedProbability;
				}
			}
		}
		else if (eventInfiltrationActionResult.AntiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Wounded)
		{
			Diagnostics.Assert(eventInfiltrationActionResult.InfiltratedCityGUID != GameEntityGUID.Zero);

			if (eventInfiltrationActionResult.InfiltratedCityGUID == this.city.GUID)
			{
				message.HasCityBeenSeenByAnotherEmpire = true;
				return 1f;
			}
		}
		else
		{
			return 0f;
		}

		return probability;
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		EventInfiltrationActionResult eventInfiltrationActionResult = e.RaisedEvent as EventInfiltrationActionResult;
		// Only infiltration results that this empire suffered are considered.
		if (eventInfiltrationActionResult != null
			&& eventInfiltrationActionResult.Empire.Index == this.AIEntity.Empire.Index
			&& eventInfiltrationActionResult.Suffered)
		{
			float computedSpyProbability = this.ComputeInfiltrationActionExecutedOnMyCityProbablity(eventInfiltrationActionResult);
			CityAntiSpyMessage message = ((this.AntiSpyBlackboardMessageID != 0) ? (this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AntiSpyBlackboardMessageID) as CityAntiSpyMessage) : null);
			if (message != null)
			{
				// Max means an event can only raise the estimate, never lower it.
				message.SpyPresenceProbability = Mathf.Max(message.SpyPresenceProbability, computedSpyProbability);
			}
		}

		EventRoundUpEndInitiator eventRoundupEndInitiator = e.RaisedEvent as EventRoundUpEndInitiator;
		// Reacts to a roundup initiated by this empire that targeted this city.
		if (eventRoundupEndInitiator != null
			&& eventRoundupEndInitiator.Empire.Index == this.AIEntity.Empire.Index
			&& eventRoundupEndInitiator.TargetedCity == this.city.GUID)
		{
			CityAntiSpyMessage message = ((this.AntiSpyBlackboardMessageID != 0) ? (this.AIEntity.AIPlayer.Blackboard.GetMessage(this.AntiSpyBlackboardMessageID) as CityAntiSpyMessage) : null);
			if (message != null)
			{
				DepartmentOfIntelligence.AntiSpyResult bestRoundupResult = DepartmentOfIntelligence.AntiSpyResult.Nothing;
				// Wounded wins and ends the scan; Injured or Captured map to Injured; if neither
				// appears, the result stays Nothing.
				for (int index = 0; index < eventRoundupEndInitiator.AntiSpyResults.Length; index++)
				{
					if (eventRoundupEndInitiator.AntiSpyResults[index] == DepartmentOfIntelligence.AntiSpyResult.Wounded)
					{
						bestRoundupResult = DepartmentOfIntelligence.AntiSpyResult.Wounded;
						break;
					}
					else if (eventRoundupEndInitiator.AntiSpyResults[index] == DepartmentOfIntelligence.AntiSpyResult.Injured
							|| eventRoundupEndInitiator.AntiSpyResults[index] == DepartmentOfIntelligence.AntiSpyResult.Captured)
					{
						bestRoundupResult = DepartmentOfIntelligence.AntiSpyResult.Injured;
					}
				}

				if (bestRoundupResult == DepartmentOfIntelligence.AntiSpyResult.Nothing)
				{
					float antiSpyResultProbability = DepartmentOfIntelligence.GetAntiSpyResultProbability(this.city, DepartmentOfIntelligence.AntiSpyResult.Nothing);
					// The roundup found nothing, so the estimate is scaled by that outcome's
					// chance, for example 0.6 × 0.5 = 0.3.
					message.SpyPresenceProbability *= antiSpyResultProbability;

				}
				else if (bestRoundupResult == DepartmentOfIntelligence.AntiSpyResult.Wounded)
				{
					// A wounded spy proves a spy is present.
					message.SpyPresenceProbability = 1f;
				}
				else
				{
					// Injured or Captured resets the estimate to 0.
					message.SpyPresenceProbability = 0f;
				}
			}
		}
	}

	private City city;

	private MajorEmpire[] majorEmpires;

	private IVisibilityService visibilityService;

	private object[] antiSpyDesireFormulaTokens;

	private InterpreterContext interpreterContext;

	// Fraction of the probability removed at the end of each CreateLocalNeeds pass.
	[InfluencedByPersonalityAttribute]
	private float spyPresenceProbabilityDecreasePercent = 0.05f;

	[InfluencedByPersonalityAttribute]
	private string productionAntiSpyDesireFormula = string.Empty;

	// Read from the empire anti-spy personality path and exposed to the formula as ThriftyFactor.
	[PersonalityRegistryPathAttribute("AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/", new object[] { })]
	[InfluencedByPersonalityAttribute]
	private float thriftyFactor = 0.25f;

	[InfluencedByPersonalityAttribute]
	[PersonalityRegistryPathAttribute("AI/MajorEmpire/AIEntity_Empire/AILayer_EmpireAntiSpy/", new object[] { })]
	private float carefulnessFactor = 0.25f;
}
