/*
 * Bind hooks the panel to a city's Refreshed and unit collection events and to its empire's
 * science department, and every one of those events only sets NeedRefresh, so the actual work is
 * done later in RefreshContent. RefreshContent reads the city's simulation properties and works
 * out the turns until the population changes. It refreshes the buyout and sacrifice buttons only
 * while they are visible. Whether those buttons are visible is decided in Bind and again when the
 * sacrifice technology is unlocked. The static helpers take the player's empire and the widgets as
 * arguments, so other panels can drive their own buttons with them. The button callbacks post
 * orders through the active player controller, and Unbind on game unload drops every subscription.
 */
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The head of a city's panel: its name, its population and how it grows (the turns until the
/// next population, or, for the empires that buy their population, the buyout button), the
/// sacrifice of a population (once the empire researched it) and the city's approval. Its workers
/// button opens the city's workers panel, which a cancel closes first.
/// The static helpers show and refresh the buyout and sacrifice buttons of the other city panels
/// (the city list's lines) the same way.
/// </summary>
public class CityInfoPanel : GuiPanel
{
	public AgePrimitiveLabel CityName;

	public AgePrimitiveLabel PopulationValue;

	public AgePrimitiveLabel PopulationTurnsValue;

	public AgeTransform PopulationTurnsHourglass;

	public AgeTransform PopulationGauge;

	public AgeTransform GaugePopulationTooltip;

	public AgeControlButton PopulationBuyoutButton;

	public AgeControlButton PopulationSacrificeButton;

	public AgePrimitiveLabel ApprovalValue;

	public AgeControlToggle WorkersToggle;

	/// <summary>
	/// Backing field of City; assign it only through the property, so the event subscriptions move
	/// along with it.
	/// </summary>
	private City city;

	private DepartmentOfScience departmentOfScience;

	/// <summary>
	/// The setter unsubscribes from the old city before it subscribes to the new one, so the panel
	/// never listens to two cities at once. Assigning null, as Unbind does, only unsubscribes.
	/// </summary>
	public City City
	{
		get
		{
			return this.city;
		}
		private set
		{
			if (this.city != null)
			{
				this.city.Refreshed -= this.City_Refreshed;
				this.city.StandardUnitCollectionChange -= this.City_CollectionChange;
			}
			this.city = value;
			if (this.city != null)
			{
				this.city.Refreshed += this.City_Refreshed;
				this.city.StandardUnitCollectionChange += this.City_CollectionChange;
			}
		}
	}

	/// <summary>
	/// The population of the city and the turns until it changes (-1 when it is stable).
	/// </summary>
	public float Population { get; private set; }

	public int TurnsBeforePopulationChange { get; private set; }

	public float Approval { get; private set; }

	/// <summary>
	/// Same pattern as City. It listens to TechnologyUnlocked so the sacrifice button can appear
	/// when the technology is researched while the panel is bound.
	/// </summary>
	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return this.departmentOfScience;
		}
		set
		{
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			}
			this.departmentOfScience = value;
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
			}
		}
	}

	/// <summary>
	/// Shows the population buyout button (in place of the turns until the next population) for
	/// the player's own city when its empire buys its population.
	/// </summary>
	public static void ShowHidePopulationBuyoutButton(Cyrotor.Unity.Game.Empire playerEmpire, City city, AgeTransform buyoutButton, AgeTransform populationGauge, AgeTransform populationTurns, AgeTransform populationHourglass, AgeTransform populationGaugeTooltip)
	{
		// Buyout holds only for the player's own city when its empire may buy population. The
		// gauge, the turns and the hourglass take the opposite visibility, so exactly one of the
		// two displays shows.
		bool buyout = city != null && playerEmpire != null && city.Empire == playerEmpire && DepartmentOfTheInterior.CanBuyoutPopulation(city);
		if (buyoutButton != null)
		{
			buyoutButton.Visible = buyout;
		}
		if (populationGauge != null)
		{
			populationGauge.Visible = !buyout;
		}
		if (populationTurns != null)
		{
			populationTurns.Visible = !buyout;
		}
		if (populationHourglass != null)
		{
			populationHourglass.Visible = !buyout;
		}
		// The gauge tooltip switches its text between the buyout and growth descriptions, and
		// carries the city's CityGrowthStock as its data (none without a city).
		if (populationGaugeTooltip != null && populationGaugeTooltip.AgeTooltip != null)
		{
			populationGaugeTooltip.AgeTooltip.Class = "Population";
			populationGaugeTooltip.AgeTooltip.Content = buyout ? "%CityPopulationBuyoutDescription" : "%CityPopulationGrowthDescription";
			populationGaugeTooltip.AgeTooltip.ClientData = (city != null) ? new SimulationPropertyTooltipData(SimulationProperties.CityGrowthStock, SimulationProperties.CityGrowthStock, city) : null;
		}
	}

	/// <summary>
	/// Enables the buyout button when the player may buy the city's next population now (no
	/// cooldown, the city not in battle, and the empire has what it costs); its tooltip tells the
	/// cost or what prevents it.
	/// </summary>
	public static void RefreshPopulationBuyoutButton(Cyrotor.Unity.Game.Empire playerEmpire, City city, AgeControlButton buyoutButton)
	{
		// Without a button, a city or an owning empire, the button keeps whatever state it had.
		if (buyoutButton == null || city == null || city.Empire == null)
		{
			return;
		}
		float cost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
		string formattedCost = GuiFormater.FormatInstantCost(city.Empire, cost, DepartmentOfTheTreasury.Resources.Buyout, false, 1);
		float cooldown = city.Empire.GetPropertyValue(SimulationProperties.PopulationBuyoutCooldown);
		string tooltip;
		bool enable;
		// The checks run in order (ownership, battle, cooldown, affordability) and the first one
		// that fails chooses the tooltip. For example, a city in battle with a cooldown of 2 shows
		// the battle text, not the cooldown.
		if (playerEmpire == null || city.Empire != playerEmpire)
		{
			enable = false;
			tooltip = "%CityPopulationBuyoutDescription";
		}
		else if (city.IsInEncounter)
		{
			enable = false;
			tooltip = "%CityLockedInBattleDescription";
		}
		else if (cooldown > 0f)
		{
			enable = false;
			// The cooldown is rounded up for display, so 1.2 turns shows as 2.
			tooltip = AgeLocalizer.Instance.LocalizeString("%CityPopulationBuyoutCooldownFormat").Replace("$Turns", GuiFormater.FormatGui(Mathf.CeilToInt(cooldown)));
		}
		else
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = city.Empire.GetAgency<DepartmentOfTheTreasury>();
			// The cost is passed negated, as a withdrawal of the Buyout resource, and by ref. The
			// button is enabled only if the empire has a treasury and that transfer is possible.
			float transfer = -cost;
			enable = departmentOfTheTreasury != null && departmentOfTheTreasury.IsTransferOfResourcePossible(city.Empire, DepartmentOfTheTreasury.Resources.Buyout, ref transfer);
			tooltip = AgeLocalizer.Instance.LocalizeString(enable ? "%CityPopulationBuyoutAvailableFormat" : "%CityPopulationBuyoutUnavailableFormat").Replace("$Cost", formattedCost);
		}
		buyoutButton.AgeTransform.Enable = enable;
		if (buyoutButton.AgeTransform.AgeTooltip != null)
		{
			buyoutButton.AgeTransform.AgeTooltip.Content = tooltip;
		}
	}

	/// <summary>
	/// Shows the sacrifice button to the player whose empire researched the sacrifice.
	/// </summary>
	public static void ShowHidePopulationSacrificeButton(Cyrotor.Unity.Game.Empire playerEmpire, DepartmentOfScience departmentOfScience, AgeControlButton sacrificeButton)
	{
		if (sacrificeButton == null)
		{
			return;
		}
		// The sacrifice button is hidden whenever the department is missing, belongs to another
		// empire, or the sacrifice is not yet available to it.
		sacrificeButton.AgeTransform.Visible = departmentOfScience != null && playerEmpire != null && departmentOfScience.Empire == playerEmpire && departmentOfScience.CanSacrificePopulation();
	}

	/// <summary>
	/// Enables the sacrifice button when the city may sacrifice a population now; its tooltip tells
	/// the growth it gives.
	/// </summary>
	public static void RefreshPopulationSacrificeButton(Cyrotor.Unity.Game.Empire playerEmpire, City city, AgeControlButton sacrificeButton)
	{
		if (sacrificeButton == null || city == null)
		{
			return;
		}
		// CanSacrificePopulation fills the cost through ref. The tooltip shows its absolute value,
		// so a negative amount reads as a positive growth.
		float cost = 0f;
		bool enable = playerEmpire != null && city.Empire == playerEmpire && DepartmentOfTheInterior.CanSacrificePopulation(city, ref cost);
		sacrificeButton.AgeTransform.Enable = enable;
		if (sacrificeButton.AgeTransform.AgeTooltip != null)
		{
			if (enable)
			{
				sacrificeButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityPopulationSacrificeAvailableFormat").Replace("$Value", GuiFormater.FormatGui(Mathf.Abs(cost), false, true, false, 0));
			}
			else if (city.Empire != null && city.Empire.GetPropertyValue(SimulationProperties.PopulationSacrificeCooldown) > 0f)
			{
				sacrificeButton.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString("%CityPopulationSacrificeCooldownFormat").Replace("$Turns", GuiFormater.FormatGui(Mathf.CeilToInt(city.Empire.GetPropertyValue(SimulationProperties.PopulationSacrificeCooldown))));
			}
			else
			{
				sacrificeButton.AgeTransform.AgeTooltip.Content = "%CityPopulationSacrificeUnavailableDescription";
			}
		}
	}

	public void Bind(City city)
	{
		// Unbinding first clears both the city and the science department subscriptions before new
		// ones are made.
		if (this.City != null)
		{
			this.Unbind();
		}
		this.City = city;
		// The department comes from the city's empire, not the player's.
		// ShowHidePopulationSacrificeButton then hides the button unless the two are the same
		// empire.
		this.DepartmentOfScience = (city != null && city.Empire != null) ? city.Empire.GetAgency<DepartmentOfScience>() : null;
		Cyrotor.Unity.Game.Empire playerEmpire = this.GetPlayerEmpire();
		// Visibility is decided only for a non-null city; binding null leaves the buttons as they
		// were. NeedRefresh then schedules RefreshContent to fill in the values.
		if (city != null)
		{
			CityInfoPanel.ShowHidePopulationBuyoutButton(playerEmpire, city, (this.PopulationBuyoutButton != null) ? this.PopulationBuyoutButton.AgeTransform : null, this.PopulationGauge, (this.PopulationTurnsValue != null) ? this.PopulationTurnsValue.AgeTransform : null, this.PopulationTurnsHourglass, this.GaugePopulationTooltip);
			CityInfoPanel.ShowHidePopulationSacrificeButton(playerEmpire, this.DepartmentOfScience, this.PopulationSacrificeButton);
		}
		base.NeedRefresh = true;
	}

	public void Unbind()
	{
		this.DepartmentOfScience = null;
		this.City = null;
	}

	/// <summary>
	/// A cancel closes the workers panel first and clears the workers toggle, and returns true so
	/// the cancel goes no further. Only when that panel is closed does the cancel reach the base
	/// handling.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		CityWorkersPanel cityWorkersPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<CityWorkersPanel>() : null;
		if (cityWorkersPanel != null && cityWorkersPanel.IsVisible)
		{
			cityWorkersPanel.Hide(false);
			if (this.WorkersToggle != null)
			{
				this.WorkersToggle.State = false;
			}
			return true;
		}
		return base.HandleCancelRequest();
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// An unbound panel keeps the values it last showed.
		if (this.City == null || this.City.Empire == null)
		{
			return;
		}
		this.Population = this.City.GetPropertyValue(SimulationProperties.Population);
		this.Approval = this.City.GetPropertyValue(SimulationProperties.NetCityApproval);
		// The count stays at -1 when the growth is zero or the empire has no interior department.
		this.TurnsBeforePopulationChange = -1;
		float growth = this.City.GetPropertyValue(SimulationProperties.NetCityGrowth);
		float stock = this.City.GetPropertyValue(SimulationProperties.CityGrowthStock);
		DepartmentOfTheInterior departmentOfTheInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null && growth != 0f)
		{
			float min;
			float max;
			departmentOfTheInterior.GetGrowthLimits(this.Population, out min, out max);
			// The limits come from the current population. Growing: growth 5, stock 12, max 30
			// gives ceil(18/5) = 4 turns. Shrinking: growth -3, stock 7, min 0 gives ceil(7/3) = 3
			// turns.
			this.TurnsBeforePopulationChange = (growth > 0f) ? Mathf.CeilToInt((max - stock) / growth) : Mathf.CeilToInt((stock - min) / -growth);
		}
		if (this.CityName != null)
		{
			this.CityName.Text = this.City.LocalizedName;
		}
		if (this.PopulationValue != null)
		{
			this.PopulationValue.Text = GuiFormater.FormatGui(this.Population, false, true, false, 0);
		}
		if (this.PopulationTurnsValue != null)
		{
			// Any negative count, the -1 of a stable city included, shows as a dash.
			this.PopulationTurnsValue.Text = (this.TurnsBeforePopulationChange >= 0) ? GuiFormater.FormatGui(this.TurnsBeforePopulationChange) : "-";
		}
		if (this.ApprovalValue != null)
		{
			this.ApprovalValue.Text = GuiFormater.FormatGui(this.Approval, false, true, false, 0);
		}
		Cyrotor.Unity.Game.Empire playerEmpire = this.GetPlayerEmpire();
		// Hidden buttons are not refreshed, so they keep their earlier enable state and tooltip
		// until they are shown again.
		if (this.PopulationBuyoutButton != null && this.PopulationBuyoutButton.AgeTransform.Visible)
		{
			CityInfoPanel.RefreshPopulationBuyoutButton(playerEmpire, this.City, this.PopulationBuyoutButton);
		}
		if (this.PopulationSacrificeButton != null && this.PopulationSacrificeButton.AgeTransform.Visible)
		{
			CityInfoPanel.RefreshPopulationSacrificeButton(playerEmpire, this.City, this.PopulationSacrificeButton);
		}
	}

	/// <summary>
	/// The workers panel opened from here is hidden with the same instant flag before this panel
	/// hides.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		CityWorkersPanel cityWorkersPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<CityWorkersPanel>() : null;
		if (cityWorkersPanel != null && cityWorkersPanel.IsVisible)
		{
			cityWorkersPanel.Hide(instant);
		}
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// Unbinding on unload drops the subscriptions to the unloaded game's city and department.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Returns null when there is no game, no service or no active controller. The helpers treat a
	/// null empire as "not the player's city" and disable or hide the buttons.
	/// </summary>
	private Cyrotor.Unity.Game.Empire GetPlayerEmpire()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = (base.Game != null) ? base.Game.Services.GetService<IPlayerControllerRepositoryService>() : null;
		return (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null) ? playerControllerRepositoryService.ActivePlayerController.Empire : null;
	}

	private PlayerController GetPlayerController()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = (base.Game != null) ? base.Game.Services.GetService<IPlayerControllerRepositoryService>() : null;
		return (playerControllerRepositoryService != null) ? playerControllerRepositoryService.ActivePlayerController : null;
	}

	/// <summary>
	/// Only flags a refresh; the values are read again in RefreshContent.
	/// </summary>
	private void City_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}

	private void City_CollectionChange(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		// Only the sacrifice technology matters here; unlocking it re-evaluates the button's
		// visibility and then refreshes.
		if (this.City != null && e.ConstructibleElement != null && e.ConstructibleElement.Name == DepartmentOfScience.TechnologyPopulationSacrifice)
		{
			CityInfoPanel.ShowHidePopulationSacrificeButton(this.GetPlayerEmpire(), this.DepartmentOfScience, this.PopulationSacrificeButton);
			base.NeedRefresh = true;
		}
	}

	/// <summary>
	/// The order names the city's empire index and GUID, and is posted through the active player
	/// controller.
	/// </summary>
	private void OnPopulationBuyoutCB(GameObject obj)
	{
		PlayerController playerController = this.GetPlayerController();
		if (this.City != null && playerController != null)
		{
			playerController.PostOrder(new OrderBuyOutPopulation(this.City.Empire.Index, this.City.GUID));
		}
	}

	private void OnPopulationSacrificeCB(GameObject obj)
	{
		PlayerController playerController = this.GetPlayerController();
		if (this.City != null && playerController != null)
		{
			playerController.PostOrder(new OrderSacrificePopulation(this.City.Empire.Index, this.City.GUID));
		}
	}

	/// <summary>
	/// The workers button toggles the workers panel: it hides the panel if it is shown, or
	/// otherwise binds it to this city and shows it with the city as its parameter.
	/// </summary>
	private void OnWorkersCB(GameObject obj)
	{
		CityWorkersPanel cityWorkersPanel = (base.GuiService != null) ? base.GuiService.GetGuiPanel<CityWorkersPanel>() : null;
		if (cityWorkersPanel == null || this.City == null)
		{
			return;
		}
		if (cityWorkersPanel.IsVisible)
		{
			cityWorkersPanel.Hide(false);
		}
		else
		{
			cityWorkersPanel.Bind(this.City);
			cityWorkersPanel.Show(new object[]
			{
				this.City
			});
		}
	}
}
