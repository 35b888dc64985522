/*
 * Presents a single signed term proposal as a diplomatic contract through IDiplomaticContract,
 * sharing the diplomatic interaction panel. LoadEvent keeps the proposal and adds its proposed
 * term to a private list exposed through Terms, and ReleaseEvent empties both. The contract-like
 * members are fixed: state Signed, type Declaration and proposition method Declaration. Both the
 * initiating and the proposing empire are the term's proposer.
 */
using System;
using System.Collections.ObjectModel;

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiNotificationDiplomaticInteraction_Proposal : GuiNotificationDiplomaticInteraction, IDiplomaticContract
{
   public GuiNotificationDiplomaticInteraction_Proposal()
   {
      GuiNotificationPanelType = typeof(NotificationPanelDiplomaticInteraction);
      this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>()
         .AutoPopupNotificationDiplomaticContractStateChange;
      // The field initializer has already created terms, so this read-only wrapper sees every
      // later Add and Clear on that list.
      Terms = terms.AsReadOnly();

   }

   #region specific dimplo properties

   private List<DiplomaticTerm> terms = new List<DiplomaticTerm>();

   /// <summary>
   /// Set by LoadEvent and cleared by ReleaseEvent. The empire properties and GetContractAndState
   /// dereference it, so they need a loaded event.
   /// </summary>
   public DiplomaticTermProposal DiplomaticTermProposal
   {
      get;
      set;
   }

   #endregion

   #region IDiplomaticContract public properties

   public ReadOnlyCollection<DiplomaticTerm> Terms
   {
      get;
      set;
   }

   #endregion

   #region implementation of IDiplomaticContract

	public Empire EmpireWhichInitiated
	{
		get
		{
			// Returns the same proposer as EmpireWhichProposes.
			return this.DiplomaticTermProposal.ProposedTerm.EmpireWhichProposes;
		}
	}

	public Empire EmpireWhichProposes
	{
		get
		{
			return this.DiplomaticTermProposal.ProposedTerm.EmpireWhichProposes;
		}
	}

	public Empire EmpireWhichReceives
	{
		get
		{
			return this.DiplomaticTermProposal.ProposedTerm.EmpireWhichReceives;
		}
	}

   public DiplomaticContractState State
   {
      get
      {
         return DiplomaticContractState.Signed;
      }
   }

   #endregion

   #region IDiplomaticContract public methods

   public GuiNotificationDiplomaticContractStateChange.ContractType GetContractType()
   {
      return GuiNotificationDiplomaticContractStateChange.ContractType.Declaration;
   }

   public GuiNotificationDiplomaticContractStateChange.ContractState GetContractState()
   {
      return GuiNotificationDiplomaticContractStateChange.ContractState.Signed;
   }

   public DiplomaticTerm.PropositionMethod GetPropositionMethod()
   {
      return DiplomaticTerm.PropositionMethod.Declaration;
   }

   #endregion

   #region GuiNotification overrides

   public override string FormatDescription(string baseFormat, IGuiService guiService)
   {
      return String.Format(AgeLocalizer.Instance.LocalizeString(baseFormat), this.OtherGuiEmpire.GetColorizedLocalizedName(PlayerEmpire, false));
   }

   public override string GetSpecificLocalizationKey()
   {
      return GetContractAndState();
   }

   public override bool LoadEvent(Event notification)
   {
      EventDiplomaticTermProposalSigned diplomaticInteractionEvent = notification as EventDiplomaticTermProposalSigned;

      if (diplomaticInteractionEvent == null || diplomaticInteractionEvent.DiplomaticTermProposal == null || diplomaticInteractionEvent.DiplomaticTermProposal.ProposedTerm == null)
      {
         return false;
      }

      this.DiplomaticTermProposal = diplomaticInteractionEvent.DiplomaticTermProposal;
      terms.Add(this.DiplomaticTermProposal.ProposedTerm);

      //get the player empire and the other empire
      if (this.DiplomaticTermProposal.ProposedTerm.EmpireWhichReceives == PlayerEmpire)
      {
         // Only proposals the player receives are shown, and the proposer becomes OtherGuiEmpire.
         this.OtherGuiEmpire = new GuiEmpire(this.DiplomaticTermProposal.ProposedTerm.EmpireWhichProposes);
      }
      else
      {
         return false;
      }

      return base.LoadEvent(notification);
   }
	
	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		
		// Clearing the list instead of replacing it keeps the Terms wrapper built in the
		// constructor pointing at live data.
		terms.Clear ();
		this.DiplomaticTermProposal = null;
	}

   public override string GetGuiElementName()
   {
      return "NotificationDiplomaticContract" + GetContractAndState();
   }

   #endregion

   #region private methods

   /// <summary>
   /// Returns the proposed term's definition name followed by "Signed", since GetContractState is
   /// constant; GetGuiElementName adds the NotificationDiplomaticContract prefix.
   /// </summary>
   private string GetContractAndState()
   {
      return this.DiplomaticTermProposal.ProposedTerm.Definition.Name + this.GetContractState();
   }

   #endregion
}
