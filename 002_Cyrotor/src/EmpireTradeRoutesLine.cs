/*
 * Fills one sortable line of a trade-routes panel comparing the player's empire with one other
 * empire, or with no other empire for routes that only pass through. SetContent stores both
 * empires and the parent panel's GameObject, counts outgoing and incoming routes, chooses the name
 * label and tint, and then calls ShowTradeRoutesIncome and ShowAgreements, which read the empires
 * it has just stored. Toggling the line sends the line back to the parent panel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EmpireTradeRoutesLine : SortedLine
{
	public AgeControlToggle SelectionToggle;

	public AgePrimitiveLabel OtherEmpireLabel;

	public AgePrimitiveLabel OutgoingRoutesLabel;

	public AgePrimitiveLabel IncomingRoutesLabel;

	public AgePrimitiveLabel CooperationAgreementLabel;

	public TradeRoutesIncomeEnumerator TradeRoutesIncomeEnumerator;

	public AgePrimitiveLabel NoTradeRoutesLabel;

	private GameObject client;

	public Empire PlayerEmpire
	{
		get;
		private set;
	}

	public Empire OtherEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns "-1" when there is no other empire, otherwise the text currently shown in the name
	/// label.
	/// </summary>
	public string OtherEmpireIndex
	{
		get
		{
			return (!(this.OtherEmpire != null)) ? "-1" : this.OtherEmpireLabel.Text;
		}
	}

	public int OutgoingRoutesCount
	{
		get;
		private set;
	}

	public int IncomingRoutesCount
	{
		get;
		private set;
	}

	public TradeRoutesIncomeEnumerator Income
	{
		get
		{
			return this.TradeRoutesIncomeEnumerator;
		}
	}

	public int AgreementsCount
	{
		get;
		private set;
	}

	/// <summary>
	/// A null route list makes the outgoing count come from the parent's routes traversing the
	/// player's empire instead of from the list.
	/// </summary>
	public void SetContent(Empire empire, Empire otherEmpire, List<GuiTradeRoute> guiTradeRoutesToOtherEmpire, TradeRoutesModalPanel parent)
	{
		this.PlayerEmpire = empire;
		this.OtherEmpire = otherEmpire;
		this.client = parent.gameObject;
		if (guiTradeRoutesToOtherEmpire != null)
		{
			this.OutgoingRoutesCount = guiTradeRoutesToOtherEmpire.Count;
			this.OutgoingRoutesLabel.Text = GuiFormater.FormatGui(this.OutgoingRoutesCount);
		}
		else
		{
			this.OutgoingRoutesCount = parent.GetTradeRoutesTraversing(this.PlayerEmpire).Count<GuiTradeRoute>();
			this.OutgoingRoutesLabel.Text = GuiFormater.FormatGui(this.OutgoingRoutesCount);
		}
		// Incoming routes are counted from the other empire to the player; without another empire
		// the count is 0 and the label shows a dash.
		if (otherEmpire != null)
		{
			this.IncomingRoutesCount = parent.GetTradeRoutesFromTo(this.OtherEmpire, this.PlayerEmpire).Count<GuiTradeRoute>();
			this.IncomingRoutesLabel.Text = GuiFormater.FormatGui(this.IncomingRoutesCount);
		}
		else
		{
			this.IncomingRoutesCount = 0;
			this.IncomingRoutesLabel.Text = " - ";
		}
		if (this.OtherEmpire == null)
		{
			this.OtherEmpireLabel.Text = AgeLocalizer.Instance.LocalizeString("%IntermediateTradeRoutesTitle");
		}
		else if (this.OtherEmpire.Index == this.PlayerEmpire.Index)
		{
			this.OtherEmpireLabel.Text = AgeLocalizer.Instance.LocalizeString("%NegotiationYouTitle");
		}
		else
		{
			this.OtherEmpireLabel.Text = this.OtherEmpire.LocalizedName + " - " + this.OtherEmpire.Faction.LocalizedName;
		}
		if (this.OtherEmpire == null)
		{
			this.OtherEmpireLabel.TintColor = Color.white;
		}
		else
		{
			this.OtherEmpireLabel.TintColor = this.OtherEmpire.Color;
		}
		if (this.AgeTransform.AgeTooltip != null)
		{
			if (this.OtherEmpire != null)
			{
				this.AgeTransform.AgeTooltip.Content = "%TradeRoutesPrimaryIncomeDescription";
			}
			else
			{
				this.AgeTransform.AgeTooltip.Content = "%TradeRoutesSecondaryIncomeDescription";
			}
		}
		// Must follow the assignments above, since both helpers read PlayerEmpire and OtherEmpire.
		this.ShowTradeRoutesIncome(guiTradeRoutesToOtherEmpire);
		this.ShowAgreements();
		// Lines without another empire still show their content but are disabled.
		this.AgeTransform.Enable = (this.OtherEmpire != null);
	}

	public void UnsetContent()
	{
		// Clears only OtherEmpire; counts, labels and the client reference remain.
		this.OtherEmpire = null;
	}

	private void OnToggleLineCB(GameObject gameObject)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnToggleEmpireLine", this);
		}
	}

	private void ShowTradeRoutesIncome(List<GuiTradeRoute> guiTradeRoutesWithOtherEmpire)
	{
		// With no other empire or no route list, the enumerator shows income from every
		// intermediate route of the player's empire.
		if (this.OtherEmpire == null || guiTradeRoutesWithOtherEmpire == null)
		{
			this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = true;
			this.NoTradeRoutesLabel.AgeTransform.Visible = false;
			this.TradeRoutesIncomeEnumerator.Bind(this.PlayerEmpire);
			this.TradeRoutesIncomeEnumerator.ShowAllIntermediateTradeRoutesIncome();
		}
		else if (guiTradeRoutesWithOtherEmpire.Count == 0)
		{
			// An empty list for a real empire hides the income enumerator and shows the no-routes
			// label instead.
			this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = false;
			this.NoTradeRoutesLabel.AgeTransform.Visible = true;
		}
		else
		{
			this.TradeRoutesIncomeEnumerator.AgeTransform.Visible = true;
			this.NoTradeRoutesLabel.AgeTransform.Visible = false;
			this.TradeRoutesIncomeEnumerator.Bind(this.PlayerEmpire);
			this.TradeRoutesIncomeEnumerator.ShowOtherEmpireTradeRoutesIncome(guiTradeRoutesWithOtherEmpire);
		}
	}

	private void ShowAgreements()
	{
		if (this.OtherEmpire == null)
		{
			this.CooperationAgreementLabel.Text = "-";
		}
		else
		{
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			global::Cyrotor.Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
			this.CooperationAgreementLabel.Text = string.Empty;
			// Each active agreement adds one to the count even if no GUI element is found for it,
			// so the count does not depend on the label text.
			this.AgreementsCount = 0;
			DepartmentOfForeignAffairs departmentOfForeignAffairs = this.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.OtherEmpire);
			if (diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.CommercialAgreement))
			{
				GuiElement guiElement;
				if (guiPanelHelper.TryGetGuiElement("TradeRoute" + DiplomaticAbilityDefinition.CommercialAgreement, out guiElement))
				{
					this.CooperationAgreementLabel.Text += AgeLocalizer.Instance.LocalizeString(guiElement.Title);
				}
				this.AgreementsCount++;
			}
			if (diplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.ResearchAgreement))
			{
				GuiElement guiElement;
				if (guiPanelHelper.TryGetGuiElement("TradeRoute" + DiplomaticAbilityDefinition.ResearchAgreement, out guiElement))
				{
					// A comma is added only when the commercial agreement text was written first.
					if (!string.IsNullOrEmpty(this.CooperationAgreementLabel.Text))
					{
						this.CooperationAgreementLabel.Text += ", ";
					}
					this.CooperationAgreementLabel.Text += AgeLocalizer.Instance.LocalizeString(guiElement.Title);
				}
				this.AgreementsCount++;
			}
			// A dash stands in when neither agreement is active.
			if (this.AgreementsCount == 0)
			{
				this.CooperationAgreementLabel.Text = "-";
			}
		}
	}
}
