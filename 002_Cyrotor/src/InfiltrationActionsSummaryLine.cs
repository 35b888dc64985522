/*
 * Shows one city as a row in an espionage list: the owner's name and color, the observer's
 * diplomatic status with that owner, an anti-spy gauge and a card for any spy on the city's
 * garrison. Bind subscribes to the Refreshed events of the city and of its owning empire, and
 * those handlers only set NeedRefresh. RefreshContent does the actual repaint, and only while that
 * flag is set. Unbind undoes the subscriptions and clears the references, and OnDestroy calls it.
 * Selecting or double-clicking the row stores the city in EspionageCityLine.CurrentCity and passes
 * a named message to the client object through SendMessage.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class InfiltrationActionsSummaryLine : MonoBehaviour
{
	public static City CurrentCity;

	public HeroCard SpyCard;

	public AgePrimitiveLabel OwnerLabel;

	public AgePrimitiveLabel DiplomaticStatusNameLabel;

	public AgePrimitiveImage OwnerBackground;

	public AgePrimitiveLabel CityNameLabel;

	public AgePrimitiveLabel AntiSpyLevelLabel;

	public AgePrimitiveImage AntiSpyLevelGauge;

	public AgePrimitiveLabel EffectNameLabel;

	public AgePrimitiveLabel EffectDescriptionLabel;

	public AgePrimitiveLabel DurationLabel;

	public AgeControlToggle SelectionToggle;

	public AgeControlButton DoubleClickButton;

	/// <summary>
	/// The spy's GUI wrapper, built by UpdateSpyCard when a spy is found and null otherwise.
	/// </summary>
	private GuiHero guiSpy;

	/// <summary>
	/// Receives the SendMessage notifications from this row; Bind sets it and Unbind clears it.
	/// </summary>
	private GameObject selectionClient;

	/// <summary>
	/// Agency of the observing empire, not of the city's owner. When it is null, UpdateSpyCard
	/// finds no spy.
	/// </summary>
	private DepartmentOfIntelligence departmentOfIntelligence;

	/// <summary>
	/// The empire whose point of view is shown. Its agencies supply the spy lookup and the
	/// diplomatic relation.
	/// </summary>
	public Empire Observer
	{
		get;
		set;
	}

	/// <summary>
	/// Looks the component up on every access. If it is missing, the assert reports it but null is
	/// still returned.
	/// </summary>
	public AgeTransform AgeTransform
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The CityLine does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}

	public City City
	{
		get;
		private set;
	}

	public IComparable Comparable
	{
		get;
		set;
	}

	public ConstructionQueue ConstructionQueue
	{
		get;
		private set;
	}

	public bool NeedRefresh
	{
		get;
		set;
	}

	public PlayerController PlayerController
	{
		get;
		private set;
	}

	public bool ReadOnly
	{
		get;
		set;
	}

	public IWorldPositionningService WorldPositionningService
	{
		get;
		set;
	}

	private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get;
		set;
	}

	/// <summary>
	/// Binding the same city again does nothing, which keeps the event handlers from being added
	/// twice. A previous city is unbound first, and that also clears Observer and selectionClient
	/// before they are set again. The city must be non-null, because its Refreshed event is used
	/// right away.
	/// </summary>
	public void Bind(City city, Empire observer, GameObject client)
	{
		if (this.City == city)
		{
			return;
		}
		if (this.City != null)
		{
			this.Unbind();
		}
		this.Observer = observer;
		if (this.Observer != null)
		{
			this.departmentOfIntelligence = this.Observer.GetAgency<DepartmentOfIntelligence>();
			this.DepartmentOfForeignAffairs = this.Observer.GetAgency<DepartmentOfForeignAffairs>();
		}
		this.City = city;
		this.City.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
		if (this.City.Empire != null)
		{
			// The owner's refresh also marks the row dirty, because the owner's name and color are
			// shown here.
			this.City.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
		}
		this.selectionClient = client;
		// The spy card is updated now so it is right before the first RefreshContent. NeedRefresh
		// then forces a full repaint on that call.
		this.UpdateSpyCard();
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Each guard allows this to run when nothing is bound. Removing a newly created delegate works
	/// because delegate removal matches on target and method.
	/// </summary>
	public void Unbind()
	{
		this.PlayerController = null;
		this.WorldPositionningService = null;
		if (this.SpyCard != null)
		{
			this.SpyCard.Unbind();
		}
		if (this.City != null)
		{
			if (this.City.Empire != null)
			{
				this.City.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
			}
			this.City.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
			this.City = null;
		}
		if (this.Observer != null)
		{
			this.departmentOfIntelligence = null;
			this.DepartmentOfForeignAffairs = null;
			this.Observer = null;
		}
		this.selectionClient = null;
		GuiSimulation.Instance.Clear();
	}

	/// <summary>
	/// NeedRefresh is cleared before any work, so the early returns below do not cause a retry.
	/// Only a later Refreshed event, OnOrderResponse or Bind sets it again.
	/// </summary>
	public void RefreshContent()
	{
		if (!this.NeedRefresh)
		{
			return;
		}
		this.NeedRefresh = false;
		this.AgeTransform.Enable = true;
		this.AgeTransform.StopSearchingForTooltips = false;
		this.AgeTransform.AgeTooltip.Content = string.Empty;
		this.UpdateSpyCard();
		this.AgeTransform.Visible = true;
		if (this.City != null && this.City.Region != null)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
			Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
			Region region = this.City.Region;
			DepartmentOfTheInterior ownerInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
			float antiSpyLevel = 0.62f;
			this.AntiSpyLevelLabel.Text = GuiFormater.FormatGui(antiSpyLevel, true, true, false, 0);
			// The gauge's right edge is set to 100 times the level, so a level between 0 and 1
			// maps to 0 to 100 percent; the fixed 0.62 gives 62.
			this.AntiSpyLevelGauge.AgeTransform.PercentRight = 100f * antiSpyLevel;
			GuiFaction guiFaction = new GuiFaction(this.City.Empire.Faction);
			// The faction icon text comes before the owner's name. The label and the background
			// both take the owner empire's color.
			this.OwnerLabel.Text = guiFaction.Icon + " " + this.City.Empire.LocalizedName;
			this.OwnerLabel.TintColor = this.City.Empire.Color;
			this.OwnerBackground.TintColor = this.City.Empire.Color;
			IGuiService diplomacyGuiService = Services.GetService<IGuiService>();
			IGuiPanelHelper diplomacyPanelHelper = diplomacyGuiService.GuiPanelHelper;
			Diagnostics.Assert(diplomacyPanelHelper != null, "Unable to access GuiPanelHelper");
			// The relation is read from the observer's foreign affairs toward the city's owner.
			// Without a relation or state, the city name and spy card are not refreshed on this
			// pass.
			DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(this.City.Empire);
			if (diplomaticRelation == null || diplomaticRelation.State == null)
			{
				return;
			}
			GuiElement guiElement;
			// The state's name is the key for the GUI element whose Title becomes the status text.
			// If no element is found, the status label is hidden and the rest of the refresh is
			// skipped.
			if (!diplomacyPanelHelper.TryGetGuiElement(diplomaticRelation.State.Name, out guiElement))
			{
				Diagnostics.LogWarning("Cannot find a GuiElement for the diplomatic relation state {0}", new object[]
				{
					diplomaticRelation.State.Name
				});
				this.DiplomaticStatusNameLabel.AgeTransform.Visible = false;
				return;
			}
			this.DiplomaticStatusNameLabel.Text = guiElement.Title;
			this.CityNameLabel.Text = region.LocalizedName;
			// When this city is the owner's main city, matched by GUID, the localized main-city
			// symbol is put in front of the region name.
			if (ownerInterior != null && ownerInterior.MainCityGUID == this.City.GUID)
			{
				this.CityNameLabel.Text = AgeLocalizer.Instance.LocalizeString("%MainCitySymbol") + this.CityNameLabel.Text;
			}
			this.SpyCard.RefreshContent(false);
		}
	}

	protected virtual void OnDestroy()
	{
		this.Unbind();
	}

	private void City_Refreshed(object sender)
	{
		this.NeedRefresh = true;
	}

	private void OnDoubleClickLineCB(GameObject obj)
	{
		// Writes the shared static on EspionageCityLine, which other rows and the client can read.
		// Then it checks the toggle and tells the client by method name.
		EspionageCityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnDoubleClickCityLine");
		}
	}

	private void OnSwitchLine(GameObject obj)
	{
		EspionageCityLine.CurrentCity = this.City;
		this.SelectionToggle.State = true;
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnSelectCity");
		}
	}

	private void Simulation_Refreshed(object sender)
	{
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Asks the observer's intelligence department for a spy on this city's garrison. If that is
	/// the unit the card already shows, including when both are null, nothing is rebound. Otherwise
	/// the card is bound to the new wrapper, and the inspection button is enabled only when a spy
	/// exists.
	/// </summary>
	private void UpdateSpyCard()
	{
		if (this.SpyCard != null)
		{
			Unit unit = null;
			InfiltrationProcessus.InfiltrationState infiltrationState = InfiltrationProcessus.InfiltrationState.None;
			if (this.departmentOfIntelligence != null)
			{
				this.departmentOfIntelligence.TryGetSpyOnGarrison(this.City, out unit, out infiltrationState);
			}
			if (this.SpyCard.Hero == unit)
			{
				return;
			}
			if (unit != null)
			{
				this.guiSpy = new GuiHero(unit, null);
				if (this.SpyCard.HeroInspectionButton != null)
				{
					this.SpyCard.HeroInspectionButton.AgeTransform.Enable = true;
				}
			}
			else
			{
				this.guiSpy = null;
				if (this.SpyCard.HeroInspectionButton != null)
				{
					this.SpyCard.HeroInspectionButton.AgeTransform.Enable = false;
				}
			}
			this.SpyCard.Bind(this.guiSpy, this.Observer, base.gameObject);
			if (this.SpyCard.HeroInspectionButton != null)
			{
				AgeTooltip ageTooltip = this.SpyCard.HeroInspectionButton.AgeTransform.AgeTooltip;
				if (ageTooltip != null)
				{
					if (this.guiSpy != null)
					{
						// With a spy, the tooltip shows the unit tooltip for that hero, titled
						// with its name. Without one, only the class is cleared.
						ageTooltip.Class = "Unit";
						ageTooltip.ClientData = this.guiSpy;
						ageTooltip.Content = this.guiSpy.Title;
					}
					else
					{
						ageTooltip.Class = string.Empty;
					}
				}
			}
		}
	}

	/// <summary>
	/// Re-enables the row and marks it dirty, then passes the response on to the client.
	/// </summary>
	private void OnOrderResponse(object sender, TicketRaisedEventArgs args)
	{
		this.AgeTransform.Enable = true;
		this.NeedRefresh = true;
		if (this.selectionClient != null)
		{
			this.selectionClient.SendMessage("OnOrderResponse");
		}
	}
}
