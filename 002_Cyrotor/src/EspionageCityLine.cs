/*
 * Drives one sortable row of the espionage city list. Bind attaches the row to a city and the
 * observing empire and subscribes to three events: city property refreshes, garrison changes and
 * owner-empire refreshes. It also binds the governor and spy hero cards and sets up the anti-spy
 * tooltip data. Those events mostly just set NeedRefresh, and RefreshContent does the real work
 * only when that flag is set, rereading infiltration failures, anti-spy level, owner, diplomatic
 * status, name, population and garrison. The City* properties expose sort values, and the static
 * CurrentCity holds the city of the last line selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EspionageCityLine : SortedLine
{
    public Empire Observer { get; set; }

    /// <summary>
    /// Looks the component up on every access; when it is missing the assert fires and null is
    /// still returned.
    /// </summary>
    public override AgeTransform AgeTransform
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

    public City City { get; private set; }

    public IComparable Comparable { get; set; }

    /// <summary>
    /// Shared by every line: the double-click and switch handlers set it to their own city just
    /// before messaging the selection client.
    /// </summary>
    public static City CurrentCity;

    public ConstructionQueue ConstructionQueue { get; private set; }

    /// <summary>
    /// Filled by RefreshContent with the reasons the city cannot be infiltrated; the same list
    /// instance is cleared and reused.
    /// </summary>
    public List<StaticString> Failures
    {
        get
        {
            return this.failures;
        }
    }

    public bool NeedRefresh { get; set; }

    public PlayerController PlayerController { get; private set; }

    public bool ReadOnly { get; set; }

    public HeroCard SpyCard;

    /// <summary>
    /// Localized title of the spy's unit profile GUI element; with no city, no spy hero or no
    /// matching element it falls back to a fixed placeholder string.
    /// </summary>
    public string CitySpy
    {
        get
        {
            if (City != null && SpyCard.Hero != null)
            {
                UnitProfile unitProfile = SpyCard.Hero.UnitDesign as UnitProfile;
                IGuiService service = Services.GetService<IGuiService>();
                GuiElement guiElement;
                if (service.GuiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out guiElement))
                {
                    return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                }
            }
            return "ZZZZZZZ";
        }
    }

    public AgePrimitiveLabel OwnerLabel;
    public AgePrimitiveLabel DiplomaticStatusNameLabel;
    public AgePrimitiveImage OwnerBackground;
    public AgePrimitiveLabel CityTitle;
    public AgePrimitiveLabel PopulationValue;
    public AgeTransform AntiSpyLevelGaugeTooltip;
    public AgePrimitiveLabel AntiSpyLevelLabel;
    public AgePrimitiveImage AntiSpyLevelGauge;

    public string CityOwner
    {
        get
        {
            if (City != null)
            {
                // Reads the owner label as last written by RefreshContent, with
                // backslash-delimited four-digit codes stripped, so the value lags until the next
                // refresh.
                return GetNoSymbolString(this.OwnerLabel.Text);
            }
            return "ZZZZZZZ";
        }
    }

    public string CityName
    {
        get
        {
            if (City != null)
            {
                return GetNoSymbolString(this.CityTitle.Text);
            }
            return "ZZZZZZZ";
        }
    }

    public float CityAntiSpy
    {
        get
        {
            if (City != null)
            {
                // The sort value is the net anti-spy property, while the gauge in RefreshContent
                // shows the gross CityAntiSpy value.
                return City.GetPropertyValue(SimulationProperties.NetCityAntiSpy);
            }
            return 0f;
        }
    }

    public float CityPop
    {
        get
        {
            if (City != null)
            {
                return City.GetPropertyValue(SimulationProperties.Population);
            }
            return 0f;
        }
    }

    public HeroCard HeroCard;

    /// <summary>
    /// Same lookup and fallback as CitySpy, applied to the governor HeroCard.
    /// </summary>
    public string CityGovernor
    {
        get
        {
            if (City != null && HeroCard.Hero != null)
            {
                UnitProfile unitProfile = HeroCard.Hero.UnitDesign as UnitProfile;
                IGuiService service = Services.GetService<IGuiService>();
                GuiElement guiElement;
                if (service.GuiPanelHelper.TryGetGuiElement(unitProfile.ProfileGuiElementName, out guiElement))
                {
                    return AgeLocalizer.Instance.LocalizeString(guiElement.Title);
                }
            }
            return "ZZZZZZZ";
        }
    }

    public AgePrimitiveLabel GarrisonSize;

    public float CityGarrison
    {
        get
        {
            if (City != null)
            {
                // City slots plus militia slots, e.g. 3 city units and 2 militia give 5.
                return this.City.CurrentUnitSlot + (float)this.City.Militia.CurrentUnitSlot;
            }
            return 0f;
        }
    }

    public AgePrimitiveLabel FortificationLabel;

    public float CityFortification
    {
        get
        {
            if (City != null)
            {
                return City.GetPropertyValue(SimulationProperties.CityDefensePoint);
            }
            return 0f;
        }
    }

    public IWorldPositionningService WorldPositionningService { get; set; }

    private DepartmentOfForeignAffairs DepartmentOfForeignAffairs { get; set; }

    public AgeControlToggle SelectionToggle;

    public AgeControlButton DoubleClickButton;

    public AgeTransform TooltipDummy;

    private GuiHero guiHero;

    private GuiHero guiSpy;

    private GameObject selectionClient;

    private DepartmentOfIntelligence departmentOfIntelligence;


    private SimulationPropertyTooltipData antiSpyData;

    static EspionageCityLine()
    {
    }

    /// <summary>
    /// Binding the already bound city returns before anything changes, so handlers are never
    /// attached twice; a different city is unbound first. With a null observer the intelligence and
    /// foreign affairs departments are not looked up.
    /// </summary>
    public void Bind(City city, Empire observer, GameObject client)
    {
        if (City == city)
        {
            return;
        }
        if (City != null)
        {
            Unbind();
        }
        Observer = observer;
        if (Observer != null)
        {
            this.departmentOfIntelligence = Observer.GetAgency<DepartmentOfIntelligence>();
            DepartmentOfForeignAffairs = Observer.GetAgency<DepartmentOfForeignAffairs>();
        }
        City = city;
        // Each of these subscriptions is removed in Unbind; the handlers mark the row for the next
        // RefreshContent, and City_Refreshed also rebinds the governor card.
        City.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
        City.StandardUnitCollectionChange += new CollectionChangeEventHandler(this.Garrison_Refreshed);
        if (City.Empire != null)
        {
            City.Empire.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
        }
        if (HeroCard != null)
        {
            // The governor's inspection button is disabled in both branches; only the tooltip
            // differs, taking the Unit class and the GuiHero when a hero exists.
            if (City.Hero != null)
            {
                guiHero = new GuiHero(City.Hero, null);
                if (HeroCard.HeroInspectionButton != null)
                {
                    HeroCard.HeroInspectionButton.AgeTransform.Enable = false;
                }
            }
            else
            {
                guiHero = null;
                if (HeroCard.HeroInspectionButton != null)
                {
                    HeroCard.HeroInspectionButton.AgeTransform.Enable = false;
                }
            }
            HeroCard.Bind(guiHero, City.Empire, base.gameObject);
            if (HeroCard.HeroInspectionButton != null)
            {
                AgeTooltip ageTooltip = HeroCard.HeroInspectionButton.AgeTransform.AgeTooltip;
                if (ageTooltip != null)
                {
                    if (guiHero != null)
                    {
                        ageTooltip.Class = "Unit";
                        ageTooltip.ClientData = guiHero;
                        ageTooltip.Content = guiHero.Title;
                    }
                    else
                    {
                        ageTooltip.Class = string.Empty;
                    }
                }
            }
        }
        selectionClient = client;
        UpdateSpyCard();
        // Names the net anti-spy property plus a comma list of three property names, the last
        // prefixed with '!'; its Context stays null until RefreshContent sets it to the city.
        antiSpyData = new SimulationPropertyTooltipData(SimulationProperties.NetCityAntiSpy,
            string.Format("{0},{1},!{2}", SimulationProperties.NetCityAntiSpy, SimulationProperties.CityAntiSpy, SimulationProperties.CityAntiSpyUpkeep), null);
        antiSpyData.StockName = SimulationProperties.NetCityAntiSpy;
        if (AntiSpyLevelGaugeTooltip.AgeTooltip != null)
        {
            AntiSpyLevelGaugeTooltip.AgeTooltip.Class = "AntiSpy";
            AntiSpyLevelGaugeTooltip.AgeTooltip.Content = "%EspionageAntiSpyDescription";
            AntiSpyLevelGaugeTooltip.AgeTooltip.ClientData = antiSpyData;
        }
        if (AntiSpyLevelLabel.AgeTransform.AgeTooltip != null)
        {
            AntiSpyLevelLabel.AgeTransform.AgeTooltip.Class = "AntiSpy";
            AntiSpyLevelLabel.AgeTransform.AgeTooltip.Content = "%EspionageAntiSpyDescription";
            AntiSpyLevelLabel.AgeTransform.AgeTooltip.ClientData = antiSpyData;
        }
        // Makes the first RefreshContent after binding redraw the row.
        NeedRefresh = true;
    }
    /// <summary>
    /// Every release is guarded by a null check, so OnDestroy can call this on an unbound line.
    /// Removing a freshly built delegate works because C# delegate equality compares target and
    /// method.
    /// </summary>
    public void Unbind()
    {
        PlayerController = null;
        WorldPositionningService = null;
        if (HeroCard != null)
        {
            HeroCard.Unbind();
        }
        if (SpyCard != null)
        {
            SpyCard.Unbind();
        }
        if (City != null)
        {
            if (City.Empire != null)
            {
                // The empire handler is removed while City is still set; City is nulled only after
                // all three removals.
                City.Empire.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Simulation_Refreshed);
            }
            City.StandardUnitCollectionChange -= new CollectionChangeEventHandler(this.Garrison_Refreshed);
            City.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.City_Refreshed);
            City = null;
        }
        if (Observer != null)
        {
            this.departmentOfIntelligence = null;
            DepartmentOfForeignAffairs = null;
            Observer = null;
        }
        selectionClient = null;
        if (antiSpyData != null)
        {
            antiSpyData.Context = null;
            antiSpyData = null;
        }
        GuiSimulation.Instance.Clear();
    }
    /// <summary>
    /// Clears NeedRefresh first, so an event raised during the refresh schedules another pass. The
    /// intelligence and foreign affairs departments are used without null checks, so a prior Bind
    /// with a non-null observer is required.
    /// </summary>
    public void RefreshContent()
    {
        if (!this.NeedRefresh)
        {
            return;
        }
        this.NeedRefresh = false;
        float infiltrationCost = 0f;
        this.failures.Clear();
        // Failures is cleared and refilled by CanBeInfiltrate, and its boolean result is stored in
        // ReadOnly.
        ReadOnly = this.departmentOfIntelligence.CanBeInfiltrate(this.City, out infiltrationCost, this.failures);
        this.AgeTransform.Enable = true;
        this.AgeTransform.StopSearchingForTooltips = false;
        this.AgeTransform.AgeTooltip.Content = string.Empty;
        this.GarrisonSize.TintColor = Color.white;
        this.HeroCard.HeroPortrait.TintColor = Color.white;
        // Rebinds the spy card only when the garrison spy differs from the one it holds.
        this.UpdateSpyCard();
        this.AgeTransform.Visible = true;
        if (this.City != null && this.City.Region != null)
        {
            IGuiService service = Services.GetService<IGuiService>();
            IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
            Region region = this.City.Region;
            DepartmentOfTheInterior departmentOfTheInterior = this.City.Empire.GetAgency<DepartmentOfTheInterior>();
            float antiSpyRatio = 0f;
            // Scaled by 0.01: a CityAntiSpy of 45 gives a ratio of 0.45 for the label and a
            // PercentRight of 45 on the gauge.
            antiSpyRatio = this.City.GetPropertyValue(SimulationProperties.CityAntiSpy) * 0.01f;
            this.AntiSpyLevelLabel.Text = GuiFormater.FormatGui(antiSpyRatio, true, true, false, 0);
            this.AntiSpyLevelGauge.AgeTransform.PercentRight = 100f * antiSpyRatio;
            if (antiSpyData != null)
            {
                antiSpyData.Context = City;
            }
            GuiFaction guiFaction = new GuiFaction(this.City.Empire.Faction);
            this.OwnerLabel.Text = guiFaction.Icon + " " + this.City.Empire.LocalizedName;
            this.OwnerLabel.TintColor = this.City.Empire.Color;
            this.OwnerBackground.TintColor = this.City.Empire.Color;
            IGuiPanelHelper relationGuiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
            Diagnostics.Assert(relationGuiPanelHelper != null, "Unable to access GuiPanelHelper");
            DiplomaticRelation diplomaticRelation = DepartmentOfForeignAffairs.GetDiplomaticRelation(this.City.Empire);
            // Without a relation or state, or, below, with an unknown state (which also hides the
            // status label), the refresh stops. Name, population, hero cards, garrison and
            // fortification then keep their earlier values, and the HeroCard disable at the end is
            // skipped.
            if (diplomaticRelation == null || diplomaticRelation.State == null)
            {
                return;
            }
            GuiElement guiElement;
            if (!relationGuiPanelHelper.TryGetGuiElement(diplomaticRelation.State.Name, out guiElement))
            {
                Diagnostics.LogWarning("Cannot find a GuiElement for the diplomatic relation state {0}", new object[]
                {
                    diplomaticRelation.State.Name
                });
                this.DiplomaticStatusNameLabel.AgeTransform.Visible = false;
                return;
            }
            this.DiplomaticStatusNameLabel.Text = guiElement.Title;
            this.CityTitle.Text = region.LocalizedName;
            // The owner's main city gets the localized main-city symbol in front of the region
            // name.
            if (departmentOfTheInterior != null && departmentOfTheInterior.MainCityGUID == this.City.GUID)
            {
                this.CityTitle.Text = AgeLocalizer.Instance.LocalizeString("%MainCitySymbol") + this.CityTitle.Text;
            }
            this.RefreshPopulationCount();
            float population = this.City.GetPropertyValue(SimulationProperties.Population);
            float increaseGrowthLimit;
            float decreaseGrowthLimit;
            departmentOfTheInterior.GetGrowthLimits(population, out decreaseGrowthLimit, out increaseGrowthLimit);
            this.HeroCard.RefreshContent(false);
            this.SpyCard.RefreshContent(false);
            // Shows current over maximum with city and militia summed, e.g. 3+2 used of 4+4 slots
            // reads 5/8.
            this.GarrisonSize.Text = GuiFormater.FormatGui(this.City.CurrentUnitSlot + this.City.Militia.CurrentUnitSlot) + "/" + GuiFormater.FormatGui(this.City.MaximumUnitSlot + this.City.Militia.MaximumUnitSlot);
            this.FortificationLabel.Text = GuiFormater.FormatGui(this.City.GetPropertyValue(SimulationProperties.CityDefensePoint), false, true, false, 1);
        }
        // Reached when the city or its region is null, as well as after a full refresh.
        if (HeroCard != null)
        {
            HeroCard.AgeTransform.Enable = false;
        }
    }

    protected virtual void OnDestroy()
    {
        this.Unbind();
    }

    /// <summary>
    /// Rebinds the governor card on every city refresh so a changed hero shows up.
    /// </summary>
    private void City_Refreshed(object sender)
    {
        this.HeroCard.Bind(this.City.Hero, null, null);
        this.NeedRefresh = true;
    }

    private void Garrison_Refreshed(object sender, CollectionChangeEventArgs e)
    {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Differs from OnSwitchLine only in the message sent. CurrentCity is set even when the
    /// selection toggle is disabled, but the toggle state and the message depend on it being
    /// enabled.
    /// </summary>
    private void OnDoubleClickLineCB(GameObject obj)
    {
        CurrentCity = this.City;
        if (this.SelectionToggle.AgeTransform.Enable)
        {
            this.SelectionToggle.State = true;
            if (this.selectionClient != null)
            {
                // Unity's SendMessage calls the named method on every MonoBehaviour of the client
                // object.
                this.selectionClient.SendMessage("OnDoubleClickCityLine");
            }
        }
    }

    private void OnSwitchLine(GameObject obj)
    {
        CurrentCity = this.City;
        if (this.SelectionToggle.AgeTransform.Enable)
        {
            this.SelectionToggle.State = true;
            if (this.selectionClient != null)
            {
                this.selectionClient.SendMessage("OnSelectCity");
            }
        }
    }

    private void RefreshPopulationCount()
    {
        float population = this.City.GetPropertyValue(SimulationProperties.Population);
        float populationBonus = this.City.GetPropertyValue(SimulationProperties.PopulationBonus);
        this.PopulationValue.Text = GuiFormater.FormatGui(population, false, true, false, 1) + " + " + GuiFormater.FormatGui(populationBonus, false, true, false, 1);
    }

    private void Simulation_Refreshed(object sender)
    {
        this.NeedRefresh = true;
    }

    /// <summary>
    /// Asks the intelligence department for a spy in this city's garrison; with no department the
    /// spy stays null. A card already holding that unit is left alone. Otherwise the spy is wrapped
    /// in a GuiHero, inspection is enabled only when a spy exists, and the tooltip is set to match.
    /// </summary>
    private void UpdateSpyCard()
    {
        if (this.SpyCard != null)
        {
            Unit spy = null;
            InfiltrationProcessus.InfiltrationState infiltrationState = InfiltrationProcessus.InfiltrationState.None;
            if (this.departmentOfIntelligence != null)
            {
                this.departmentOfIntelligence.TryGetSpyOnGarrison(this.City, out spy, out infiltrationState);
            }
            if (this.SpyCard.Hero == spy)
            {
                return;
            }
            if (spy != null)
            {
                this.guiSpy = new GuiHero(spy, null);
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

    private List<StaticString> failures = new List<StaticString>();

    /// <summary>
    /// Removes each sequence of a backslash, four digits and a backslash anywhere in the text,
    /// leaving everything around it unchanged.
    /// </summary>
    private string GetNoSymbolString(string str)
    {
        string temp = "\\\\\\d{4}\\\\";
        
        return Regex.Replace(str, temp, string.Empty);
    }
}
