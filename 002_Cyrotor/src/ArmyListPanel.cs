/*
 * Shows the armies of one empire as sortable ArmyLine rows with a single selection shared through
 * the static ArmyLine.CurrentArmy. Bind attaches to the empire's defense agency, and any change to
 * its army collection clears the selection and rebuilds the table. RefreshContent binds a row per
 * army, applies the enabled Disable filters, sorts the rows, and sets the toggles so that only the
 * selected army's toggle is on. OnShow may preselect an army and name a GameObject that gets
 * toggle and double-click messages. The up and down requests move the selection by one row,
 * clamped to the ends of the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class ArmyListPanel : GuiPanel
{
	public Empire Empire { get; private set; }

	public bool DisableArmiesInEncounter { get; set; }

	public bool DisableCatspawedArmies { get; set; }

	public bool DisableArmiesBeingBesieged { get; set; }

	public bool DisableArmiesWithoutSlotLeft { get; set; }

	public bool DisableArmiesWithLockedHeroAssigned { get; set; }

	public bool DisableArmiesThatDoNotAcceptHeroAssignments { get; set; }

	/// <summary>
	/// Changing it refreshes at once only while visible, and otherwise the value is applied on the
	/// next refresh.
	/// </summary>
	public bool ReadOnly
	{
		get
		{
			return this.readOnly;
		}
		set
		{
			this.readOnly = value;
			if (base.IsVisible)
			{
				this.RefreshContent();
			}
		}
	}

	/// <summary>
	/// The empire and its DepartmentOfDefense must be non-null, since both are dereferenced without
	/// a check.
	/// </summary>
	public void Bind(Empire empire)
	{
		this.Empire = empire;
		this.departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
		this.departmentOfDefense.ArmiesCollectionChange += this.ArmyListPanel_ArmiesCollectionChanged;
	}

	/// <summary>
	/// Radio behavior: the only toggle left on belongs to the row whose army is CurrentArmy, and a
	/// null CurrentArmy turns every toggle off.
	/// </summary>
	public void EnforceRadio()
	{
		for (int i = 0; i < this.ArmiesTable.GetChildren().Count; i++)
		{
			ArmyLine component = this.ArmiesTable.GetChildren()[i].GetComponent<ArmyLine>();
			component.SelectionToggle.State = (component.Army == ArmyLine.CurrentArmy);
		}
	}

	/// <summary>
	/// With no selection, this moves to the first row. Otherwise it moves to index plus one,
	/// clamped to the last row: with 3 rows and the selection on index 2, 3 clamps to 2, which is
	/// the same army, so nothing is sent. A selected army with no row gives IndexOf -1, so the
	/// first row is chosen.
	/// </summary>
	public override bool HandleDownRequest()
	{
		List<ArmyLine> children = this.ArmiesTable.GetChildren<ArmyLine>(true);
		if (children.Count > 0)
		{
			ArmyLine armyLine;
			if (ArmyLine.CurrentArmy == null)
			{
				armyLine = children[0];
			}
			else
			{
				int nextLineIndex = children.IndexOf(this.FindArmyLineOfArmy(ArmyLine.CurrentArmy)) + 1;
				if (nextLineIndex > children.Count - 1)
				{
					nextLineIndex = children.Count - 1;
				}
				armyLine = children[nextLineIndex];
			}
			if (armyLine.Army != ArmyLine.CurrentArmy)
			{
				// The row is told to switch through OnSwitchLine with its toggle as argument, and
				// the scroll view then brings it into view.
				armyLine.SendMessage("OnSwitchLine", armyLine.SelectionToggle.gameObject);
				this.ArmiesScrollView.EnsureChildIsVerticallyVisible(armyLine.AgeTransform);
			}
		}
		return true;
	}

	/// <summary>
	/// Mirrors HandleDownRequest with index minus one clamped to 0. An army with no row gives -1 -
	/// 1 = -2, which clamps to the first row.
	/// </summary>
	public override bool HandleUpRequest()
	{
		List<ArmyLine> children = this.ArmiesTable.GetChildren<ArmyLine>(true);
		if (children.Count > 0)
		{
			ArmyLine armyLine;
			if (ArmyLine.CurrentArmy == null)
			{
				armyLine = children[0];
			}
			else
			{
				int previousLineIndex = children.IndexOf(this.FindArmyLineOfArmy(ArmyLine.CurrentArmy)) - 1;
				if (previousLineIndex < 0)
				{
					previousLineIndex = 0;
				}
				armyLine = children[previousLineIndex];
			}
			if (armyLine.Army != ArmyLine.CurrentArmy)
			{
				armyLine.SendMessage("OnSwitchLine", armyLine.SelectionToggle.gameObject);
				this.ArmiesScrollView.EnsureChildIsVerticallyVisible(armyLine.AgeTransform);
			}
		}
		return true;
	}

	/// <summary>
	/// The toggles are re-synced before the selection client is told, so it sees a consistent
	/// selection.
	/// </summary>
	public void OnDoubleClickLine()
	{
		if (ArmyLine.CurrentArmy != null)
		{
			this.EnforceRadio();
		}
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnDoubleClickArmyLine");
		}
	}

	public void OnToggleLine()
	{
		if (ArmyLine.CurrentArmy != null)
		{
			this.EnforceRadio();
		}
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnToggleArmyLine");
		}
	}

	/// <summary>
	/// Does nothing when no empire is bound, so repeated calls are harmless.
	/// </summary>
	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.departmentOfDefense.ArmiesCollectionChange -= this.ArmyListPanel_ArmiesCollectionChanged;
			this.departmentOfDefense = null;
			this.Empire = null;
		}
	}

	/// <summary>
	/// Each refresh sizes the table to the current armies, binds each row, sorts when a
	/// SortedLinesTable component is present, and re-applies the radio state.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Empire != null)
		{
			ReadOnlyCollection<Army> armies = this.departmentOfDefense.Armies;
			this.ArmiesTable.ReserveChildren(armies.Count, this.ArmyLinePrefab, "ArmyLine");
			this.ArmiesTable.RefreshChildrenIList(armies, this.refreshArmyLineDelegate, true, true);
			SortedLinesTable sortedLinesTable = this.ArmiesTable.GetComponent<SortedLinesTable>();
			if (sortedLinesTable != null)
			{
				sortedLinesTable.SortLines();
			}
			this.EnforceRadio();
		}
		if (this.Empire == null)
		{
			return;
		}
		float maximumNumberOfColossi = this.Empire.GetPropertyValue(SimulationProperties.MaximumNumberOfColossi);
		float numberOfColossi = this.Empire.GetPropertyValue(SimulationProperties.NumberOfColossi);
		if (this.ColossusCap != null)
		{
			// Shown as count over cap, for example 2 colossi with a cap of 4 gives "2/4".
			this.ColossusCap.Text = numberOfColossi.ToString() + "/" + maximumNumberOfColossi.ToString();
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		// The colossus counter is shown only when the content service exists and reports that
		// content as shared.
		if (service != null && service.IsShared(DownloadableContent9.ReadOnlyName))
		{
			this.ColossusCapGroup.Visible = true;
		}
		else
		{
			this.ColossusCapGroup.Visible = false;
		}
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.refreshArmyLineDelegate = new AgeTransform.RefreshTableItem<Army>(this.RefreshArmyLine);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Every row is deselected and unbound on hide, and the static CityLine selection is reset
		// as well.
		List<ArmyLine> armyLines = this.ArmiesTable.GetChildren<ArmyLine>(true);
		for (int i = 0; i < armyLines.Count; i++)
		{
			armyLines[i].SelectionToggle.State = false;
			armyLines[i].Unbind();
		}
		CityLine.CurrentCity = null;
		this.SortsContainer.UnsetContent();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		ArmyLine.CurrentArmy = null;
		this.selectionClient = null;
		// parameters[0] is the army to preselect and parameters[1] the GameObject that receives
		// selection messages. Either is null when it is missing or of another type.
		if (parameters.Length > 0)
		{
			ArmyLine.CurrentArmy = (parameters[0] as Army);
			if (parameters.Length > 1)
			{
				this.selectionClient = (parameters[1] as GameObject);
			}
		}
		this.SortsContainer.SetContent(this.ArmyLinePrefab, "ArmyList", null);
		yield break;
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.refreshArmyLineDelegate = null;
		this.Unbind();
		this.ArmiesTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private ArmyLine FindArmyLineOfArmy(Army army)
	{
		List<ArmyLine> children = this.ArmiesTable.GetChildren<ArmyLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].Army == army)
			{
				return children[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The row is bound and refreshed first. Each enabled Disable flag then runs its check on the
	/// refreshed row.
	/// </summary>
	private void RefreshArmyLine(AgeTransform tableitem, Army army, int index)
	{
		tableitem.StartNewMesh = true;
		ArmyLine armyLine = tableitem.GetComponent<ArmyLine>();
		armyLine.Bind(army, this, this.Empire);
		armyLine.ReadOnly = this.ReadOnly;
		armyLine.RefreshContent();
		if (this.DisableCatspawedArmies)
		{
			armyLine.DisableIfHasCatspaw();
		}
		if (this.DisableArmiesWithoutSlotLeft)
		{
			armyLine.DisableIfNoSlotLeft();
		}
		if (this.DisableArmiesWithLockedHeroAssigned)
		{
			armyLine.DisableIfLockedHeroAssigned();
		}
		if (this.DisableArmiesThatDoNotAcceptHeroAssignments)
		{
			armyLine.DisableIfDoesNotAcceptHeroAssignments();
		}
		if (this.DisableArmiesInEncounter)
		{
			armyLine.DisableIfGarrisonIsInEncounter();
		}
		if (this.DisableArmiesBeingBesieged)
		{
			armyLine.DisableIfArmyisBeingBesieged();
		}
	}

	/// <summary>
	/// The selection is cleared because the selected army may have left the collection. The table
	/// is rebuilt even while hidden.
	/// </summary>
	private void ArmyListPanel_ArmiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ArmyLine.CurrentArmy = null;
		this.RefreshContent();
	}

	public AgeTransform Background;

	public AgeTransform TitleGroup;

	public AgeTransform ColossusCapGroup;

	public AgePrimitiveLabel ColossusCap;

	public Transform ArmyLinePrefab;

	public AgeTransform ArmiesTable;

	public AgeControlScrollView ArmiesScrollView;

	public SortButtonsContainer SortsContainer;

	public const string LastSortString = "ZZZZZZZ";

	private GameObject selectionClient;

	private bool readOnly;

	private DepartmentOfDefense departmentOfDefense;

	private AgeTransform.RefreshTableItem<Army> refreshArmyLineDelegate;

	public delegate int CompareLine(ArmyLine l, ArmyLine r);
}
