/*
 * Bind stores the empire and the selection client and subscribes to the interior department's
 * CitiesCollectionChanged. OnShow sets the preselected city and, optionally, the client, then
 * prepares the sort buttons and refreshes. RefreshContent rebuilds the city list and reserves one
 * CityLine child a city from the prefab, and RefreshCityLine binds and checks each line. The lines
 * are then sorted and arranged, and the radio state is enforced. OnLoad fills CityLine's static
 * tables, which every line shares. The up and down requests move the selection by sending
 * OnSwitchLine to a line, so the move takes the same path as a click.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Lists the cities of the bound empire (or only the cities it is given, FilteredCities) for the
/// player to choose one: one CityLine a city, the chosen city shared by every line
/// (CityLine.CurrentCity), the lines telling the selection client. The panel may disable the
/// lines of cities that can't take part in what is asked (a transfer of units, a hero's
/// assignment, an army's creation), each with the reason as its tooltip.
/// </summary>
public class CityListPanel : GuiPanel
{
	public AgeTransform Background;

	public AgeTransform TitleGroup;

	public Transform CityLinePrefab;

	public Transform ResourceOccurencePrefab;

	public AgeTransform CitiesTable;

	public AgeControlScrollView CitiesScrollView;

	public SortButtonsContainer SortsContainer;

	/// <summary>
	/// Refilled on each refresh, with null entries dropped.
	/// </summary>
	private readonly List<City> cities = new List<City>();

	private GameObject selectionClient;

	private bool readOnly;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Created once in OnLoad and reused on each refresh.
	/// </summary>
	private AgeTransform.RefreshTableItem<City> refreshCityLineDelegate;

	public Empire Empire { get; private set; }

	/// <summary>
	/// Each of these flags makes RefreshCityLine run the matching CityLine check. They stay set
	/// across shows until they are changed or the panel is rebound.
	/// </summary>
	public bool DisableCitiesWithoutSlotLeft { get; set; }

	public bool DisableCitiesWithHeroAssignmentImpossible { get; set; }

	public bool DisableCitiesInEncounter { get; set; }

	public bool DisableCitiesWithNoArmySpawnLocation { get; set; }

	public bool DisableCitiesWithNoSeafaringArmySpawnLocation { get; set; }

	/// <summary>
	/// The only cities listed, when set (the targets of a booster); all the empire's otherwise.
	/// </summary>
	public ReadOnlyCollection<City> FilteredCities { get; set; }

	/// <summary>
	/// The cities listed (as last refreshed).
	/// </summary>
	public IList<City> Cities
	{
		get
		{
			// AsReadOnly wraps the live list, so later refreshes show through this view.
			return this.cities.AsReadOnly();
		}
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
			// Applied at once while the panel is visible; otherwise on the next refresh.
			if (base.IsVisible)
			{
				this.RefreshContent();
			}
		}
	}

	public void Bind(Empire empire, GameObject client)
	{
		// Binding does not refresh; the lines are built on show or on the next RefreshContent.
		if (this.Empire != null)
		{
			this.Unbind();
		}
		this.Empire = empire;
		this.selectionClient = client;
		this.departmentOfTheInterior = (empire != null) ? empire.GetAgency<DepartmentOfTheInterior>() : null;
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
		}
	}

	public void Unbind()
	{
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
		}
		this.UnbindLines();
		this.departmentOfTheInterior = null;
		this.Empire = null;
		// Unbinding also drops FilteredCities, so a filter has to be set again after each rebind.
		this.FilteredCities = null;
		this.cities.Clear();
	}

	/// <summary>
	/// Keeps the toggles acting as a radio group: only the line of the current city stays selected.
	/// </summary>
	public void EnforceRadio()
	{
		if (this.CitiesTable == null)
		{
			return;
		}
		List<CityLine> lines = this.CitiesTable.GetChildren<CityLine>(true);
		for (int index = 0; index < lines.Count; index++)
		{
			if (lines[index].SelectionToggle != null)
			{
				// The comparison is with the static CurrentCity, which all lines share.
				lines[index].SelectionToggle.State = (lines[index].City == CityLine.CurrentCity);
			}
		}
	}

	public override bool HandleDownRequest()
	{
		return this.MoveSelection(1);
	}

	public override bool HandleUpRequest()
	{
		return this.MoveSelection(-1);
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.cities.Clear();
		// Unbound, the list stays empty and the table is left untouched.
		if (this.Empire == null || this.departmentOfTheInterior == null)
		{
			return;
		}
		// A set filter is used even when it is empty, and then no city is listed.
		IEnumerable<City> source = (this.FilteredCities != null) ? this.FilteredCities : this.departmentOfTheInterior.Cities;
		this.cities.AddRange(source.Where((City city) => city != null));
		if (this.CitiesTable == null || this.CityLinePrefab == null)
		{
			return;
		}
		// Enough children are reserved before they are filled. Sorting comes before arranging so
		// the layout follows the sorted order, and the radio state is set last.
		this.CitiesTable.ReserveChildren(this.cities.Count, this.CityLinePrefab, "CityLine");
		this.CitiesTable.RefreshChildrenIList(this.cities, this.refreshCityLineDelegate, true, true);
		SortedLinesTable sortedLinesTable = this.CitiesTable.GetComponent<SortedLinesTable>();
		if (sortedLinesTable != null)
		{
			sortedLinesTable.SortLines();
		}
		this.CitiesTable.ArrangeChildren();
		this.EnforceRadio();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshCityLineDelegate = new AgeTransform.RefreshTableItem<City>(this.RefreshCityLine);
		if (this.ResourceOccurencePrefab != null)
		{
			CityLine.ResourceOccurencePrefab = this.ResourceOccurencePrefab;
		}
		// FidsTypes and FidsPopulations pair by index (growth with food, production with industry,
		// and so on). FidsColors is filled in the same order, falling back to white when there is
		// no GUI element.
		CityLine.FidsTypes = new List<string>
		{
			SimulationProperties.NetCityGrowth,
			SimulationProperties.NetCityProduction,
			SimulationProperties.NetCityResearch,
			SimulationProperties.NetCityMoney,
			SimulationProperties.NetCityEmpirePoint
		};
		CityLine.FidsPopulations = new List<string>
		{
			SimulationProperties.FoodPopulation,
			SimulationProperties.IndustryPopulation,
			SimulationProperties.SciencePopulation,
			SimulationProperties.DustPopulation,
			SimulationProperties.CityPointPopulation
		};
		CityLine.FidsColors = new List<Color>();
		for (int index = 0; index < CityLine.FidsTypes.Count; index++)
		{
			GuiElement guiElement;
			ExtendedGuiElement extendedGuiElement = (base.GuiService != null && base.GuiService.GuiPanelHelper != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(CityLine.FidsTypes[index], out guiElement)) ? (guiElement as ExtendedGuiElement) : null;
			CityLine.FidsColors.Add((extendedGuiElement != null) ? extendedGuiElement.Color : Color.white);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// An optional first parameter preselects a city and an optional second receives the
		// selection messages.
		CityLine.CurrentCity = (parameters != null && parameters.Length > 0) ? (parameters[0] as City) : null;
		// A second parameter that is not a GameObject keeps the client given to Bind.
		if (parameters != null && parameters.Length > 1 && parameters[1] is GameObject)
		{
			this.selectionClient = parameters[1] as GameObject;
		}
		if (this.SortsContainer != null && this.CityLinePrefab != null)
		{
			this.SortsContainer.SetContent(this.CityLinePrefab, "CityList", null);
		}
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.UnbindLines();
		if (this.SortsContainer != null)
		{
			this.SortsContainer.UnsetContent();
		}
		yield return base.OnHide(instant);
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.Unbind();
		if (this.CitiesTable != null)
		{
			this.CitiesTable.DestroyAllChildren();
		}
		base.OnUnloadGame(game);
	}

	private bool MoveSelection(int offset)
	{
		if (this.CitiesTable == null)
		{
			return true;
		}
		// Only enabled lines with a city count, so the keys skip the disabled lines.
		List<CityLine> lines = this.CitiesTable.GetChildren<CityLine>(true).Where((CityLine line) => line.City != null && line.AgeTransform.Enable).ToList<CityLine>();
		if (lines.Count == 0)
		{
			return true;
		}
		int index = lines.FindIndex((CityLine line) => line.City == CityLine.CurrentCity);
		// With no current city the first line is chosen. Otherwise the index moves and is clamped:
		// current at 2 of 4 lines with +1 gives 3, and at 3 it stays at 3. The request is consumed
		// in every case.
		index = (index < 0) ? 0 : Mathf.Clamp(index + offset, 0, lines.Count - 1);
		if (lines[index].City != CityLine.CurrentCity)
		{
			// The message passes the toggle's object when there is one. The view scrolls only when
			// the selection actually changes.
			lines[index].SendMessage("OnSwitchLine", (lines[index].SelectionToggle != null) ? lines[index].SelectionToggle.gameObject : null);
			if (this.CitiesScrollView != null)
			{
				this.CitiesScrollView.EnsureChildIsVerticallyVisible(lines[index].AgeTransform);
			}
		}
		return true;
	}

	private void RefreshCityLine(AgeTransform tableitem, City city, int index)
	{
		tableitem.StartNewMesh = true;
		CityLine line = tableitem.GetComponent<CityLine>();
		if (line == null)
		{
			return;
		}
		// Each line is bound, given the read-only state and refreshed before the disabling checks,
		// so the checks have the last word on whether it is enabled.
		line.Bind(city, this.selectionClient);
		line.ReadOnly = this.ReadOnly;
		line.RefreshContent();
		if (this.DisableCitiesWithoutSlotLeft)
		{
			line.DisableIfNoSlotLeft();
		}
		if (this.DisableCitiesWithHeroAssignmentImpossible)
		{
			line.DisableIfHeroAssignmentImpossible();
		}
		if (this.DisableCitiesInEncounter)
		{
			line.DisableIfGarrisonIsInEncounter();
		}
		if (this.DisableCitiesWithNoArmySpawnLocation)
		{
			line.DisableIfNoArmySpawnLocation();
		}
		if (this.DisableCitiesWithNoSeafaringArmySpawnLocation)
		{
			line.DisableIfNoSeafaringArmySpawnLocation();
		}
	}

	private void UnbindLines()
	{
		if (this.CitiesTable == null)
		{
			return;
		}
		List<CityLine> lines = this.CitiesTable.GetChildren<CityLine>(true);
		for (int index = 0; index < lines.Count; index++)
		{
			if (lines[index].SelectionToggle != null)
			{
				// The toggles are cleared before unbinding, so a reused line doesn't show a stale
				// selection.
				lines[index].SelectionToggle.State = false;
			}
			lines[index].Unbind();
		}
	}

	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// The current city may have left the empire, so the selection is cleared and the list is
		// rebuilt only while it is visible.
		CityLine.CurrentCity = null;
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}
}
