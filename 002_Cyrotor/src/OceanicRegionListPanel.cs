/*
 * Lists every ocean region where the bound empire holds an occupied fortress, one line per region,
 * in a scrollable sorted table. Bind hooks the empire's refresh event and its interior agency's
 * occupied-fortress change event. Those events either rebuild the table directly or flag a refresh
 * and notify the refresh client. RefreshContent first rebuilds the region list from the occupied
 * fortresses, then fills, lays out and sorts the rows. OnShow can preselect a region and supply a
 * selection client that each row receives when it is bound. OnHide unbinds every row and clears
 * the shared current-region selection.
 */
using Cyrotor;
using Cyrotor.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class OceanicRegionListPanel : GuiPanel
{
	public delegate int CompareLine(OceanicRegionLine l, OceanicRegionLine r);

	public const string LastSortString = "ZZZZZZZ";

	public AgeTransform Background;

	public AgeTransform TitleGroup;

	public Transform OceanicRegionLinePrefab;

	public AgeTransform OceanicRegionsTable;

	public AgeControlScrollView OceanicRegionsScrollView;

	public SortButtonsContainer SortsContainer;

	private GameObject selectionClient;

	private DepartmentOfTheInterior departmentOfTheInterior;

	private bool readOnly;

	private AgeTransform.RefreshTableItem<Region> refreshOceanicRegionLineDelegate;

	private Dictionary<Region, Fortress> regionsByFortresses;

	public Empire Empire
	{
		get;
		private set;
	}

	public ReadOnlyCollection<Region> FilteredOceanicRegions
	{
		get;
		set;
	}

	public bool ReadOnly
	{
		get
		{
			return this.readOnly;
		}
		set
		{
			this.readOnly = value;
			// Rebuilds at once only while shown; a hidden panel picks up the new flag on its next
			// refresh.
			if (base.IsVisible)
			{
				this.RefreshContent();
			}
		}
	}

	public GameObject RefreshClient
	{
		get;
		set;
	}

	/// <summary>
	/// Bind must come before RefreshContent does anything, because RefreshContent returns early
	/// while Empire is null.
	/// </summary>
	public void Bind(Empire empire, GameObject refreshClient)
	{
		this.Empire = empire;
		// Cached so Unbind can detach the same handler from the same agency later.
		this.departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		this.departmentOfTheInterior.OccupiedFortressesCollectionChanged += new CollectionChangeEventHandler(this.OceanicRegionListPanel_OccupiedFortressesCollectionChanged);
		this.RefreshClient = refreshClient;
		this.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Keeps fortress toggles acting as a radio group across all rows. Only the fortress equal to
	/// FortressLine.CurrentFortress stays checked, and every other toggle in every row's nested
	/// fortress table is cleared.
	/// </summary>
	public void EnforceRadio()
	{
		for (int i = 0; i < this.OceanicRegionsTable.GetChildren().Count; i++)
		{
			OceanicRegionLine oceanicRegionLine = this.OceanicRegionsTable.GetChildren()[i].GetComponent<OceanicRegionLine>();
			for (int j = 0; j < oceanicRegionLine.FortressesTable.GetChildren().Count; j++)
			{
				FortressLine fortressLine = oceanicRegionLine.FortressesTable.GetChildren()[j].GetComponent<FortressLine>();
				fortressLine.SelectionToggle.State = (fortressLine.Fortress == FortressLine.CurrentFortress);
			}
		}
	}

	/// <summary>
	/// Does nothing if the panel was never bound, so calling it twice is harmless.
	/// </summary>
	public void Unbind()
	{
		if (this.Empire != null)
		{
			this.departmentOfTheInterior.OccupiedFortressesCollectionChanged -= new CollectionChangeEventHandler(this.OceanicRegionListPanel_OccupiedFortressesCollectionChanged);
			this.departmentOfTheInterior = null;
			this.FilteredOceanicRegions = null;
			this.Empire = null;
		}
	}

	/// <summary>
	/// Order matters here. The region list is rebuilt first, then rows are reserved for that count,
	/// each row is bound through RefreshOceanicRegionLine, and only then are rows arranged and
	/// sorted.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Empire == null)
		{
			return;
		}
		this.UpdateListOfOccupiedOceanicRegions();
		if (this.FilteredOceanicRegions != null)
		{
			// The height is reset before children are reserved, so the table is measured again
			// from the new rows rather than growing from its previous size.
			this.OceanicRegionsTable.Height = 0f;
			this.OceanicRegionsTable.ReserveChildren(this.FilteredOceanicRegions.Count, this.OceanicRegionLinePrefab, "OceanicRegionLine");
			this.OceanicRegionsTable.RefreshChildrenIList(this.FilteredOceanicRegions, this.refreshOceanicRegionLineDelegate, true, false);
			this.OceanicRegionsTable.ArrangeChildren();
			// Sorting is optional and applies only when the table carries a SortedLinesTable
			// component.
			SortedLinesTable sortedLinesTable = this.OceanicRegionsTable.GetComponent<SortedLinesTable>();
			if (sortedLinesTable != null)
			{
				sortedLinesTable.SortLines();
			}
		}
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		// The true argument is passed through to GetChildren so the row search also takes in rows
		// it would otherwise skip, and each of them gets unbound here.
		List<OceanicRegionLine> oceanicRegionLines = this.OceanicRegionsTable.GetChildren<OceanicRegionLine>(true);
		for (int i = 0; i < oceanicRegionLines.Count; i++)
		{
			oceanicRegionLines[i].SelectionToggle.State = false;
			oceanicRegionLines[i].Unbind();
		}
		// The static selection is shared with the rows, so it is cleared here rather than left
		// pointing at a region from a closed panel.
		OceanicRegionLine.CurrentOceanicRegion = null;
		this.FilteredOceanicRegions = null;
		this.SortsContainer.UnsetContent();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override System.Collections.IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Created here and released in OnUnload. Outside that window
		// UpdateListOfOccupiedOceanicRegions returns early and leaves FilteredOceanicRegions as it
		// was.
		this.regionsByFortresses = new Dictionary<Region, Fortress>();
		yield break;
	}

	protected override System.Collections.IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.refreshOceanicRegionLineDelegate = new AgeTransform.RefreshTableItem<Region>(this.RefreshOceanicRegionLine);
		yield break;
	}

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		OceanicRegionLine.CurrentOceanicRegion = null;
		this.selectionClient = null;
		// parameters[0] is the region to preselect and parameters[1] is the selection client. A
		// missing or wrongly typed entry leaves the value null.
		if (parameters.Length > 0)
		{
			OceanicRegionLine.CurrentOceanicRegion = (parameters[0] as Region);
			if (parameters.Length > 1)
			{
				this.selectionClient = (parameters[1] as GameObject);
			}
		}
		this.SortsContainer.SetContent(this.OceanicRegionLinePrefab, "OceanicRegionLine", null);
		yield break;
	}

	protected override void OnUnload()
	{
		this.regionsByFortresses.Clear();
		this.regionsByFortresses = null;
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.OceanicRegionsTable.DestroyAllChildren();
		this.refreshOceanicRegionLineDelegate = null;
		base.OnUnloadGame(game);
	}

	private void Simulation_Refreshed(object sender)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	/// <summary>
	/// Binds one reserved row to its region and refreshes it. StartNewMesh is set on the table item
	/// before the row is bound.
	/// </summary>
	private void RefreshOceanicRegionLine(AgeTransform tableitem, Region oceanicRegion, int index)
	{
		tableitem.StartNewMesh = true;
		OceanicRegionLine oceanicRegionLine = tableitem.GetComponent<OceanicRegionLine>();
		oceanicRegionLine.Bind(this.Empire, oceanicRegion, this.selectionClient);
		oceanicRegionLine.RefreshContent();
		oceanicRegionLine.AgeTransform.Enable = true;
	}

	private OceanicRegionLine FindOceanicRegionLineOfOceanicRegion(Region oceanicRegion)
	{
		List<OceanicRegionLine> children = this.OceanicRegionsTable.GetChildren<OceanicRegionLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i].OceanicRegion == oceanicRegion)
			{
				return children[i];
			}
		}
		return null;
	}

	/// <summary>
	/// While the panel is visible, the selection is dropped because the region may no longer be
	/// listed. The refresh is then deferred through NeedRefresh, and RefreshClient, which must be
	/// set while visible, is told by message.
	/// </summary>
	private void OceanicRegionListPanel_OccupiedFortressesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			OceanicRegionLine.CurrentOceanicRegion = null;
			base.NeedRefresh = true;
			this.RefreshClient.SendMessage("OnOceanicRegionsCollectionChanged");
		}
	}

	/// <summary>
	/// Keeps the first occupied fortress found for each region, skipping fortresses with no region.
	/// For example, fortresses A in R1, B in R1 and C in R2 give R1→A and R2→C, so two rows are
	/// shown.
	/// </summary>
	private void UpdateListOfOccupiedOceanicRegions()
	{
		List<Region> occupiedRegions = new List<Region>();
		if (this.regionsByFortresses == null)
		{
			return;
		}
		this.regionsByFortresses.Clear();
		for (int i = 0; i < this.departmentOfTheInterior.OccupiedFortresses.Count; i++)
		{
			Fortress fortress = this.departmentOfTheInterior.OccupiedFortresses[i];
			Region region = fortress.Region;
			if (region != null && !this.regionsByFortresses.ContainsKey(region))
			{
				this.regionsByFortresses.Add(region, fortress);
			}
		}
		occupiedRegions = this.regionsByFortresses.Keys.ToList<Region>();
		this.FilteredOceanicRegions = new ReadOnlyCollection<Region>(occupiedRegions);
	}
}
