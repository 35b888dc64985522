/*
 * Hosts the negotiation view of the terms one empire can offer another in a diplomatic contract,
 * with one filter toggle and one TermOptionsListPanel per term category. Bind stores the contract
 * and the two empires, builds the category list and creates the toggles and sub-panels.
 * RefreshContent collects every available term from the foreign-affairs database and hands the
 * full list to each sub-panel, which keeps its own category. Row events from the sub-panels come
 * back here and are forwarded to the selection client set in OnShow.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Framework.Networking;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class TermOptionsPanel : GuiPanel
{
	public System.Collections.Generic.List<GuiDiplomaticTerm> AvailableGuiDiplomaticTerms { get; private set; }
	private DiplomaticContract DiplomaticContract { get; set; }
	public FilterTogglesContainer FiltersContainer;
	public FilteredSubPanelsContainer SubPanelsContainer;
	private Empire EmpireWhichProvides { get; set; }
	private Empire EmpireWhichReceives { get; set; }
	/// <summary>
	/// True when the providing empire is not the active player's empire.
	/// </summary>
	public bool IsOtherEmpire
	{
		get
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
			return this.EmpireWhichProvides != playerControllerRepositoryService.ActivePlayerController.Empire;
		}
	}

	List<StaticString> termCategories;
	GameObject selectionClient;

	/// <summary>
	/// termCategories is created in OnLoadGame, so this needs a loaded game. Categories, toggles
	/// and sub-panels are built in the same order from one list. NeedRefresh defers filling the
	/// terms to the refresh loop enabled in OnLoad.
	/// </summary>
	public void Bind(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		this.DiplomaticContract = diplomaticContract;
		EmpireWhichProvides = empireWhichProvides;
		EmpireWhichReceives = empireWhichReceives;
		this.BuildTermCategoriesList();
		FiltersContainer.ShowLabels = false;
		FiltersContainer.SetContent(termCategories, "Negotiation", base.gameObject);
		this.SubPanelsContainer.SetContent(this.termCategories, base.gameObject);
		for (int i = 0; i < this.SubPanelsContainer.SubPanels.Count; i++)
		{
			TermOptionsListPanel subpanel = this.SubPanelsContainer.SubPanels[i] as TermOptionsListPanel;
			if (subpanel != null)
			{
				subpanel.Bind(this.EmpireWhichProvides);
			}
		}
		this.NeedRefresh = true;
	}
	/// <summary>
	/// The category is deselected before the sub-panels are unbound and the containers are emptied.
	/// </summary>
	public void Unbind()
	{
		this.FiltersContainer.SelectCategory(null);
		if (this.SubPanelsContainer.SubPanels != null)
		{
			for (int i = 0; i < this.SubPanelsContainer.SubPanels.Count; i++)
			{
				TermOptionsListPanel subpanel = this.SubPanelsContainer.SubPanels[i] as TermOptionsListPanel;
				if (subpanel != null)
				{
					subpanel.Unbind();
				}
			}
		}
		this.SubPanelsContainer.UnsetContent();
		this.FiltersContainer.UnsetContent();
		this.EmpireWhichReceives = null;
		this.EmpireWhichProvides = null;
		this.DiplomaticContract = null;
	}
	/// <summary>
	/// Every sub-panel receives the new terms, but only visible ones redraw now; hidden ones redraw
	/// from them when shown. If no category is selected yet, the first one (Treaty) is chosen.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		this.BuildAvailableDiplomaticTermsList();
		for (int i = 0; i < this.SubPanelsContainer.SubPanels.Count; i++)
		{
			TermOptionsListPanel subpanel = this.SubPanelsContainer.SubPanels[i] as TermOptionsListPanel;
			if (subpanel != null)
			{
				subpanel.SetDiplomaticTerms(this.AvailableGuiDiplomaticTerms);
				if (subpanel.IsVisible)
				{
					subpanel.RefreshContent();
				}
			}
		}
		if (StaticString.IsNullOrEmpty(this.FiltersContainer.SelectedCategory) && this.termCategories.Count > 0)
		{
			this.FiltersContainer.SelectCategory(this.termCategories[0]);
		}
	}
	public void OnClickTermOptionLine(TermOptionLine termOptionLine)
	{
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnClickTermOptionLine", termOptionLine);
		}
	}
	public void OnEnterTermOptionLine(TermOptionLine termOptionLine)
	{
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnEnterTermOptionLine", termOptionLine);
		}
	}
	public void OnLeaveTermOptionLine(TermOptionLine termOptionLine)
	{
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnLeaveTermOptionLine", termOptionLine);
		}
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification = "It's a coroutine.")]
	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Parameter 0, when present, is the client that receives the row events.
		yield return base.OnShow(parameters);
		if (parameters.Length > 0)
		{
			this.selectionClient = (parameters[0] as GameObject);
		}
		yield break;
	}

    [SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification="It's a coroutine.")]
	protected override IEnumerator OnHide(bool instant)
	{
		// Hiding cancels any pending refresh and drops the client and the category selection.
		this.NeedRefresh = false;
		this.selectionClient = null;
		this.FiltersContainer.SelectCategory(null);
		yield return base.OnHide(instant);
		yield break;
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification="It's a coroutine.")]
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.termCategories = new List<StaticString>();
		yield break;
    }
	protected override void OnUnloadGame(IGame game)
	{
		this.AvailableGuiDiplomaticTerms.Clear();
		this.termCategories = null;
		base.OnUnloadGame(game);
	}
	[SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification="It's a coroutine.")]
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		this.AvailableGuiDiplomaticTerms = new List<GuiDiplomaticTerm>();
		yield break;
    }

	protected override void OnUnload()
	{
		this.AvailableGuiDiplomaticTerms = null;
		base.OnUnload();
	}

	/// <summary>
	/// Categories are rebuilt each time in a fixed order. Fortress is added only when the
	/// downloadable content service exists and reports that content as shared, so the list has 5 or
	/// 6 entries.
	/// </summary>
	private void BuildTermCategoriesList()
	{
		this.termCategories.Clear();
		this.termCategories.Add(new StaticString("Treaty"));
		this.termCategories.Add(new StaticString("Resource"));
		this.termCategories.Add(new StaticString("Booster"));
		this.termCategories.Add(new StaticString("City"));
		IDownloadableContentService downloadableContentService =	Services.GetService<IDownloadableContentService>();
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName))
		{
			this.termCategories.Add(new StaticString("Fortress"));
		}
		this.termCategories.Add(new StaticString("Technology"));
	}
	/// <summary>
	/// Clears the previous terms first. Each database entry that is a DiplomaticTermDefinition
	/// appends its terms for the contract and the two empires to one shared list, and any other
	/// entry is skipped. A missing database gives an empty list. Each term is then wrapped for
	/// display.
	/// </summary>
	private void BuildAvailableDiplomaticTermsList()
	{
		this.AvailableGuiDiplomaticTerms.Clear();
		List<DiplomaticTerm> diplomaticTerms = new List<DiplomaticTerm>();
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		if (database != null)
		{
			foreach (DepartmentOfForeignAffairs.ConstructibleElement constructibleElement in database.GetValues())
			{
				DiplomaticTermDefinition termDefinition = constructibleElement as DiplomaticTermDefinition;
				if (termDefinition != null)
				{
					DepartmentOfForeignAffairs.GetDiplomaticTerms(termDefinition, this.DiplomaticContract, EmpireWhichProvides, EmpireWhichReceives, ref diplomaticTerms);
				}
			}
		}
		for (int i = 0; i < diplomaticTerms.Count; i++)
		{
			GuiDiplomaticTerm item = new GuiDiplomaticTerm(diplomaticTerms[i]);
			this.AvailableGuiDiplomaticTerms.Add(item);
		}
	}
}
