/*
 * Lists the technologies one empire can steal from a target empire, lets the player pick one, and
 * forwards picks to a selection client. OnShow takes the target empire, the client and the era
 * range; Bind supplies the stealing empire; RefreshContent then rebuilds the table rows through a
 * delegate created in OnLoadGame, re-sorts them and re-syncs the toggles. The panel is also the
 * table's child comparer, and clicks on the name and era headers re-sort the rows. The selected
 * technology is kept in the static TechnologyLine.CurrentTechnology, which keyboard navigation,
 * clicks and the radio-style toggle sync all read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TechnologyListPanel : GuiPanel, IComparer<AgeTransform>
{
	public Empire Empire { get; private set; }
	public Empire TargetEmpire { get; private set; }
	public int EraMaxLimit { get; set; }
	public int EraMinLimit { get; set; }

	/// <summary>
	/// Changing the flag while the panel is shown rebuilds the table at once; while hidden it only
	/// takes effect at the next refresh.
	/// </summary>
	public bool ReadOnly {
		get { return readOnly; }
		set {
			readOnly = value;
			if (IsVisible) {
				RefreshContent();
			}
		}
	}

    public const string LastSortString = "ZZZZZZZ";
    public AgeTransform Background;
	public Transform TechnologyLinePrefab;
	public AgeTransform TechnologiesTable;
	public AgeControlScrollView TechnologiesScrollView;
	public AgeControlButton NameHeader;
	public AgeControlButton EraHeader;

	GameObject selectionClient;
	bool readOnly;
	GameObject lastSortingHeader;
	IPlayerControllerRepositoryService playerControllerRepository;
	AgeTransform.RefreshTableItem<DepartmentOfScience.ConstructibleElement> refreshTechnologyLineDelegate;
	bool descendingSorting = true;

	public delegate int CompareLine(TechnologyLine l, TechnologyLine r);


	public void Bind(Empire empire)
	{
		this.Empire = empire;
	}

	/// <summary>
	/// Orders table rows for TechnologiesTable.Sort, which uses this panel as its comparer (set in
	/// OnLoad). Rows without a TechnologyLine or not visible come first, and two such rows tie.
	/// Visible rows compare by their Comparable. With descendingSorting true, strings keep their
	/// natural order ("A" vs "B" gives -1, so "A" comes first); non-string values are negated. When
	/// descendingSorting is false, both cases are negated again.
	/// </summary>
	public int Compare(AgeTransform x, AgeTransform y)
	{
		TechnologyLine l = x.GetComponent<TechnologyLine>();
		TechnologyLine r = y.GetComponent<TechnologyLine>();
		if ((l == null && r == null) || (!x.Visible && !y.Visible))
		{
			return 0;
		}
		if (l == null || !x.Visible)
		{
			return -1;
		}
		if (r == null || !y.Visible)
		{
			return 1;
		}
		int multiplicator = 1;
		if(!(l.Comparable is string))
		{
			multiplicator = -1;
		}
		if (this.descendingSorting)
		{
			return multiplicator * l.Comparable.CompareTo(r.Comparable);
		}
		return multiplicator * -1 * l.Comparable.CompareTo(r.Comparable);
	}

	/// <summary>
	/// Sets each row's toggle on only if its technology is the static current one, so at most the
	/// matching row shows as selected. Every child of the table is expected to carry a
	/// TechnologyLine.
	/// </summary>
	public void EnforceRadio()
	{
		for (int i = 0; i < TechnologiesTable.GetChildren().Count; i++)
		{
			TechnologyLine tl = TechnologiesTable.GetChildren()[i].GetComponent<TechnologyLine>();
			tl.SelectionToggle.State = (tl.Technology == TechnologyLine.CurrentTechnology);
		}
	}
	/// <summary>
	/// Moves the selection one row down and clamps at the last row. With no current technology it
	/// picks the first row. If the current technology has no row, IndexOf gives -1, so the index
	/// becomes 0. The switch is sent to the row itself through "OnSwitchLine" and then scrolled
	/// into view; nothing is sent if the row is already current. Always reports the request as
	/// handled.
	/// </summary>
	public override bool HandleDownRequest()
	{
		List<TechnologyLine> technologyLines = TechnologiesTable.GetChildren<TechnologyLine>(true);
		if (technologyLines.Count > 0)
		{
			TechnologyLine nextLine = null;
			if (TechnologyLine.CurrentTechnology == null)
			{
				nextLine = technologyLines[0];
			}
			else
			{
				int index = (technologyLines.IndexOf(FindTechnologyLineOfTechnology(TechnologyLine.CurrentTechnology)) + 1);
				if (index > technologyLines.Count - 1)
				{
					index = technologyLines.Count -1;
				}
				nextLine = technologyLines[index];
			}
			if(nextLine.Technology != TechnologyLine.CurrentTechnology)
			{
				nextLine.SendMessage("OnSwitchLine", nextLine.SelectionToggle.gameObject);
				TechnologiesScrollView.EnsureChildIsVerticallyVisible(nextLine.AgeTransform);
			}
		}
		return true;
	}
	/// <summary>
	/// Mirror of HandleDownRequest that moves up and clamps at row 0. A technology with no row
	/// gives -1 - 1 = -2, which is clamped to 0.
	/// </summary>
	public override bool HandleUpRequest()
	{
		List<TechnologyLine> technologyLines = TechnologiesTable.GetChildren<TechnologyLine>(true);
		if (technologyLines.Count > 0)
		{
			TechnologyLine nextLine = null;
			if (TechnologyLine.CurrentTechnology == null)
			{
				nextLine = technologyLines[0];
			}
			else
			{
				int index = (technologyLines.IndexOf(FindTechnologyLineOfTechnology(TechnologyLine.CurrentTechnology)) - 1);
				if (index < 0)
				{
					index = 0;
				}
				nextLine = technologyLines[index];
			}
			if (nextLine.Technology != TechnologyLine.CurrentTechnology)
			{
				nextLine.SendMessage("OnSwitchLine", nextLine.SelectionToggle.gameObject);
                TechnologiesScrollView.EnsureChildIsVerticallyVisible(nextLine.AgeTransform);
            }
		}
		return true;
	}
	/// <summary>
	/// The radio sync runs only when something is selected, so a cleared selection leaves the
	/// toggles as they are.
	/// </summary>
	public void OnDoubleClickLine()
	{
		if (TechnologyLine.CurrentTechnology != null)
		{
			this.EnforceRadio();
		}
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnDoubleClickTechnologyLine");
		}
	}
	public void OnToggleLine()
	{
		if (TechnologyLine.CurrentTechnology != null)
		{
			this.EnforceRadio();
		}
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnToggleTechnologyLine");
		}
	}
	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.Empire = null;
		}
	}
	/// <summary>
	/// Does nothing until both the stealing empire (Bind) and the target (OnShow) are set. The
	/// steps go in order: fill the stealable list for the era range, size the table to that count,
	/// fill each row through the delegate, re-sort by the last header, then sync the toggles.
	/// Sorting must follow the fill, because it reads the row labels.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Empire != null && this.TargetEmpire != null)
		{
			List<DepartmentOfScience.ConstructibleElement> technologies = new List<DepartmentOfScience.ConstructibleElement>();
			DepartmentOfScience.FillStealableTechnology(Empire, TargetEmpire, EraMinLimit, EraMaxLimit, ref technologies);
			this.TechnologiesTable.ReserveChildren(technologies.Count, this.TechnologyLinePrefab, "TechnologyLine");
			this.TechnologiesTable.RefreshChildrenIList<DepartmentOfScience.ConstructibleElement>(technologies, this.refreshTechnologyLineDelegate, true, true);
			this.SortTableBy(this.lastSortingHeader);
			this.EnforceRadio();
		}
		
	}

    /// <summary>
    /// The headers call ChangeSortMethod on this object by name, passing themselves as the sender.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.NameHeader.OnActivateMethod = "ChangeSortMethod";
        this.NameHeader.OnActivateObject = base.gameObject;
        this.EraHeader.OnActivateMethod = "ChangeSortMethod";
        this.EraHeader.OnActivateObject = base.gameObject;
        this.TechnologiesTable.ChildrenComparer = this;
    }

	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Smells", "AvoidLongMethodsRule", Justification="It's a coroutine: you can't easily split it.")]
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
        this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// Until this delegate exists, RefreshContent cannot fill rows, so a refresh is only
		// meaningful after the game has loaded.
		this.refreshTechnologyLineDelegate = new AgeTransform.RefreshTableItem<DepartmentOfScience.ConstructibleElement>(this.RefreshTechnologyLine);
		// By default rows are sorted by era with descendingSorting set.
		this.lastSortingHeader = this.EraHeader.gameObject;
		this.descendingSorting = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Clears every toggle so the table does not show a stale selection when it is shown again.
		List<TechnologyLine> technologyLines = TechnologiesTable.GetChildren<TechnologyLine>(true);
		for (int i = 0; i < technologyLines.Count; i++)
		{
			technologyLines[i].SelectionToggle.State = false;
		}

		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Each showing starts with no selection and no client. Parameters are read by position: 0
		// is the target empire, 1 is the client GameObject, and 2 is a steal-technology action
		// whose EraMin and EraMax bound the list.
		TechnologyLine.CurrentTechnology = null;
		this.selectionClient = null;
		if (parameters.Length > 0)
		{
			this.TargetEmpire = (parameters[0] as Empire);
		}
		if (parameters.Length > 1)
		{
			this.selectionClient = (parameters[1] as GameObject);
		}
		if (parameters.Length > 2)
		{
			this.EraMinLimit = (parameters[2] as InfiltrationActionOnEmpire_StealTechnology).EraMin;
			this.EraMaxLimit = (parameters[2] as InfiltrationActionOnEmpire_StealTechnology).EraMax;
		}
		this.TechnologiesScrollView.ResetUp();
		yield break;
	}
	protected override void OnUnloadGame(IGame game)
	{
        this.playerControllerRepository = null;
        this.refreshTechnologyLineDelegate = null;
		this.Unbind();
		this.TechnologiesTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Clicking the active header again flips the direction; clicking the other header switches to
	/// it and resets to descendingSorting true.
	/// </summary>
	void ChangeSortMethod(GameObject sender)
	{

		if (this.lastSortingHeader == sender)
		{
			this.descendingSorting = !this.descendingSorting;
		}
		else
		{
			this.descendingSorting = true;
			this.lastSortingHeader = sender;
		}
		this.SortTableBy(sender);
	}

	/// <summary>
	/// Returns the first row bound to the technology, or null when none is.
	/// </summary>
	TechnologyLine FindTechnologyLineOfTechnology(ConstructibleElement technology)
	{
		List<TechnologyLine> allTechnologyLines = this.TechnologiesTable.GetChildren<TechnologyLine>(true);
		for (int i = 0; i < allTechnologyLines.Count; i++)
		{
			if (allTechnologyLines[i].Technology == technology)
			{
				return allTechnologyLines[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Rows are drawn for the active player's empire, not for the bound Empire.
	/// </summary>
	void RefreshTechnologyLine(AgeTransform tableitem, DepartmentOfScience.ConstructibleElement element, int index)
	{
		tableitem.StartNewMesh = true;
		TechnologyLine techLine = tableitem.GetComponent<TechnologyLine>();
		techLine.RefreshContent(element, this.GuiService.GuiPanelHelper, this, this.playerControllerRepository.ActivePlayerController.Empire as Empire);
	}


	/// <summary>
	/// Writes each row's sort key, then sorts, lays out and applies the table. With the name header
	/// the key is the localized name text; with the era header it is the era label text. Rows
	/// without a technology get an empty string. Any other sender leaves the existing keys
	/// unchanged, but the table is still re-sorted.
	/// </summary>
	void SortTableBy(GameObject sender)
	{
		List<TechnologyLine> technologyLines = this.TechnologiesTable.GetChildren<TechnologyLine>(true);
		if (sender == this.NameHeader.gameObject)
		{
			for (int i = 0; i < technologyLines.Count; i++)
			{
				if (technologyLines[i].Technology != null)
				{
					technologyLines[i].Comparable = AgeLocalizer.Instance.LocalizeString(technologyLines[i].TechnologyNameLabel.Text);
				}
				else
				{
					technologyLines[i].Comparable = string.Empty;
				}
			}
		}
		else if (sender == this.EraHeader.gameObject)
		{
			for (int i = 0; i < technologyLines.Count; i++)
			{
				if (technologyLines[i].Technology != null)
				{
					technologyLines[i].Comparable = technologyLines[i].EraLabel.Text;
				}
				else
				{
					technologyLines[i].Comparable = string.Empty;
				}
			}
		}
		this.TechnologiesTable.Sort();
		this.TechnologiesTable.ArrangeChildren();
		this.TechnologiesTable.ApplyDirtyStructure();
	}


}
