/*
 * Shows the diplomatic term options of one category inside the term options panel and forwards
 * pointer events on its rows to a selection client. Setting Category picks the row prefab and sets
 * up the sort buttons. SetDiplomaticTerms keeps the terms of that category, and RefreshContent
 * rebuilds the rows from them through a delegate created in OnLoad, then sorts them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

public class TermOptionsListPanel : CategorySubPanel
{
	/// <summary>
	/// Clears the previous category's sort buttons and prefab before applying the new value.
	/// "Resource" and "Booster" use the quantified row prefab and every other category uses the
	/// plain one. An empty value leaves no prefab set.
	/// </summary>
	public override StaticString Category {
		get {
			return category;
		}
		set {
			if (!StaticString.IsNullOrEmpty(category))
			{
				category = StaticString.Empty;
				this.SortsContainer.UnsetContent();
				prefabToUse = null;
			}
			category = value;
			if (!StaticString.IsNullOrEmpty(category))
			{
				if(this.Category == "Resource" || this.Category == "Booster")
				{
					prefabToUse = QuantifiedTermOptionLinePrefab;
				}
				else
				{
					prefabToUse = TermOptionLinePrefab;
				}
				this.SortsContainer.SetContent(this.prefabToUse, "Negotiation", null);
			}
		}
	}
	private Empire EmpireWithProvides { get; set; }

	public Transform TermOptionLinePrefab;
	public Transform QuantifiedTermOptionLinePrefab;
	public SortButtonsContainer SortsContainer;
	public AgeTransform TermOptionsTable;
	public AgeControlScrollView ScrollView;
	
	List<GuiDiplomaticTerm> guiDiplomaticTerms;
	Transform prefabToUse;
	AgeTransform.RefreshTableItem<GuiDiplomaticTerm> refreshTermOptionLineDelegate;
	

	/// <summary>
	/// Stores the providing empire and refreshes at once if the panel is showing.
	/// </summary>
	public void Bind(Empire empire)
	{
		EmpireWithProvides = empire;
		if (this.IsVisible)
		{
			this.RefreshContent();
		}
	}
	public void Unbind()
	{
		this.UnbindTermOptionLines();
		this.guiDiplomaticTerms = null;
		this.EmpireWithProvides = null;
	}
	/// <summary>
	/// Keeps only the terms whose definition category equals this panel's Category, so the same
	/// full list can be handed to every sub-panel.
	/// </summary>
	public void SetDiplomaticTerms(List<GuiDiplomaticTerm> guiDiplomaticTermOptions)
	{
		this.guiDiplomaticTerms = (from guiTerm in guiDiplomaticTermOptions where guiTerm.Term.Definition.Category == Category select guiTerm).ToList<GuiDiplomaticTerm>();
	}
	/// <summary>
	/// Expects SetDiplomaticTerms to have run first. Returns with a warning when hidden. Existing
	/// rows are unbound and destroyed and the height is reset before new rows are reserved, so no
	/// stale row or size carries over. Rows are then filled, sorted by the SortedLinesTable
	/// component, and the scroll view is recomputed for the new content.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (!base.IsVisible)
		{
			Cyrotor.Diagnostics.LogWarning("Should not happen.");
			return;
		}
		this.UnbindTermOptionLines();
		this.TermOptionsTable.DestroyAllChildren();
		this.TermOptionsTable.Height = 0f;

		this.TermOptionsTable.ReserveChildren(this.guiDiplomaticTerms.Count, this.prefabToUse, "TermOption");
		this.TermOptionsTable.RefreshChildrenIList<GuiDiplomaticTerm>(this.guiDiplomaticTerms, this.refreshTermOptionLineDelegate, true, false);
		this.TermOptionsTable.GetComponent<SortedLinesTable>().SortLines();
		this.ScrollView.OnPositionRecomputed();
	}
	/// <summary>
	/// These three handlers forward only while visible, with a client and a row present.
	/// </summary>
	public void OnClickTermOptionLine(TermOptionLine termOptionLine)
	{
		if (base.IsVisible && this.selectionClient != null && termOptionLine != null)
		{
			this.selectionClient.SendMessage("OnClickTermOptionLine", termOptionLine);
		}
	}
	public void OnEnterTermOptionLine(TermOptionLine termOptionLine)
	{
		if (base.IsVisible && this.selectionClient != null && termOptionLine != null)
		{
			this.selectionClient.SendMessage("OnEnterTermOptionLine", termOptionLine);
		}
	}
	public void OnLeaveTermOptionLine(TermOptionLine termOptionLine)
	{
		if (base.IsVisible && this.selectionClient != null && termOptionLine != null)
		{
			this.selectionClient.SendMessage("OnLeaveTermOptionLine", termOptionLine);
		}
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification = "It's a coroutine.")]
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshTermOptionLineDelegate = new AgeTransform.RefreshTableItem<GuiDiplomaticTerm>(this.RefreshTermOptionLine);
		yield break;
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification = "It's a coroutine.")]
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		yield break;
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification = "It's a coroutine.")]
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}
	protected override void OnUnload()
	{
		this.refreshTermOptionLineDelegate = null;
		base.OnUnload();
	}

	/// <summary>
	/// Binds the row to its term with this panel as owner so the row can report back, then redraws
	/// it. A child without a TermOptionLine is logged and skipped.
	/// </summary>
	private void RefreshTermOptionLine(AgeTransform tableitem, GuiDiplomaticTerm guiDiplomaticTerm, int index)
	{
		TermOptionLine l = tableitem.GetComponent<TermOptionLine>();
		if (l == null)
		{
			Diagnostics.LogError("In the TermOptionsListPanel {0}, trying to refresh a table item that is not a TermOptionLine", new object[]
			{
				this.Category
			});
			return;
		}
		l.Bind(guiDiplomaticTerm, this);
		l.RefreshContent();
	}
	private void UnbindTermOptionLines()
	{
		for (int i = 0; i < TermOptionsTable.GetChildren().Count; i++)
		{
			TermOptionLine line = TermOptionsTable.GetChildren()[i].GetComponent<TermOptionLine>();
			line.Unbind();
		}
	}
}
