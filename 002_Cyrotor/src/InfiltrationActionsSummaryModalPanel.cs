using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

// Token: 0x020004AD RID: 1197
public class InfiltrationActionsSummaryModalPanel : GuiPlayerControllerModalPanel, IComparer<AgeTransform>
{
	// Token: 0x170009AD RID: 2477
	// (get) Token: 0x06004B48 RID: 19272 RVA: 0x0037C96A File Offset: 0x0037AB6A
	// (set) Token: 0x06004B49 RID: 19273 RVA: 0x0037C972 File Offset: 0x0037AB72
	public List<City> FilteredCities { get; set; }

	// Token: 0x06004B4B RID: 19275 RVA: 0x0037CA00 File Offset: 0x0037AC00
	public override void Bind(Empire observerEmpire)
	{
		// The panel is bound at load and again on show; the handlers are attached only once.
		if (base.Empire == observerEmpire)
		{
			return;
		}
		base.Bind(observerEmpire);
		// Every major empire but the observer is listed, and all of them are shown.
		this.foreignMajorEmpires.Clear();
		this.empireIndexesToShow.Clear();
		Game game = base.Game as Game;
		for (int j = 0; j < game.Empires.Length; j++)
		{
			if (game.Empires[j] is MajorEmpire && game.Empires[j] != observerEmpire)
			{
				this.foreignMajorEmpires.Add(game.Empires[j]);
				this.empireIndexesToShow.Add(game.Empires[j].Index);
			}
		}
		for (int i = 0; i < this.foreignMajorEmpires.Count; i++)
		{
			DepartmentOfTheInterior agency = this.foreignMajorEmpires[i].GetAgency<DepartmentOfTheInterior>();
			agency.CitiesCollectionChanged += this.InfiltratedCities_CitiesCollectionChanged;
			this.foreignMajorEmpires[i].Refreshed += this.Simulation_Refreshed;
		}
	}

	// Token: 0x06004B4C RID: 19276 RVA: 0x0037CA74 File Offset: 0x0037AC74
	public int Compare(AgeTransform x, AgeTransform y)
	{
		// Rows without an EspionageCityLine, or hidden or fully transparent, always sort before
		// real visible rows, and two such rows count as equal.
		EspionageCityLine lineX = x.GetComponent<EspionageCityLine>();
		EspionageCityLine lineY = y.GetComponent<EspionageCityLine>();
		if (lineX == null && lineY == null)
		{
			return 0;
		}
		if ((!x.Visible || x.Alpha <= 0f) && (!y.Visible || y.Alpha <= 0f))
		{
			return 0;
		}
		if (lineX == null || !x.Visible || x.Alpha <= 0f)
		{
			return -1;
		}
		if (lineY == null || !y.Visible || y.Alpha <= 0f)
		{
			return 1;
		}
		// Strings and numbers sort in opposite directions. With descendingSorting true, names run
		// A to Z and numbers run largest first. For populations 7 and 3 the result is -1 *
		// CompareTo(7, 3) = -1, so 7 comes first.
		int sortDirection = 1;
		if (!(lineX.Comparable is string))
		{
			sortDirection = -1;
		}
		if (this.descendingSorting)
		{
			// Every line must hold the same Comparable type here, because a string compared with a
			// float does not order. SortTableBy sets all lines from one column before sorting.
			return sortDirection * lineX.Comparable.CompareTo(lineY.Comparable);
		}
		return sortDirection * -1 * lineX.Comparable.CompareTo(lineY.Comparable);
	}

	// Token: 0x06004B4D RID: 19277 RVA: 0x0037CB5C File Offset: 0x0037AD5C
	public void EnforceRadio()
	{
		// Only the line whose city equals the static EspionageCityLine.CurrentCity stays toggled
		// on. If that city is no longer listed, the selection is cleared so it does not point at a
		// hidden row.
		bool isCurrentCityListed = false;
		for (int i = 0; i < this.InfiltratedCitiesTable.GetChildren().Count; i++)
		{
			AgeTransform ageTransform = this.InfiltratedCitiesTable.GetChildren()[i];
			EspionageCityLine component = ageTransform.GetComponent<EspionageCityLine>();
			component.SelectionToggle.State = (component.City == EspionageCityLine.CurrentCity);
			if (component.SelectionToggle.State)
			{
				isCurrentCityListed = true;
			}
		}
		if (!isCurrentCityListed)
		{
			EspionageCityLine.CurrentCity = null;
		}
	}

	// Token: 0x06004B4E RID: 19278 RVA: 0x0037CBD4 File Offset: 0x0037ADD4
	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.foreignMajorEmpires != null)
		{
			if (this.FilteredCities == null)
			{
				this.FilteredCities = new List<City>();
			}
			else
			{
				this.FilteredCities.Clear();
			}
			for (int i = 0; i < this.foreignMajorEmpires.Count; i++)
			{
				// Bind fills empireIndexesToShow with every foreign major empire, and
				// OnToggleEmpireFilter narrows it.
				if (this.empireIndexesToShow.Contains(this.foreignMajorEmpires[i].Index))
				{
					DepartmentOfTheInterior agency = this.foreignMajorEmpires[i].GetAgency<DepartmentOfTheInterior>();
					for (int j = 0; j < agency.Cities.Count; j++)
					{
						City city = agency.Cities[j];
						for (int k = 0; k < city.Districts.Count; k++)
						{
							// A city is listed as soon as any one of its districts is visible to
							// the player's empire. The loop then breaks, so later districts are
							// not checked. The Contains check keeps a city from being added twice.
							if (this.visibilityService.IsWorldPositionVisible(city.Districts[k].WorldPosition, this.PlayerController.Empire.Bits))
							{
								if (!this.FilteredCities.Contains(city))
								{
									this.FilteredCities.Add(city);
									break;
								}
								break;
							}
						}
					}
				}
			}
			this.InfiltratedCitiesTable.Height = 0f;
			this.InfiltratedCitiesTable.ReserveChildren(this.FilteredCities.Count, this.InfiltrationActionsSummaryLinePrefab, "EspionageCityLine");
			this.InfiltratedCitiesTable.RefreshChildrenIList(this.FilteredCities, this.refreshCityLineDelegate, true, false);
			// Lines are rebound in list order, so the current column sort is applied again after
			// every refresh. EnforceRadio runs last so the toggles match the rebound cities.
			this.SortTableBy(this.lastSortingHeader);
			this.EnforceRadio();
		}
	}

	// Token: 0x06004B4F RID: 19279 RVA: 0x0037CDA8 File Offset: 0x0037AFA8
	public override void Unbind()
	{
		// The selection is static and shared, so it is cleared here. Otherwise the next showing
		// would start with a stale city selected.
		List<EspionageCityLine> children = this.InfiltratedCitiesTable.GetChildren<EspionageCityLine>(true);
		for (int i = 0; i < children.Count; i++)
		{
			children[i].SelectionToggle.State = false;
			children[i].Unbind();
		}
		EspionageCityLine.CurrentCity = null;
		if (this.FilteredCities != null)
		{
			this.FilteredCities.Clear();
			this.FilteredCities = null;
		}
		if (this.foreignMajorEmpires != null)
		{
			// Handlers are removed before the list is cleared. Clearing first would leave them
			// attached to each empire, and they would keep refreshing a hidden panel.
			for (int j = 0; j < this.foreignMajorEmpires.Count; j++)
			{
				DepartmentOfTheInterior agency = this.foreignMajorEmpires[j].GetAgency<DepartmentOfTheInterior>();
				agency.CitiesCollectionChanged -= this.InfiltratedCities_CitiesCollectionChanged;
				this.foreignMajorEmpires[j].Refreshed -= this.Simulation_Refreshed;
			}
			this.foreignMajorEmpires.Clear();
		}
		base.Unbind();
	}

	// Token: 0x06004B50 RID: 19280 RVA: 0x0037CE88 File Offset: 0x0037B088
	protected override IEnumerator OnHide(bool instant)
	{
		// Unbinding on hide stops visibility and city events from rebuilding the table while it is
		// not shown.
		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	// Token: 0x06004B51 RID: 19281 RVA: 0x0037CEA3 File Offset: 0x0037B0A3
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Headers call ChangeSortMethod by name through this gameObject, so renaming that method
		// breaks column sorting.
		this.SpyHeader.OnActivateMethod = "ChangeSortMethod";
		this.SpyHeader.OnActivateObject = base.gameObject;
		this.OwnerHeader.OnActivateMethod = "ChangeSortMethod";
		this.OwnerHeader.OnActivateObject = base.gameObject;
		this.AntiSpyLevelHeader.OnActivateMethod = "ChangeSortMethod";
		this.AntiSpyLevelHeader.OnActivateObject = base.gameObject;
		this.CityHeader.OnActivateMethod = "ChangeSortMethod";
		this.CityHeader.OnActivateObject = base.gameObject;
		this.EffectNameHeader.OnActivateMethod = "ChangeSortMethod";
		this.EffectNameHeader.OnActivateObject = base.gameObject;
		this.EffectDescriptionHeader.OnActivateMethod = "ChangeSortMethod";
		this.EffectDescriptionHeader.OnActivateObject = base.gameObject;
		this.DurationHeader.OnActivateMethod = "ChangeSortMethod";
		this.DurationHeader.OnActivateObject = base.gameObject;
		// This makes the table's Sort use Compare above.
		this.InfiltratedCitiesTable.ChildrenComparer = this;
		yield break;
	}

	// Token: 0x06004B52 RID: 19282 RVA: 0x0037CEB2 File Offset: 0x0037B0B2
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// The panel outlives the game, so each game's visibility service is taken here.
		this.visibilityService = Services.GetService<IGameService>().Game.Services.GetService<IVisibilityService>();
		this.visibilityService.VisibilityRefreshed += this.VisibilityService_VisibilityRefreshed;
		// The default order is by city name with descendingSorting true, which gives alphabetical
		// order.
		this.lastSortingHeader = this.CityHeader.gameObject;
		this.descendingSorting = true;
		// The delegate is built once and reused by every RefreshChildrenIList call.
		this.refreshCityLineDelegate = new AgeTransform.RefreshTableItem<City>(this.RefreshCityLine);
		yield break;
	}

	// Token: 0x06004B53 RID: 19283 RVA: 0x0037CECD File Offset: 0x0037B0CD
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Bind(base.PlayerController.Empire as Empire);
		EspionageCityLine.CurrentCity = null;
		this.RefreshContent();
		yield break;
	}

	// Token: 0x06004B54 RID: 19284 RVA: 0x0037CEE8 File Offset: 0x0037B0E8
	protected override void OnUnload()
	{
		base.OnUnload();
	}

	// Token: 0x06004B55 RID: 19285 RVA: 0x0037CEF0 File Offset: 0x0037B0F0
	protected override void OnUnloadGame(IGame game)
	{
		// The panel is hidden, and so unbound, before its lines are destroyed.
		this.Hide(true);
		this.InfiltratedCitiesTable.DestroyAllChildren();
		this.refreshCityLineDelegate = null;
		this.visibilityService.VisibilityRefreshed -= this.VisibilityService_VisibilityRefreshed;
		this.visibilityService = null;
		base.OnUnloadGame(game);
	}

	// Token: 0x06004B56 RID: 19286 RVA: 0x0037CF10 File Offset: 0x0037B110
	private void ChangeSortMethod(GameObject sender)
	{
		// Clicking the same header flips the direction. A new header always starts with
		// descendingSorting true.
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

	// Token: 0x06004B57 RID: 19287 RVA: 0x0037CF5E File Offset: 0x0037B15E
	private void InfiltratedCities_CitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	// Token: 0x06004B58 RID: 19288 RVA: 0x0000593E File Offset: 0x00003B3E
	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}

	// Token: 0x06004B59 RID: 19289 RVA: 0x0037CF66 File Offset: 0x0037B166
	private void OnSelectCity()
	{
		this.EnforceRadio();
	}

	// Token: 0x06004B5A RID: 19290 RVA: 0x0037CF70 File Offset: 0x0037B170
	private void OnToggleEmpireFilter(EmpireFilterToggle empireFilterToggle)
	{
		// A toggle with a null Empire shows all foreign major empires. Otherwise only that one
		// empire is shown.
		if (empireFilterToggle == null)
		{
			return;
		}
		this.empireIndexesToShow.Clear();
		if (empireFilterToggle.Empire != null)
		{
			this.empireIndexesToShow.Add(empireFilterToggle.Empire.Index);
		}
		else
		{
			foreach (Empire empire in this.foreignMajorEmpires)
			{
				this.empireIndexesToShow.Add(empire.Index);
			}
		}
		this.RefreshContent();
	}

	// Token: 0x06004B5B RID: 19291 RVA: 0x0037CF0F File Offset: 0x0037B10F
	private void Simulation_Refreshed(object sender)
	{
		this.RefreshContent();
	}

	// Token: 0x06004B5C RID: 19292 RVA: 0x0037D018 File Offset: 0x0037B218
	private void SortTableBy(GameObject sender)
	{
		List<EspionageCityLine> children = this.InfiltratedCitiesTable.GetChildren<EspionageCityLine>(true);
		if (sender == this.CityHeader.gameObject)
		{
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Comparable = children[i].CityTitle.Text;
			}
		}
		else if (sender == this.OwnerHeader.gameObject)
		{
			for (int j = 0; j < children.Count; j++)
			{
				// Property values are cut to whole numbers before sorting, so 4.7 and 4.2 both
				// sort as 4 and keep no fixed order between them.
				children[j].Comparable = (float)((int)children[j].City.GetPropertyValue(SimulationProperties.Population));
			}
		}
		else if (sender == this.AntiSpyLevelHeader.gameObject)
		{
			for (int k = 0; k < children.Count; k++)
			{
				children[k].Comparable = (float)((int)children[k].City.GetPropertyValue(SimulationProperties.NetCityApproval));
			}
		}
		else if (sender == this.EffectNameHeader.gameObject)
		{
			for (int l = 0; l < children.Count; l++)
			{
				EspionageCityLine espionageCityLine = children[l];
				// Cities without a hero, or whose hero profile has no GUI element, get this
				// string. It places them after the real names when names run A to Z.
				espionageCityLine.Comparable = "ZZZZZZZ";
				if (espionageCityLine.City.Hero != null)
				{
					GuiElement guiElement;
					if (base.GuiService.GuiPanelHelper.TryGetGuiElement(((UnitProfile)espionageCityLine.City.Hero.UnitDesign).ProfileGuiElementName, out guiElement))
					{
						espionageCityLine.Comparable = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
					}
				}
			}
		}
		else if (sender == this.EffectDescriptionHeader.gameObject)
		{
			for (int m = 0; m < children.Count; m++)
			{
				children[m].Comparable = (float)children[m].City.CurrentUnitSlot;
			}
		}
		else if (sender == this.DurationHeader.gameObject)
		{
			for (int n = 0; n < children.Count; n++)
			{
				children[n].Comparable = (float)((int)children[n].City.GetPropertyValue(SimulationProperties.DistrictCityPoint));
			}
		}
		this.InfiltratedCitiesTable.Sort();
		this.InfiltratedCitiesTable.ArrangeChildren();
		this.InfiltratedCitiesTable.ApplyDirtyStructure();
	}

	// Token: 0x06004B6D RID: 19309 RVA: 0x0037D0FC File Offset: 0x0037B2FC
	private void RefreshCityLine(AgeTransform tableitem, City city, int index)
	{
		tableitem.StartNewMesh = true;
		EspionageCityLine component = tableitem.GetComponent<EspionageCityLine>();
		component.Bind(city, base.Empire, base.gameObject);
		component.RefreshContent();
		component.AgeTransform.Enable = true;
	}

	// Token: 0x06004B5E RID: 19294 RVA: 0x0037D142 File Offset: 0x0037B342
	private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
	{
		// Visibility refreshes for other empires are ignored, since only this empire's sight
		// decides which cities are listed.
		if (args.Empire == base.Empire)
		{
			this.RefreshContent();
		}
	}

	// Token: 0x040031E0 RID: 12768
	public const string LastSortString = "ZZZZZZZ";

	// Token: 0x040031D4 RID: 12756
	public Transform InfiltrationActionsSummaryLinePrefab;

	// Token: 0x040031D5 RID: 12757
	public AgeTransform InfiltratedCitiesTable;

	// Token: 0x040031D6 RID: 12758
	public AgeTransform CloseButton;

	// Token: 0x040031D7 RID: 12759
	public AgeControlButton SpyHeader;

	// Token: 0x040031D8 RID: 12760
	public AgeControlButton OwnerHeader;

	// Token: 0x040031D9 RID: 12761
	public AgeControlButton CityHeader;

	// Token: 0x040031DA RID: 12762
	public AgeControlButton AntiSpyLevelHeader;

	// Token: 0x040031DB RID: 12763
	public AgeControlButton EffectNameHeader;

	// Token: 0x040031DC RID: 12764
	public AgeControlButton EffectDescriptionHeader;

	// Token: 0x040031DD RID: 12765
	public AgeControlButton DurationHeader;

	// Token: 0x040031DE RID: 12766
	private GameObject lastSortingHeader;

	// Token: 0x040031DF RID: 12767
	private AgeTransform.RefreshTableItem<City> refreshCityLineDelegate;

	// Token: 0x040031E7 RID: 12775
	private IVisibilityService visibilityService;

	// Token: 0x040031E1 RID: 12769
	private bool descendingSorting = true;

	// Token: 0x040031E2 RID: 12770
	private List<Empire> foreignMajorEmpires = new List<Empire>();

	// Token: 0x040031E3 RID: 12771
	private List<int> empireIndexesToShow = new List<int>();

	// Token: 0x020004AE RID: 1198
	// (Invoke) Token: 0x06004B60 RID: 19296
	public delegate int CompareLine(EspionageCityLine l, EspionageCityLine r);
}
