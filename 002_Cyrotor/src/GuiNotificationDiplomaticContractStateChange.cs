/*
 * Turns a diplomatic contract state-change event into a notification for the player. LoadEvent
 * first decides whether the player should see the event at all. It also stores the contract and
 * the other empire, and every later call depends on both. FormatDescription, the Can* checks and
 * the key builders therefore assume a load has succeeded. GetContractType and GetContractState
 * classify the contract, and GetContractAndState joins the two into the key used for both the GUI
 * element name and the specific localization key.
 */
using System;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiNotificationDiplomaticContractStateChange : GuiNotificationDiplomaticInteraction
{
	/// <summary>
	/// Uses the same diplomatic interaction panel as the proposal notification and takes its
	/// auto-popup choice from the notification settings service.
	/// </summary>
	public GuiNotificationDiplomaticContractStateChange()
	{
      GuiNotificationPanelType = typeof(NotificationPanelDiplomaticInteraction);
      this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationDiplomaticContractStateChange;
   }

	#region GuiNotification overrides

	/// <summary>
	/// Set only by LoadEvent and null until an event is loaded; the Can* methods throw while it is
	/// still null.
	/// </summary>
	public DiplomaticContract DiplomaticContract
	{
		get;
		private set;
	}

	/// <summary>
	/// Ignores guiService. The localized format receives the other empire's colorized name as {0},
	/// so OtherGuiEmpire must already have been set by LoadEvent.
	/// </summary>
	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		return string.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), OtherGuiEmpire.GetColorizedLocalizedName(PlayerEmpire, false));
	}

	/// <summary>
	/// Example: a negotiated contract in state Signed with no relation-state or matching proposal
	/// term yields Deal and Signed. Concatenation uses each enum's name, giving
	/// "NotificationDiplomaticContractDealSigned".
	/// </summary>
	public override string GetGuiElementName()
	{
		return "NotificationDiplomaticContract" + GetContractAndState();
	}
	
	public override bool LoadEvent(Event notification)
	{
		// Any other event type, or an event without a contract, is rejected before any state is
		// stored.
		EventDiplomaticContractStateChange diplomaticInteractionEvent = notification as EventDiplomaticContractStateChange;

		if (diplomaticInteractionEvent == null || diplomaticInteractionEvent.DiplomaticContract == null)
		{
			return false;
		}
		
		// get the diplo contract
		this.DiplomaticContract = diplomaticInteractionEvent.DiplomaticContract;

		// get the other empire
		if (this.DiplomaticContract.EmpireWhichProposes == PlayerEmpire)
		{
			this.OtherGuiEmpire = new GuiEmpire(this.DiplomaticContract.EmpireWhichReceives);
		}
		else if (this.DiplomaticContract.EmpireWhichReceives == PlayerEmpire)
		{
			this.OtherGuiEmpire = new GuiEmpire(this.DiplomaticContract.EmpireWhichProposes);
		}
		else
		{
			// Neither side of the contract is the player, so it is dropped, although
			// DiplomaticContract has already been assigned by this point.
			return false;
		}

		// Idle contracts never produce a notification.
		if (this.DiplomaticContract.State == DiplomaticContractState.Idle)
		{
			return false;
		}


		//Proposed
		if (this.DiplomaticContract.State == DiplomaticContractState.Proposed)
		{
			// A proposal is shown only to the receiving empire, so the player is not notified of
			// its own offers.
			if (this.DiplomaticContract.EmpireWhichReceives != PlayerEmpire)
			{
				return false;
			}
		}

		//Signed
		else if (this.DiplomaticContract.State == DiplomaticContractState.Signed)
		{
			// A negotiated contract signed where the other empire was the proposer shows nothing;
			// when the player proposed it, the signature is reported.
			if (this.DiplomaticContract.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Negotiation && this.DiplomaticContract.EmpireWhichProposes == OtherGuiEmpire.Empire) 
			{
				//for deal the signature from the proposer of the other contract don't display anything if
				return false;
			}
		}

		// Refused or Canceled
		else if (this.DiplomaticContract.State == DiplomaticContractState.Refused || this.DiplomaticContract.State == DiplomaticContractState.Ignored)
		{
			// Refused or ignored contracts are reported only to the empire that proposed them.
			if (this.DiplomaticContract.EmpireWhichProposes != PlayerEmpire)
			{
				return false;
			}

			// Only transitions from a non-Idle previous state are reported as refusals.
			if (diplomaticInteractionEvent.LastState == DiplomaticContractState.Idle)
			{
				return false;
			}
		}

		// States not handled above pass straight on to the base check.
		return base.LoadEvent(notification);
	}
	
	#endregion

	#region GuiNotificationDiplomaticInteraction overrides
	
	/// <summary>
	/// Same key that GetGuiElementName uses, without the NotificationDiplomaticContract prefix.
	/// </summary>
	public override string GetSpecificLocalizationKey()
	{
		return GetContractAndState();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Warnings and gratifications are always shown. Otherwise only a contract classed as
	/// Acknowledged, meaning a signed declaration the player proposed, is hidden.
	/// </summary>
	public bool ShouldShowContract()
	{
		ContractType contractType = GetContractType();

		Diagnostics.Assert(this.DiplomaticContract != null);
		//display warning and gratify anyway
		if (contractType == ContractType.Warning || contractType == ContractType.Gratify)
		{
			return true;
		}

		if (GetContractState() == ContractState.Acknowledged)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Classification follows a fixed priority. Any term with a relation-state definition returns
	/// RelationState at once, even if an earlier term matched. Next comes Proposal, if a proposal
	/// term was proposed by the initiating empire and is provided by the player, then Deal for
	/// negotiated contracts. After that the first Warning or Gratify term in term order decides,
	/// and otherwise the result is Declaration.
	/// </summary>
	public ContractType GetContractType()
	{
		bool AcceptProposal = false;

		for (int i = 0; i < this.DiplomaticContract.Terms.Count; i++)
		{
			DiplomaticTerm term = this.DiplomaticContract.Terms[i];

			if (term.Definition is DiplomaticTermDiplomaticRelationStateDefinition)
			{
				return ContractType.RelationState;
			}

			DiplomaticTermProposal diplomaticTermProposal = term as DiplomaticTermProposal;

			// This only flags the match; the loop goes on because a later relation-state term
			// still takes precedence.
			if (diplomaticTermProposal != null && diplomaticTermProposal.EmpireWhichProposes == this.DiplomaticContract.EmpireWhichInitiated && PlayerEmpire == diplomaticTermProposal.EmpireWhichProvides)
			{
				AcceptProposal = true;
			}
		}

		if (AcceptProposal)
		{
			return ContractType.Proposal;
		}

		if (this.DiplomaticContract.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Negotiation)
		{
			return ContractType.Deal;
		}

		// Terms are scanned in order, so a contract holding both a Warning and a Gratify term is
		// classed by whichever comes first.
		for (int i = 0; i < this.DiplomaticContract.Terms.Count; i++)
		{
			DiplomaticTerm term = this.DiplomaticContract.Terms[i];
			if (term.Definition.Name == DiplomaticTermDefinition.Names.Warning)
			{
				return ContractType.Warning;
			}
			else if (term.Definition.Name == DiplomaticTermDefinition.Names.Gratify)
			{
				return ContractType.Gratify;
			}
		}

		return ContractType.Declaration;
	}

	/// <summary>
	/// Maps the contract state onto the smaller ContractState set. Refused and Ignored both become
	/// Refused, and a signed declaration proposed by the player becomes Acknowledged instead of
	/// Signed. Any other state, such as Idle, gives Unknown.
	/// </summary>
	public ContractState GetContractState()
	{
		if (this.DiplomaticContract.State == DiplomaticContractState.Signed)
		{
			if (this.DiplomaticContract.GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Declaration && this.DiplomaticContract.EmpireWhichProposes == PlayerEmpire)
			{
				return ContractState.Acknowledged;
			}

			return ContractState.Signed;
		}

		if (this.DiplomaticContract.State == DiplomaticContractState.Refused || this.DiplomaticContract.State == DiplomaticContractState.Ignored)
		{
			return ContractState.Refused;
		}

		if (this.DiplomaticContract.State == DiplomaticContractState.Proposed)
		{
			return ContractState.Proposed;
		}

		return ContractState.Unknown;
	}
	
	/// <summary>
	/// Asks the contract whether it can move to Signed. Like CanRefuse and CanIgnore, it throws
	/// ArgumentNullException when no contract has been loaded.
	/// </summary>
	public bool CanAccept()
	{
		if (this.DiplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		return this.DiplomaticContract.IsTransitionPossible(DiplomaticContractState.Signed);
	}

	/// <summary>
	/// Same guard as CanAccept, testing the transition to Refused.
	/// </summary>
	public bool CanRefuse()
	{
		if (this.DiplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		return this.DiplomaticContract.IsTransitionPossible(DiplomaticContractState.Refused);
	}

	/// <summary>
	/// Same guard as CanAccept, testing the transition to Ignored.
	/// </summary>
	public bool CanIgnore()
	{
		if (this.DiplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		return this.DiplomaticContract.IsTransitionPossible(DiplomaticContractState.Ignored);
	}
	#endregion

	#region Private methods

	/// <summary>
	/// Builds the key shared by GetGuiElementName and GetSpecificLocalizationKey. Relation-state
	/// and proposal contracts use the definition name of their matching term, and all others use
	/// the ContractType name. Each is followed by the ContractState name.
	/// </summary>
	private string GetContractAndState()
	{
		ContractType contractType = GetContractType();
		if (contractType == ContractType.RelationState)
		{
			DiplomaticTerm diplomaticTerm = this.DiplomaticContract.Terms.FirstOrDefault((DiplomaticTerm term) => { return term.Definition is DiplomaticTermDiplomaticRelationStateDefinition; });
			Diagnostics.Assert(diplomaticTerm != null);
			return diplomaticTerm.Definition.Name + GetContractState();
		}
		else if (contractType == ContractType.Proposal)
		{
			// Takes the first term whose definition is a proposal definition and uses that
			// definition's name.
			DiplomaticTerm diplomaticTerm = this.DiplomaticContract.Terms.FirstOrDefault((DiplomaticTerm term) => { return term.Definition is DiplomaticTermProposalDefinition; });
			Diagnostics.Assert(diplomaticTerm != null);
			DiplomaticTermProposal diplomaticTermProposal = diplomaticTerm as DiplomaticTermProposal;
			return diplomaticTermProposal.Definition.Name + GetContractState();
		}

		return contractType.ToString() + GetContractState();
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Display-level state derived by GetContractState, with explicitly fixed numeric values.
	/// </summary>
	public enum ContractState
	{
		Proposed = 0,
		Signed = 1,
		Refused = 2,
		Acknowledged = 3,
		Unknown = 4,
	}

	/// <summary>
	/// Category derived by GetContractType; for Deal, Warning, Gratify and Declaration its name
	/// becomes part of the GUI key.
	/// </summary>
	public enum ContractType
	{
		RelationState = 0,
		Deal = 1,
		Warning = 2,
		Gratify = 3,
		Declaration = 4,
		MyProposal = 5,
		Proposal = 6,
		Other = 7,
	}

	#endregion

}
