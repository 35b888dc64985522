/*
 * Keeps a diplomacy evaluation for one major empire's AI. Initialize collects the game's major
 * empires, builds and initializes a DiplomacyEvaluationAmas over them, registers AmasUpdate on the
 * entity's AmasUpdate pass and subscribes to raised events. Each pass runs the evaluation, then
 * reports to the communication helper, for every other major empire, the agent group bound to that
 * empire. Between passes, relation changes for this empire, and its contracts once signed or
 * refused, rerun the evaluation. Release undoes all of this and must follow a completed
 * Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Endless.Gui.Tooltips;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Common;
using Cyrotor.Unity.Gui.Widget;
using Endless.Gui.AlertManager;
using Cyrotor.Unity.Localization;
using Cyrotor.WorldGenerator.Generator;
using Cyrotor.UI;
using Cyrotor.Unity.Trigger;
using Cyrotor.WorldGenerator.Embedded;
using Cyrotor.Unity.AI;
using ICSharpCode.SharpZipLib.Zip;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Session;
using UnityEngine;
using UnityEngine.Playables;

[Diagnostics.Tag("AI")]
public class AILayer_DiplomacyAmas : AILayer
{
	/// <summary>
	/// Null before Initialize has built the evaluation and again after Release.
	/// </summary>
	public Amas Amas
	{
		get
		{
			if (this.DiplomacyEvaluationAmas == null)
			{
				return null;
			}
			return this.DiplomacyEvaluationAmas.AMAS;
		}
	}

	public DiplomacyEvaluationAmas DiplomacyEvaluationAmas { get; private set; }

	protected Empire Empire
	{
		get
		{
			if (base.AIEntity == null)
			{
				return null;
			}
			return base.AIEntity.Empire;
		}
	}

	/// <summary>
	/// For each modifier and each of its path definitions, resolves the agents that the path
	/// validates within agentGroup and loads that modifier's curve into each of them. A path that
	/// yields null is skipped. For example, two modifiers with three paths each make six lookups.
	/// </summary>
	public void ApplyAgentModifier(AgentGroup agentGroup, AgentModifier[] agentModifierList)
	{
		for (int i = 0; i < agentModifierList.Length; i++)
		{
			AgentGroupPathDefinition[] agentGroupPathDefinition = agentModifierList[i].AgentGroupPathDefinition;
			for (int j = 0; j < agentGroupPathDefinition.Length; j++)
			{
				Agent[] validatedAgents = agentGroupPathDefinition[j].Path.GetValidatedAgents(agentGroup, agentGroupPathDefinition[j].AgentReference);
				if (validatedAgents != null)
				{
					for (int k = 0; k < validatedAgents.Length; k++)
					{
						Agent agent = validatedAgents[k];
						Diagnostics.Assert(agent != null);
						agent.LoadCurve(agentModifierList[i].CurveReference);
					}
				}
			}
		}
	}

	/// <summary>
	/// Searches only the Amas's direct child groups for one whose context object is an Empire with
	/// the same Index as otherEmpire. It matches by index, not by reference, and returns null when
	/// there is no Amas or no match.
	/// </summary>
	public AgentGroup GetAgentGroupForEmpire(Empire otherEmpire)
	{
		Amas amas = this.Amas;
		if (amas == null)
		{
			return null;
		}
		Diagnostics.Assert(amas.Children != null);
		return amas.Children.Find((AgentGroup agentGroup) => agentGroup.ContextObject is Empire && (agentGroup.ContextObject as Empire).Index == otherEmpire.Index);
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		if (aiEntity == null)
		{
			throw new ArgumentNullException("aiEntity");
		}
		IGameService gameService = Services.GetService<IGameService>();
		// The list includes this layer's own empire; AmasUpdate skips that empire by index.
		this.majorEmpires = Array.FindAll<Empire>((gameService.Game as global::Game).Empires, (Empire empire) => empire is MajorEmpire);
		this.DiplomacyEvaluationAmas = new DiplomacyEvaluationAmas(aiEntity.AIPlayer as AIPlayer_MajorEmpire, this.majorEmpires);
		yield return this.DiplomacyEvaluationAmas.Initialize();
		// From here on, AmasUpdate runs on each AmasUpdate pass of the entity.
		this.AIEntity.RegisterPass(AIEntity.Passes.AmasUpdate.ToString(), "AILayer_DiplomacyAmas_AmasUpdate", new AIEntity.AIAction(this.AmasUpdate), this, new StaticString[0]);
		IEventService eventService = Services.GetService<IEventService>();
		Diagnostics.Assert(eventService != null);
		// Release must remove this handler, or the event service keeps the layer referenced and
		// keeps calling a released evaluation.
		eventService.EventRaise += this.EventService_EventRaise;
		yield break;
	}

	/// <summary>
	/// The layer stays active in every player state except Deactivated and Dead.
	/// </summary>
	public override bool IsActive()
	{
		return base.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Deactivated && base.AIEntity.AIPlayer.AIState != AIPlayer.PlayerState.Dead;
	}

	public override void Release()
	{
		base.Release();
		IEventService eventService = Services.GetService<IEventService>();
		Diagnostics.Assert(eventService != null);
		eventService.EventRaise -= this.EventService_EventRaise;
		// With no evaluation, as when Initialize never completed, the Release call below fails.
		Diagnostics.Assert(this.DiplomacyEvaluationAmas != null);
		this.DiplomacyEvaluationAmas.Release();
		this.majorEmpires = null;
		this.DiplomacyEvaluationAmas = null;
	}

	/// <summary>
	/// Runs the evaluation first, so the groups reported below reflect this pass.
	/// </summary>
	protected void AmasUpdate(StaticString context, StaticString pass)
	{
		Diagnostics.Assert(this.DiplomacyEvaluationAmas != null);
		this.DiplomacyEvaluationAmas.Run();
		ICommunicationAIHelper service = AIScheduler.Services.GetService<ICommunicationAIHelper>();
		Diagnostics.Assert(service != null);
		Diagnostics.Assert(this.majorEmpires != null);
		for (int i = 0; i < this.majorEmpires.Length; i++)
		{
			MajorEmpire majorEmpire = this.majorEmpires[i] as MajorEmpire;
			if (majorEmpire != null)
			{
				// The player's own empire is skipped. A null group is still reported when no child
				// matches the other empire.
				if (majorEmpire.Index != this.Empire.Index)
				{
					AgentGroup agentGroupForEmpire = this.GetAgentGroupForEmpire(majorEmpire);
					service.RegisterDiplomacyAgentGroupChange(this.Empire as MajorEmpire, majorEmpire, agentGroupForEmpire);
				}
			}
		}
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		// Events can arrive after the entity is gone, so the handler does nothing without an
		// empire.
		if (this.Empire == null)
		{
			return;
		}
		Diagnostics.Assert(this.DiplomacyEvaluationAmas != null);
		EventDiplomaticRelationStateChange eventDiplomaticRelationStateChange = e.RaisedEvent as EventDiplomaticRelationStateChange;
		// Only relation changes whose Empire is this one trigger an immediate rerun.
		if (eventDiplomaticRelationStateChange != null && eventDiplomaticRelationStateChange.Empire != null && eventDiplomaticRelationStateChange.Empire.Index == this.Empire.Index)
		{
			this.DiplomacyEvaluationAmas.Run();
		}
		EventDiplomaticContractStateChange eventDiplomaticContractStateChange = e.RaisedEvent as EventDiplomaticContractStateChange;
		// Contracts count when this empire either proposes or receives them.
		if (eventDiplomaticContractStateChange != null && (eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichProposes.Index == this.Empire.Index || eventDiplomaticContractStateChange.DiplomaticContract.EmpireWhichReceives.Index == this.Empire.Index))
		{
			DiplomaticContractState state = eventDiplomaticContractStateChange.DiplomaticContract.State;
			DiplomaticContractState diplomaticContractState = state;
			// Negotiation, Proposed and Ignored change nothing. Signed and Refused rerun the
			// evaluation at once instead of waiting for the next pass. Any other state is only
			// logged as an error.
			if (diplomaticContractState != DiplomaticContractState.Negotiation && diplomaticContractState != DiplomaticContractState.Proposed && diplomaticContractState != DiplomaticContractState.Ignored)
			{
				if (diplomaticContractState != DiplomaticContractState.Signed && diplomaticContractState != DiplomaticContractState.Refused)
				{
					Diagnostics.LogError("Not implemented state {0}", new object[]
					{
						state
					});
				}
				else
				{
					this.DiplomacyEvaluationAmas.Run();
				}
			}
		}
	}

	/// <summary>
	/// Filled in Initialize and set to null in Release.
	/// </summary>
	private Empire[] majorEmpires;

	/// <summary>
	/// Agent names used by the diplomacy evaluation. Lookups go by the string value, which differs
	/// from the field name for AskToDeclareWar, GlobalWarTermAgent and PrisonerExchange.
	/// </summary>
	public static class AgentNames
	{
		public static StaticString AllianceTechnologyAgent = "AllianceTechnologyAgent";

		public static StaticString AllianceTermAgent = "AllianceTermAgent";

		public static StaticString AskToDeclareWar = "AskToDeclareWarTermAgent";

		public static StaticString AskToBlackSpotTermAgent = "AskToBlackSpotTermAgent";

		public static StaticString CloseBordersTermAgent = "CloseBordersTermAgent";

		public static StaticString ColdWarTermAgent = "ColdWarTermAgent";

		public static StaticString CommercialAgreementTermAgent = "CommercialAgreementTermAgent";

		public static StaticString CommercialEmbargoTermAgent = "CommercialEmbargoTermAgent";

		public static StaticString BlackSpotNullificationTermAgent = "BlackSpotNullificationTermAgent";

		public static StaticString BlackSpotRemovalTermAgent = "BlackSpotRemovalTermAgent";

		public static StaticString BlackSpotTermAgent = "BlackSpotTermAgent";

		public static StaticString ForceAllianceTermAgent = "ForceAllianceTermAgent";

		public static StaticString ForcePeaceTermAgent = "ForcePeaceTermAgent";

		public static StaticString ForceTruceTermAgent = "ForceTruceTermAgent";

		public static StaticString GlobalWarTermAgent = "GlobalWarAgent";

		public static StaticString MapEmbargoTermAgent = "MapEmbargoTermAgent";

		public static StaticString MapExchangeTermAgent = "MapExchangeTermAgent";

		public static StaticString MarketBanNullificationTermAgent = "MarketBanNullificationTermAgent";

		public static StaticString MarketBanRemovalTermAgent = "MarketBanRemovalTermAgent";

		public static StaticString MarketBanTermAgent = "MarketBanTermAgent";

		public static StaticString MoneyPrintNullificationTermAgent = "MoneyPrintNullificationTermAgent";

		public static StaticString MoneyPrintTermAgent = "MoneyPrintTermAgent";

		public static StaticString OpenBordersTermAgent = "OpenBordersTermAgent";

		public static StaticString PeaceTechnologyAgent = "PeaceTechnologyAgent";

		public static StaticString PeaceTermAgent = "PeaceTermAgent";

		public static StaticString PrisonerExchange = "PrisonerExchangeTermAgent";

		public static StaticString ResearchAgreementTermAgent = "ResearchAgreementTermAgent";

		public static StaticString ResearchEmbargoTermAgent = "ResearchEmbargoTermAgent";

		public static StaticString TruceTermAgent = "TruceTermAgent";

		public static StaticString VisionAndMapEmbargoTermAgent = "VisionAndMapEmbargoTermAgent";

		public static StaticString VisionAndMapExchangeTermAgent = "VisionAndMapExchangeTermAgent";

		public static StaticString VisionEmbargoTermAgent = "VisionEmbargoTermAgent";

		public static StaticString WarTermAgent = "WarTermAgent";
	}
}
