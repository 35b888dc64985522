/*
 * Shows one spy hero's espionage status on a card. Bind stores the hero and its empire, subscribes
 * to the empire's intelligence agency events and wires the tooltip data, then RefreshContent fills
 * the labels from the garrison the agency reports for the spy. Any infiltration level, state or
 * seniority event carrying this spy's GUID triggers another refresh. While infiltration is ongoing
 * the card shows a turn countdown and disables the hero toggle; otherwise it builds a row of
 * infiltration level items through RefreshChild. Unbind undoes the subscriptions and clears the
 * tooltip contexts and bound references, so it pairs with each Bind.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpyCard : MonoBehaviour
{
    public AgeTransform AgeTransform;
    public HeroCard HeroCard;

    public AgePrimitiveLabel TargetCityLabel;
    public AgePrimitiveLabel TargetEmpireLabel;
    public AgePrimitiveLabel InfiltrationStatus;

    public AgeTransform SpyingGroup;
    public AgeTransform InfiltrationLevelTable;
    public Transform InfiltrationLevelPrefab;
    public AgePrimitiveLabel InfiltrationLevelCurrent;
    public AgePrimitiveLabel InfiltrationNextLevel;
    public AgePrimitiveLabel InfiltrationSeniorityValue;
    public Color MasteredLevelColor;
    public Color UnmasteredLevelColor;
    public AgeTransform InfiltrationGroup;
    public AgeTransform AntiSpyGaugeTooltip;
    public AgePrimitiveLabel AntiSpyLabel;
    public AgeTransform AntiSpyGauge;

    /// <summary>
    /// Level reported for the spy by the intelligence agency. RefreshContent sets it before
    /// refreshing the level table because RefreshChild compares each item index against it.
    /// </summary>
    private int currentInfiltrationLevel;

    /// <summary>
    /// Created in Bind and passed to RefreshChildrenIList; Unbind sets it to null.
    /// </summary>
    private AgeTransform.RefreshTableItem<int> refreshChildrenIListDelegate;

    private DepartmentOfIntelligence departmentOfIntelligence;

    /// <summary>
    /// Shared by the anti-spy gauge tooltip and the anti-spy label tooltip, so setting its Context
    /// in RefreshContent updates both.
    /// </summary>
    private SimulationPropertyTooltipData antiSpyData;

    /// <summary>
    /// Holds the indices 0 to count minus one that are fed to the level table; it is cleared and
    /// refilled on each refresh.
    /// </summary>
    private List<int> infiltrationsList = new List<int>();

    public Unit Spy { get; private set; }

    public Empire Owner { get; private set; }

    /// <summary>
    /// Must run before RefreshContent, which reads Owner, Spy and the cached agency. All three
    /// subscriptions share one handler, and that handler ignores events for other heroes.
    /// </summary>
    public void Bind(Unit hero, Empire empire, GameObject client)
    {
        this.Spy = hero;
        this.Owner = empire;
        this.departmentOfIntelligence = this.Owner.GetAgency<DepartmentOfIntelligence>();
        this.departmentOfIntelligence.InfiltrationLevelChange += new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
        this.departmentOfIntelligence.InfiltrationStateChange += new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
        this.departmentOfIntelligence.InfiltrationSeniorityChange += new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
        this.HeroCard.Bind(this.Spy, empire, client);
        this.refreshChildrenIListDelegate = new AgeTransform.RefreshTableItem<int>(this.RefreshChild);
        if (this.InfiltrationGroup != null && this.InfiltrationGroup.AgeTooltip != null)
        {
            this.InfiltrationGroup.AgeTooltip.Class = "FIDSDescription";
            this.InfiltrationGroup.AgeTooltip.Content = "%EspionageInfiltrationLevelDescription";
            // The infiltration tooltip tracks the net infiltration point property, with the
            // infiltration point resource as its stock; its Context is set later to the spied
            // garrison.
            var simulationPropertyTooltipData = new SimulationPropertyTooltipData(SimulationProperties.NetInfiltrationPoint, string.Format("{0}", SimulationProperties.NetInfiltrationPoint), null);
            simulationPropertyTooltipData.StockName = DepartmentOfTheTreasury.Resources.InfiltrationPoint;
            this.InfiltrationGroup.AgeTooltip.ClientData = simulationPropertyTooltipData;
        }

        // Lists the net, gross and upkeep anti-spy property names for the tooltip; RefreshContent
        // fills its Context with the target city.
        this.antiSpyData = new SimulationPropertyTooltipData(SimulationProperties.NetCityAntiSpy, string.Format("{0},{1},!{2}", SimulationProperties.NetCityAntiSpy, SimulationProperties.CityAntiSpy, SimulationProperties.CityAntiSpyUpkeep), null);
        this.antiSpyData.StockName = SimulationProperties.NetCityAntiSpy;
        if (this.AntiSpyGaugeTooltip.AgeTooltip != null)
        {
            this.AntiSpyGaugeTooltip.AgeTooltip.Class = "AntiSpy";
            this.AntiSpyGaugeTooltip.AgeTooltip.Content = "%EspionageAntiSpyDescription";
            this.AntiSpyGaugeTooltip.AgeTooltip.ClientData = this.antiSpyData;
        }

        if (this.AntiSpyLabel.AgeTransform.AgeTooltip != null)
        {
            this.AntiSpyLabel.AgeTransform.AgeTooltip.Class = "AntiSpy";
            this.AntiSpyLabel.AgeTransform.AgeTooltip.Content = "%EspionageAntiSpyDescription";
            this.AntiSpyLabel.AgeTransform.AgeTooltip.ClientData = this.antiSpyData;
        }

        // Fills the card immediately, so it doesn't wait for the first agency event.
        this.RefreshContent();
    }

    /// <summary>
    /// Does nothing beyond refreshing the hero card unless the agency returns a non-null City
    /// garrison for the spy; otherwise labels from an earlier refresh stay as they were.
    /// </summary>
    public void RefreshContent()
    {
        this.HeroCard.RefreshContent(false);
        DepartmentOfIntelligence intelligence = this.Owner.GetAgency<DepartmentOfIntelligence>();
        IGarrison garrison = null;
        InfiltrationProcessus.InfiltrationState infiltrationState;
        if (intelligence.TryGetGarrisonForSpy(this.Spy, out garrison, out infiltrationState))
        {
            if (garrison != null)
            {
                if (garrison is City)
                {
                    City city = garrison as City;
                    GuiEmpire guiEmpire = new GuiEmpire(garrison.Empire);
                    this.TargetEmpireLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageTargetEmpireFormat"), guiEmpire.GetColorizedLocalizedNameAndFaction(this.Owner, false));
                    float antiSpy = 0f;
                    // The raw value drives the gauge, while the label receives it scaled by 0.01:
                    // a city value of 40 gives the gauge 40 and the formatter 0.4.
                    antiSpy = city.GetPropertyValue(SimulationProperties.CityAntiSpy);
                    this.AntiSpyLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageAntiSpyFormat"), GuiFormater.FormatGui(antiSpy * 0.01f, true, true, false, 0));
                    this.AntiSpyGauge.PercentRight = antiSpy;
                    // Matched by GUID in the agency's spied garrison list; it becomes the
                    // infiltration tooltip context and supplies the seniority value below.
                    SpiedGarrison spiedGarrison = intelligence.SpiedGarrisons.Find((SpiedGarrison match) => match.GUID == garrison.GUID);
                    if (this.InfiltrationGroup.AgeTooltip != null)
                    {
                        SimulationPropertyTooltipData simulationPropertyTooltipData = this.InfiltrationGroup.AgeTooltip.ClientData as SimulationPropertyTooltipData;
                        if (simulationPropertyTooltipData != null)
                        {
                            simulationPropertyTooltipData.Context = spiedGarrison;
                        }
                    }

                    if (this.antiSpyData != null)
                    {
                        this.antiSpyData.Context = city;
                    }

                    // During ongoing infiltration the spying details are hidden and the hero
                    // toggle is disabled; any other state shows the level table and enables the
                    // toggle.
                    if (infiltrationState == InfiltrationProcessus.InfiltrationState.OnGoing)
                    {
                        this.TargetCityLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageTargetCityInfiltratingFormat"), GuiEmpire.Colorize(guiEmpire.Empire, (garrison as City).LocalizedName));
                        this.SpyingGroup.Visible = false;
                        this.HeroCard.HeroToggle.AgeTransform.Enable = false;
                        this.InfiltrationStatus.AgeTransform.Visible = true;
                        // A siege by another empire replaces the turn countdown; a siege by the
                        // owner itself does not.
                        if (city.BesiegingEmpire != null && city.BesiegingEmpire != this.Owner)
                        {
                            this.InfiltrationStatus.Text = AgeLocalizer.Instance.LocalizeString("%EspionageInfiltratingStatusSiege");
                        }
                        else
                        {
                            int remainingTurns = DepartmentOfIntelligence.InfiltrationRemainingTurns(this.Spy);
                            // Counts above 1 use the plural format; anything else, including 1 or
                            // 0, uses the single one.
                            if (remainingTurns > 1)
                            {
                                this.InfiltrationStatus.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInfiltratingStatusPluralFormat"), remainingTurns);
                            }
                            else
                            {
                                this.InfiltrationStatus.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageInfiltratingStatusSingleFormat"), remainingTurns);
                            }
                        }
                    }
                    else
                    {
                        this.TargetCityLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageTargetCitySpyingFormat"), GuiEmpire.Colorize(guiEmpire.Empire, (garrison as City).LocalizedName));
                        this.SpyingGroup.Visible = true;
                        this.HeroCard.HeroToggle.AgeTransform.Enable = true;
                        this.InfiltrationStatus.AgeTransform.Visible = false;
                        this.currentInfiltrationLevel = 0;
                        int infiltrationLevelCount;
                        // Fills currentInfiltrationLevel and the total level count. With a count
                        // of 3 the list becomes 0, 1, 2 and the table gets three items.
                        this.departmentOfIntelligence.GetHeroinfiltrationLevel(Spy, out this.currentInfiltrationLevel, out infiltrationLevelCount);
                        this.infiltrationsList.Clear();
                        int level;
                        for (level = 0; level < infiltrationLevelCount; level++)
                        {
                            this.infiltrationsList.Add(level);
                        }

                        this.InfiltrationLevelTable.Width = 0f;
                        this.InfiltrationLevelTable.ReserveChildren(this.infiltrationsList.Count, this.InfiltrationLevelPrefab, "Action");
                        // RefreshChild runs for each list entry with its level index, so
                        // currentInfiltrationLevel must already be set here.
                        this.InfiltrationLevelTable.RefreshChildrenIList<int>(this.infiltrationsList, this.refreshChildrenIListDelegate, true, false);
                        this.InfiltrationLevelTable.ArrangeChildren();
                        this.InfiltrationSeniorityValue.Text = spiedGarrison.GetPropertyValue(SimulationProperties.Seniority).ToString();
                        int heroNumberOfTurnBeforeInfiltrationLevel = intelligence.GetHeroNumberOfTurnBeforeInfiltrationLevel(this.Spy);
                        if (heroNumberOfTurnBeforeInfiltrationLevel > 1)
                        {
                            // int.MaxValue is treated as no upcoming level and shows an empty
                            // label; for example, 4 uses the plural format and 1 the single one.
                            if (heroNumberOfTurnBeforeInfiltrationLevel == int.MaxValue)
                            {
                                this.InfiltrationNextLevel.Text = string.Empty;
                            }
                            else
                            {
                                this.InfiltrationNextLevel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageNextInfiltrationLevelPluralFormat"), heroNumberOfTurnBeforeInfiltrationLevel);
                            }
                        }
                        else
                        {
                            this.InfiltrationNextLevel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EspionageNextInfiltrationLevelSingleFormat"), heroNumberOfTurnBeforeInfiltrationLevel);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses Bind. Removing a newly constructed handler works because delegates on the same
    /// instance and method compare equal. Clearing Context on both tooltip data objects stops them
    /// from pointing at the last garrison and city.
    /// </summary>
    public void Unbind()
    {
        this.refreshChildrenIListDelegate = null;
        this.HeroCard.Unbind();
        if (this.departmentOfIntelligence != null)
        {
            this.departmentOfIntelligence.InfiltrationLevelChange -= new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
            this.departmentOfIntelligence.InfiltrationStateChange -= new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
            this.departmentOfIntelligence.InfiltrationSeniorityChange -= new EventHandler<InfiltrationEventArgs>(this.DepartmentOfIntelligence_UpdateSpy);
        }

        if (this.InfiltrationGroup.AgeTooltip != null)
        {
            SimulationPropertyTooltipData simulationPropertyTooltipData = this.InfiltrationGroup.AgeTooltip.ClientData as SimulationPropertyTooltipData;
            if (simulationPropertyTooltipData != null)
            {
                simulationPropertyTooltipData.Context = null;
            }
        }

        if (this.antiSpyData != null)
        {
            this.antiSpyData.Context = null;
            this.antiSpyData = null;
        }

        this.Owner = null;
        this.Spy = null;
    }

    /// <summary>
    /// Agency events cover every hero of the owner, so only events whose HeroGuid matches this spy
    /// trigger a refresh, and a null Spy blocks any refresh.
    /// </summary>
    private void DepartmentOfIntelligence_UpdateSpy(object sender, InfiltrationEventArgs e)
    {
        if (this.Spy != null && e.HeroGuid == this.Spy.GUID)
        {
            this.RefreshContent();
        }
    }

    /// <summary>
    /// Takes the player to the spy's target. If another screen is current, it opens the game world
    /// screen first, then selects and centers the view on the city.
    /// </summary>
    private void OnInspectCityCB(GameObject obj)
    {
        DepartmentOfIntelligence intelligence = this.Owner.GetAgency<DepartmentOfIntelligence>();
        InfiltrationProcessus.InfiltrationState infiltrationState;
        IGarrison garrison = null;
        if (intelligence.TryGetGarrisonForSpy(this.Spy, out garrison, out infiltrationState) && garrison != null)
        {
            City city = garrison as City;
            if (!(GuiScreen.CurrentScreen is GameWorldScreen))
            {
                IGuiService guiService = Services.GetService<IGuiService>();
                (guiService.GetGuiPanel<GameWorldScreen>()).Show(new object[0]);
            }

            IViewService viewService = Services.GetService<IViewService>();
            if (viewService != null)
            {
                viewService.SelectAndCenter(city, true);
            }
        }
    }

    /// <summary>
    /// Item indices below currentInfiltrationLevel count as mastered. With a level of 2, items 0
    /// and 1 get the mastered color with black rank text, and item 2 gets the unmastered color with
    /// white text. Ranks are shown one-based, so index 0 reads 1.
    /// </summary>
    private void RefreshChild(AgeTransform tableitem, int infiltrationLevel, int index)
    {
        InfiltrationLevel infiltrationLevelItem = tableitem.GetComponent<InfiltrationLevel>();
        if (infiltrationLevelItem != null)
        {
            if (this.currentInfiltrationLevel > infiltrationLevel)
            {
                infiltrationLevelItem.Background.TintColor = this.MasteredLevelColor;
                infiltrationLevelItem.Rank.TintColor = Color.black;
            }
            else
            {
                infiltrationLevelItem.Background.TintColor = this.UnmasteredLevelColor;
                infiltrationLevelItem.Rank.TintColor = Color.white;
            }

            infiltrationLevelItem.Rank.Text = GuiFormater.FormatGui(infiltrationLevel + 1);
        }
    }

    /// <summary>
    /// Opens the hero inspection panel for the spy, adding the readonly argument when its garrison
    /// is in an encounter or the spy is captured.
    /// </summary>
    private void OnDoubleClickCB(GameObject control)
    {
        IGuiService guiService = Services.GetService<IGuiService>();
        IGuiPanelHelper guiPanelHelper = guiService.GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
        if ((this.Spy.Garrison != null && this.Spy.Garrison.IsInEncounter) || DepartmentOfEducation.IsCaptured(this.Spy))
        {
            (guiService.GetGuiPanel<HeroInspectionModalPanel>()).Show(new object[]
            {
                this.Spy,
                "readonly"
            });
            return;
        }

        (guiService.GetGuiPanel<HeroInspectionModalPanel>()).Show(new object[]
        {
            this.Spy
        });
    }
}
