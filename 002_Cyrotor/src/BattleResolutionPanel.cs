/*
 * Shows the live state of a battle from the active player's side: contender icons, units present
 * and in reserve, a two-sector strength gauge, the phase label, round progress and a waiting
 * caption. Bind captures the player's empire, splits the encounter's contenders into allies and
 * enemies, and takes icons, names and colours from the first contender of each side.
 * RefreshContent rebuilds the lists of living units, subscribing to each unit's property changes,
 * and redraws every element from them. Round updates, contender state changes and unit property
 * changes call back into the refresh, and OnHide unbinds everything.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class BattleResolutionPanel : GuiPanel
{
    private const float Spread = 80f;

    public AgePrimitiveLabel BattleStateTitle;

    public AgeTransform DurationProgress;

    public AgePrimitiveLabel BattlePhaseLabel;

    public AgePrimitiveImage[] ContenderIcons;

    public AgePrimitiveLabel[] ContenderTitle;

    public AgePrimitiveLabel[] ContenderUnitsNumber;

    public AgePrimitiveSector[] GaugeBack;

    public AgePrimitiveSector[] Gauge;

    public AgeTransform Caption;

    public AgePrimitiveLabel CaptionTitle;

    private Encounter encounter;

    /// <summary>
    /// Set in Bind from the player's empire; RefreshContent reads them, so refreshing before Bind
    /// returns early only because Encounter is still null.
    /// </summary>
    private List<Contender> alliedContenders;

    private List<Contender> enemyContenders;

    private GuiGarrison firstAlliedGuiGarrison;

    private GuiGarrison firstEnemyGuiGarrison;

    private Color allyColor;

    private Color enemyColor;

    /// <summary>
    /// These four lists hold only units with health above zero and are also the set of units this
    /// panel is subscribed to; ClearListOfEncounterUnits unsubscribes before emptying them.
    /// </summary>
    private List<EncounterUnit> alliedPresentEncounterUnits = new List<EncounterUnit>();

    private List<EncounterUnit> alliedReinforcementEncounterUnits = new List<EncounterUnit>();

    private List<EncounterUnit> enemyPresentEncounterUnits = new List<EncounterUnit>();

    private List<EncounterUnit> enemyReinforcementEncounterUnits = new List<EncounterUnit>();

    /// <summary>
    /// Stays false after Bind until the first round update, so the round progress bar is left alone
    /// until the encounter has reported a round.
    /// </summary>
    public bool Synchronized { get; set; }

    public Encounter Encounter
    {
        get
        {
            return encounter;
        }
        // Moves the round and contender-state handlers from the old encounter to the new one, so
        // events from a previous battle stop reaching the panel.
        private set
        {
            if (encounter != null)
            {
                encounter.RoundUpdate -= Encounter_RoundUpdate;
                encounter.ContenderStateChange -= Encounter_ContenderStateChange;
            }
            encounter = value;
            if (encounter != null)
            {
                encounter.RoundUpdate += Encounter_RoundUpdate;
                encounter.ContenderStateChange += Encounter_ContenderStateChange;
            }
        }
    }

    public Empire PlayerEmpire { get; private set; }

    public void Bind(Encounter encounter)
    {
        if (Encounter != null)
        {
            Unbind();
        }
        Encounter = encounter;
        IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Cyrotor.Diagnostics.Assert(playerControllerRepositoryService != null);
        PlayerEmpire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
        alliedContenders = new List<Contender>(Encounter.GetAlliedContendersFromEmpire(PlayerEmpire));
        enemyContenders = new List<Contender>(Encounter.GetEnemiesContenderFromEmpire(PlayerEmpire));
        // Index 0 requires at least one allied and one enemy contender; the first of each side
        // alone supplies the icons, names and colours.
        firstAlliedGuiGarrison = new GuiGarrison(alliedContenders[0]);
        firstEnemyGuiGarrison = new GuiGarrison(enemyContenders[0]);
        allyColor = firstAlliedGuiGarrison.GetEmpireColor(PlayerEmpire);
        enemyColor = firstEnemyGuiGarrison.GetEmpireColor(PlayerEmpire);
        Synchronized = false;
    }

    public void Unbind()
    {
        allyColor = Color.white;
        enemyColor = Color.white;
        // Each clear unsubscribes from the units before emptying the list, so no unit keeps a
        // handler pointing at this panel after Unbind.
        ClearListOfEncounterUnits(alliedPresentEncounterUnits);
        ClearListOfEncounterUnits(alliedReinforcementEncounterUnits);
        ClearListOfEncounterUnits(enemyPresentEncounterUnits);
        ClearListOfEncounterUnits(enemyReinforcementEncounterUnits);
        alliedContenders = null;
        enemyContenders = null;
        firstAlliedGuiGarrison = null;
        firstEnemyGuiGarrison = null;
        PlayerEmpire = null;
        Encounter = null;
    }

    public override void RefreshContent()
    {
        if (Encounter == null || Encounter.EncounterState == EncounterState.Invalid)
        {
            return;
        }
        BuildListOfEncounterUnits(alliedContenders, ref alliedPresentEncounterUnits, ref alliedReinforcementEncounterUnits);
        BuildListOfEncounterUnits(enemyContenders, ref enemyPresentEncounterUnits, ref enemyReinforcementEncounterUnits);
        RefreshContenderIcons();
        RefreshUnitNumbers();
        RefreshStrengthGauges();
        RefreshCaption();
        // The phase index is zero-based, so it is shown plus one, e.g. index 1 of 3 phases reads
        // as phase 2 of 3.
        BattlePhaseLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%BattlePhaseTitle"), Encounter.BattlePhaseIndex + 1, Encounter.BattleSequence.BattlePhases.Length);
        BattlePhaseLabel.AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%BattlePhaseDescription"), Encounter.BattlePhaseIndex + 1, Encounter.BattleSequence.BattlePhases.Length);
        if (Synchronized)
        {
            // A negative round index means no round has started yet, and the bar is set to 100
            // percent.
            if (Encounter.BattleRoundIndex < 0)
            {
                DurationProgress.PercentRight = 100f;
            }
            else
            {
                // 100f makes the product a float before the division, e.g. round index 2 of 5
                // rounds gives 40 percent instead of a truncated integer.
                DurationProgress.PercentRight = 100f * Encounter.BattleRoundIndex / Encounter.BattlePhase.NumberOfRounds;
            }
        }
    }

    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        base.GuiService.GetGuiPanel<BattleStateMessagePanel>().Show();
        base.GuiService.GetGuiPanel<BattleStateMessagePanel>().RefreshContent();
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        Unbind();
        yield return base.OnHide(instant);
    }

    private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
    {
        RefreshCaption();
    }

    /// <summary>
    /// A round update is the first sign the encounter is running rounds, so it turns on the
    /// progress bar for this and later refreshes.
    /// </summary>
    private void Encounter_RoundUpdate(object sender, RoundUpdateEventArgs e)
    {
        Synchronized = true;
        RefreshContent();
    }

    /// <summary>
    /// Any property change on a tracked unit redraws the panel, which also rebuilds the lists and
    /// their subscriptions.
    /// </summary>
    private void EncounterUnit_SimulationPropertyChanged(object sender, EncounterUnitPropertyChangedEventArgs e)
    {
        RefreshContent();
    }

    private void BuildListOfEncounterUnits(List<Contender> contenders, ref List<EncounterUnit> presentUnits, ref List<EncounterUnit> reinforcementUnits)
    {
        // Clearing first unsubscribes from the previous units, so a unit kept in the rebuilt list
        // is never subscribed twice.
        ClearListOfEncounterUnits(presentUnits);
        ClearListOfEncounterUnits(reinforcementUnits);
        for (int i = 0; i < contenders.Count; i++)
        {
            for (int j = 0; j < contenders[i].EncounterUnits.Count; j++)
            {
                EncounterUnit encounterUnit = contenders[i].EncounterUnits[j];
                // Units at zero health or below get no subscription and count neither as present
                // nor as reinforcement.
                if (encounterUnit.GetPropertyValue(SimulationProperties.Health) > 0f)
                {
                    encounterUnit.SimulationPropertyChanged += EncounterUnit_SimulationPropertyChanged;
                    // Units on the battlefield count as present; the rest count as reinforcements.
                    if (encounterUnit.IsOnBattlefield)
                    {
                        presentUnits.Add(encounterUnit);
                    }
                    else
                    {
                        reinforcementUnits.Add(encounterUnit);
                    }
                }
            }
        }
    }

    private void ClearListOfEncounterUnits(List<EncounterUnit> encounterUnits)
    {
        for (int i = 0; i < encounterUnits.Count; i++)
        {
            encounterUnits[i].SimulationPropertyChanged -= EncounterUnit_SimulationPropertyChanged;
        }
        encounterUnits.Clear();
    }

    /// <summary>
    /// Returns 0 for an empty list, which the gauge treats as a zero-power side.
    /// </summary>
    private float GetContenderUnitsMilitaryPower(List<EncounterUnit> encounterUnits)
    {
        float militaryPower = 0f;
        for (int i = 0; i < encounterUnits.Count; i++)
        {
            militaryPower += encounterUnits[i].GetPropertyValue(SimulationProperties.MilitaryPower);
        }
        return militaryPower;
    }

    private void RefreshCaption()
    {
        // Hidden by default, so any state other than a battle in progress leaves the caption off.
        Caption.Visible = false;
        if (Encounter == null || Encounter.EncounterState == EncounterState.Invalid)
        {
            return;
        }
        if (PlayerEmpire != null && Encounter.EncounterState == EncounterState.BattleIsInProgress && Encounter.Contenders != null)
        {
            bool allContendersReady = true;
            // Only contenders of the player's empire are checked, so the caption shows once all of
            // them are ready for the next round, whatever the other side's state; with no such
            // contender it shows too.
            for (int i = 0; i < Encounter.Contenders.Count; i++)
            {
                if (Encounter.Contenders[i].Empire.Index == PlayerEmpire.Index && Encounter.Contenders[i].ContenderState != ContenderState.ReadyForNextRound)
                {
                    allContendersReady = false;
                    break;
                }
            }
            Caption.Visible = allContendersReady;
        }
    }

    private void RefreshContenderIcons()
    {
        // Slot 0 is always the allied side and slot 1 the enemy side, as in the unit numbers and
        // gauges below.
        ContenderIcons[0].Image = firstAlliedGuiGarrison.GetFactionIcon(GuiPanel.IconSize.LogoLarge, PlayerEmpire);
        ContenderIcons[1].Image = firstEnemyGuiGarrison.GetFactionIcon(GuiPanel.IconSize.LogoLarge, PlayerEmpire);
        ContenderIcons[0].TintColor = allyColor;
        ContenderIcons[1].TintColor = enemyColor;
        ContenderIcons[0].AgeTransform.AgeTooltip.Content = firstAlliedGuiGarrison.GetLocalizedName(PlayerEmpire);
        ContenderIcons[1].AgeTransform.AgeTooltip.Content = firstEnemyGuiGarrison.GetLocalizedName(PlayerEmpire);
    }

    private void RefreshUnitNumbers()
    {
        ContenderUnitsNumber[0].Text = string.Format(AgeLocalizer.Instance.LocalizeString("%BattleUnitPresentAndReinforcements"), alliedPresentEncounterUnits.Count, alliedReinforcementEncounterUnits.Count);
        ContenderUnitsNumber[1].Text = string.Format(AgeLocalizer.Instance.LocalizeString("%BattleUnitPresentAndReinforcements"), enemyPresentEncounterUnits.Count, enemyReinforcementEncounterUnits.Count);
        ContenderUnitsNumber[0].AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%YourBattleUnitPresentAndReinforcementsDescription"), alliedPresentEncounterUnits.Count, alliedReinforcementEncounterUnits.Count);
        ContenderUnitsNumber[1].AgeTransform.AgeTooltip.Content = string.Format(AgeLocalizer.Instance.LocalizeString("%TheirBattleUnitPresentAndReinforcementsDescription"), enemyPresentEncounterUnits.Count, enemyReinforcementEncounterUnits.Count);
        ContenderUnitsNumber[0].TintColor = allyColor;
        ContenderUnitsNumber[1].TintColor = enemyColor;
    }

    /// <summary>
    /// The boundary between the two sectors splits the full span by the present units' power, with
    /// the allied sector measured down from its top angle.
    /// </summary>
    private void RefreshStrengthGauges()
    {
        float alliedPower = GetContenderUnitsMilitaryPower(alliedPresentEncounterUnits);
        float enemyPower = GetContenderUnitsMilitaryPower(enemyPresentEncounterUnits);
        // With no power on either side the boundary is set to 180 degrees.
        if (alliedPower + enemyPower <= 0f)
        {
            Gauge[0].MinAngle = 180f;
            Gauge[1].MaxAngle = 180f;
        }
        else
        {
            // For example, with Gauge[0].MaxAngle 360 and Gauge[1].MinAngle 0 the span is 360;
            // allied power 30 against 10 gives a share of 0.75, so the boundary lands at 360 - 270
            // = 90.
            float alliedShare = alliedPower / (alliedPower + enemyPower);
            float gaugeSpan = Gauge[0].MaxAngle - Gauge[1].MinAngle;
            Gauge[0].MinAngle = Gauge[0].MaxAngle - gaugeSpan * alliedShare;
            // Both sectors share the boundary, so the enemy sector fills exactly the rest of the
            // span.
            Gauge[1].MaxAngle = Gauge[0].MinAngle;
        }
        Gauge[0].TintColor = allyColor;
        Gauge[1].TintColor = enemyColor;
    }
}
