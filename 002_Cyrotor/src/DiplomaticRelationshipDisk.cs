/*
 * Shows how one empire stands diplomatically toward another: a status icon and name with tooltips,
 * a countdown when the current state changes on its own after some turns, and an attitude label.
 * Bind stores both empires and the looking empire's foreign affairs agency, then fills only the
 * attitude. RefreshContent reads the relation state, looks up its GuiElement and fills the status
 * widgets before refreshing the attitude too. For AI empires the attitude arrives later: an order
 * is posted through the active player controller and the response callback fills the label. Unbind
 * clears the stored references.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DiplomaticRelationshipDisk : MonoBehaviour
{
	#region Inspector fields

	public AgeTransform AgeTransform;
	public AgePrimitiveImage DiplomaticStatusIcon;
	public AgePrimitiveLabel DiplomaticStatusNameLabel;
	public AgeTransform TruceDurationGroup;
	public AgePrimitiveLabel TruceDurationLabel;
	public AgePrimitiveLabel AttitudeStateLabel;
	public AgePrimitiveLabel RelationScoreLabel;

	#endregion

	#region Properties

	/// <summary>
	/// The empire whose point of view is shown; its foreign affairs agency supplies the relation.
	/// </summary>
	private Empire LookingEmpire { get; set; }

	/// <summary>
	/// The counterpart empire; the relation toward it is what the disk shows.
	/// </summary>
	private Empire OtherEmpire { get; set; }

	#endregion

	#region Private properties

	/// <summary>
	/// Taken from LookingEmpire in Bind and cleared in Unbind; both refresh methods read it when
	/// the two empires differ.
	/// </summary>
	private DepartmentOfForeignAffairs DepartmentOfForeignAffairs { get; set; }

	#endregion

	/// <summary>
	/// Must run before RefreshContent. It refreshes only the attitude label, so the status widgets
	/// keep old values until RefreshContent is called.
	/// </summary>
	public void Bind(Empire lookingEmpire, Empire otherEmpire)
	{
		this.LookingEmpire = lookingEmpire;
		this.OtherEmpire = otherEmpire;

		this.DepartmentOfForeignAffairs = lookingEmpire.GetAgency<DepartmentOfForeignAffairs>();

		this.RefreshAttitude();
	}

	public void Unbind()
	{
		this.DepartmentOfForeignAffairs = null;

		this.LookingEmpire = null;
		this.OtherEmpire = null;
	}

	public void RefreshContent()
	{
		// An empire facing itself has no relation to show: the placeholder is shown and the icon,
		// truce group and attitude are left as they were.
		if (this.OtherEmpire == this.LookingEmpire)
		{
			this.DiplomaticStatusNameLabel.Text = " - ";
			this.DiplomaticStatusNameLabel.AgeTransform.AgeTooltip.Content = string.Empty;
			return;
		}

		var guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

		DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(this.OtherEmpire);
		// Without a relation or state the method returns early and every widget keeps its previous
		// content.
		if (diplomaticRelation == null || diplomaticRelation.State == null)
		{
			return;
		}

		GuiElement guiElement;
		// The display data is keyed by the state's name.
		if (!guiPanelHelper.TryGetGuiElement(diplomaticRelation.State.Name, out guiElement))
		{
			Diagnostics.LogWarning("Cannot find a GuiElement for the diplomatic relation state {0}", new object[]
			{
				diplomaticRelation.State.Name
			});
			// Nothing in this class sets this label visible again.
			this.DiplomaticStatusNameLabel.AgeTransform.Visible = false;
			return;
		}

		Texture2D texture2D;
		// The icon changes only when a small texture exists; otherwise the previous image stays.
		if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture2D))
		{
			this.DiplomaticStatusIcon.Image = texture2D;
		}

		this.DiplomaticStatusNameLabel.Text = guiElement.Title;

		this.DiplomaticStatusIcon.AgeTransform.AgeTooltip.Content = guiElement.Description;
		this.DiplomaticStatusNameLabel.AgeTransform.AgeTooltip.Content = guiElement.Description;

		// A non-null automatic transition means the state will move to another one by itself, so
		// the countdown group is shown.
		DiplomaticRelationState.Transition automaticTransition = diplomaticRelation.State.AutomaticTransition;
		if (automaticTransition != null)
		{
			var remainingTurns = automaticTransition.GetRemainingTurns(diplomaticRelation);

			this.TruceDurationGroup.Visible = true;
			// The remaining turn count is the first format argument; for example 3 turns fills the
			// first placeholder with 3.
			this.TruceDurationLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NegotiationAutomaticTransitionTitle"), remainingTurns);

			GuiElement guiDestinationState;
			// If the destination state has no GuiElement, the group's tooltip is left with its
			// previous content.
			if (guiPanelHelper.TryGetGuiElement(automaticTransition.DestinationState, out guiDestinationState))
			{
				// Arguments in order: remaining turns, localized current state title, localized
				// destination state title.
				this.TruceDurationGroup.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%NegotiationAutomaticTransitionDescription"),
						   remainingTurns, AgeLocalizer.Instance.LocalizeString(guiElement.Title), AgeLocalizer.Instance.LocalizeString(guiDestinationState.Title));
			}
		}
		else
		{
			this.TruceDurationGroup.Visible = false;
		}

		this.RefreshAttitude();

		// The score label is optional and is only cleared here.
		if (RelationScoreLabel != null)
		{
			RelationScoreLabel.Text = string.Empty;
		}
	}

	/// <summary>
	/// Picks one of four cases in order: self, dead relation, AI empire (answered asynchronously),
	/// human empire. For humans the active player's own empire gets the "you" text.
	/// </summary>
	private void RefreshAttitude()
	{
		if (this.OtherEmpire == this.LookingEmpire)
		{
			this.AttitudeStateLabel.Text = " - ";
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.Class = "Simple";
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.Content = string.Empty;
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.ClientData = null;
			return;
		}

		// A Dead relation takes precedence over whether the empire is controlled by AI or a human.
		if (this.DepartmentOfForeignAffairs.GetDiplomaticRelation(this.OtherEmpire).State.Name == DiplomaticRelationState.Names.Dead)
		{
			this.AttitudeStateLabel.Text = "%NegotiationAttitudeDeadTitle";
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.Class = "Simple";
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.Content = "%NegotiationAttitudeDeadDescription";
			this.AttitudeStateLabel.AgeTransform.AgeTooltip.ClientData = null;
			return;
		}

		if (this.OtherEmpire.IsControlledByAI)
		{
			// The label is not touched now; it keeps its previous text until the order's response
			// arrives.
			this.PostOrderGetAIAttitude();
		}
		else
		{
			IGameService gameService = Services.GetService<IGameService>();
			var changePlayerController = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			// Empires are matched by Index against the active player's empire.
			if (this.OtherEmpire.Index == changePlayerController.ActivePlayerController.Empire.Index)
			{
				this.AttitudeStateLabel.Text = "%NegotiationYouTitle";
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.Class = "Simple";
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.Content = string.Empty;
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.ClientData = null;
			}
			else
			{
				this.AttitudeStateLabel.Text = "%NegotiationAttitudeHumanTitle";
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.Class = "Simple";
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.Content = "%NegotiationAttitudeHumanDescription";
				this.AttitudeStateLabel.AgeTransform.AgeTooltip.ClientData = null;
			}
		}

	}

	/// <summary>
	/// Runs only when both empires are MajorEmpire; otherwise it returns and the label stays
	/// unchanged. The ticket is not kept, so the callback is the only path to the result.
	/// </summary>
	private void PostOrderGetAIAttitude()
	{
		var otherMajorEmpire = this.OtherEmpire as MajorEmpire;
		var lookingMajorEmpire = this.LookingEmpire as MajorEmpire;
		if (otherMajorEmpire == null || lookingMajorEmpire == null)
		{
			return;
		}

		var gameService = Services.GetService<IGameService>();
		var changePlayerController = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

		Order order = new OrderGetAIAttitude(otherMajorEmpire, lookingMajorEmpire);
		Ticket ticket;
		changePlayerController.ActivePlayerController.PostOrder(order, out ticket, OnOrderGetAIAttitudeResponse);
	}

	private void OnOrderGetAIAttitudeResponse(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		var order = ticketRaisedEventArgs.Order as OrderGetAIAttitude;
		if (order == null)
		{
			Diagnostics.LogError("Invalid ticket raised event args.");
			return;
		}

		// Orders that were not processed leave the label as it was.
		if (ticketRaisedEventArgs.Result != PostOrderResponse.Processed)
		{
			return;
		}

		GuiAttitudeState guiAttitudeState = null;
		// Only modifiers with absolute value above 1 are listed: values 0.5, -3 and 2 keep the
		// names of the -3 and 2 entries. A missing reference or modifier list falls back to the
		// indifferent state with no modifiers.
		if (!StaticString.IsNullOrEmpty(order.AttitudeStateReference) && order.MainAttitudeCategoryModifiers != null)
		{
			guiAttitudeState = new GuiAttitudeState(order.AttitudeStateReference,
				System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(order.MainAttitudeCategoryModifiers, (OrderGetAIAttitude.AttitudeModifierData modifier) => { return Mathf.Abs(modifier.Value) > 1; }), (OrderGetAIAttitude.AttitudeModifierData modifier) => { return modifier.Name; })));
		}
		else
		{
			guiAttitudeState = new GuiAttitudeState(new StaticString("AttitudeStateIndifferent"), new List<StaticString>());
		}

		this.AttitudeStateLabel.Text = guiAttitudeState.Title;
		// Unlike the other cases, which use the "Simple" class with null data, this tooltip class
		// gets the GuiAttitudeState as its client data.
		this.AttitudeStateLabel.AgeTransform.AgeTooltip.Class = "AttitudeStatus";
		this.AttitudeStateLabel.AgeTransform.AgeTooltip.ClientData = guiAttitudeState;
		this.AttitudeStateLabel.AgeTransform.AgeTooltip.Content = guiAttitudeState.Description;
	}
}
