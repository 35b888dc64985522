/*
 * Shows the battle report once an encounter is over. RefreshContent picks a localized title from
 * the player's result and from whether either side retreated. RefreshGains then fills one label
 * group per kind of gain for the player's first contender. On defeat every gain group is hidden.
 * Otherwise each group is shown or hidden by its amount or by what the player's empire can do.
 * Item rewards are listed only after a victory, and only once OnLoadGame has stored the quest
 * reward service.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NotificationPanelEncounterEnded : NotificationPanelEncounterBase
{
    public AgeTransform XpGainGroup;
    public AgePrimitiveLabel XpGainLabel;

    public AgeTransform EmpirePointsGainGroup;
    public AgePrimitiveLabel EmpirePointsGainLabel;

    public AgeTransform CadaversGainGroup;
    public AgePrimitiveLabel CadaversGainLabel;

    public AgeTransform CadaverBoostersGainGroup;
    public AgePrimitiveLabel CadaverBoostersGainLabel;

    public AgeTransform DustGainGroup;
    public AgePrimitiveLabel DustGainLabel;

    public AgeTransform ResourceGainGroup;
    public AgePrimitiveLabel ResourceGainLabel;
    public AgeTooltip ResourceGainTooltip;

    public AgeTransform SiegePointsGainGroup;
    public AgePrimitiveLabel SiegePointsGainLabel;

    public AgeTransform IndustryStockpileGainGroup;
    public AgePrimitiveLabel IndustryStockpileGainLabel;

    /// <summary>
    /// Fetched in OnLoadGame. While it is null, the item reward list is never shown, even after a
    /// victory.
    /// </summary>
    private IQuestRewardRepositoryService questRewardRepositoryService;

    #region NotificationPanelEncounterBase overrides

    /// <summary>
    /// The finished-encounter panel reports read-only unconditionally, whereas the setup panel's
    /// value depends on its contender's state.
    /// </summary>
    protected override bool ReadOnly
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region NotificationPanelBase overrides

    public override void RefreshContent()
    {
        base.RefreshContent();

        // Without an encounter or its contenders, the title and gain groups keep whatever they
        // showed before.
        if (this.Encounter == null || this.Encounter.Contenders == null)
            return;

        // The branches below read element 0 of the allied and enemy garrison lists, so a finished
        // encounter is expected to have at least one garrison on each side.
        EncounterResult encounterResultForEmpire = this.Encounter.GetEncounterResultForEmpire(playerEmpire);
        switch (encounterResultForEmpire)
        {
            case EncounterResult.Defeat:
                {
                    // A defeat is split only by whether the player's first garrison retreated.
                    if (this.AlliedGuiGarrisons[0].HasRetreated)
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportDefeatByRetreatDescription");
                    else
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportDefeatDescription");
                    break;
                }
            case EncounterResult.Draw:
                {
                    // A draw checks the player's retreat first, so if both first garrisons
                    // retreated the title says the player retreated.
                    if (this.AlliedGuiGarrisons[0].HasRetreated)
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportYouRetreatedDescription");
                    else if (this.EnemyGuiGarrisons[0].HasRetreated)
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportTheyRetreatedDescription");
                    else
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportDrawDescription");
                    break;
                }
            case EncounterResult.Victory:
                {
                    if (this.EnemyGuiGarrisons[0].HasRetreated)
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportVictoryByRetreatDescription");
                    else
                        base.Title.Text = AgeLocalizer.Instance.LocalizeString("%BattleReportVictoryDescription");
                    break;
                }
            // An unfinished result still reaches RefreshGains, which treats anything other than
            // Defeat as a non-defeat and shows gains.
            default:
                Diagnostics.LogWarning("We are refreshing a NotificationPanelEncounterEnded whereas the encounter is not finished yet.");
                break;
        }

        RefreshGains(encounterResultForEmpire);
    }
    protected override IEnumerator OnLoadGame()
    {
        // The cast to Game must succeed for the service lookup. The service is stored before the
        // base loading enumerator is returned, so it is set before that enumerator runs.
        Diagnostics.Assert(this.Game is Game);
        this.questRewardRepositoryService = (this.Game as Game).GetService<IQuestRewardRepositoryService>();

        return base.OnLoadGame();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Hides this panel, not instantly, and then opens the empire screen.
    /// </summary>
    private void OnCadaversGainCB(GameObject obj)
    {
        Hide(false);
        GameEmpireScreen gameEmpireScreen = base.GuiService.GetGuiPanel<GameEmpireScreen>();
        gameEmpireScreen.Show();
    }

    /// <summary>
    /// Any result other than Defeat, including Draw, shows gains; only Victory can add item
    /// rewards.
    /// </summary>
    private void RefreshGains(EncounterResult result)
    {
        if (result != EncounterResult.Defeat)
        {
            // Gains come from the first player contender. Each group's visibility is set
            // separately from its label, so labels are filled even for groups left hidden.
            Contender contender = this.GetFirstPlayerContender();

            this.XpGainGroup.Visible = true;
            this.XpGainLabel.Text = GuiFormater.FormatGui(contender.Gains.ExperiencePerUnit, false, false, false, 1);

            // Empire points and dust appear only when strictly positive, while experience is shown
            // even when it is zero.
            this.EmpirePointsGainGroup.Visible = contender.Gains.EmpirePoints > 0f;
            this.EmpirePointsGainLabel.Text = GuiFormater.FormatGui(contender.Gains.EmpirePoints, false, false, false, 1);

            // Cadaver and cadaver booster gains share one empire condition, as do siege point and
            // industry stockpile gains below.
            this.CadaversGainGroup.Visible = DepartmentOfTheInterior.CanRecycleCadavers(contender.Empire);
            this.CadaversGainLabel.Text = GuiFormater.FormatGui(contender.Gains.Cadavers, false, false, false, 1);

            this.CadaverBoostersGainGroup.Visible = DepartmentOfTheInterior.CanRecycleCadavers(contender.Empire);
            this.CadaverBoostersGainLabel.Text = GuiFormater.FormatGui(contender.Gains.CadaverBoostersGained);

            this.SiegePointsGainGroup.Visible = DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(contender.Empire);
            this.SiegePointsGainLabel.Text = GuiFormater.FormatGui(contender.Gains.SiegePointsGained, false, false, false, 1);

            this.IndustryStockpileGainGroup.Visible = DepartmentOfTheInterior.CanGetBoostsFromSiegeDamage(contender.Empire);
            this.IndustryStockpileGainLabel.Text = GuiFormater.FormatGui(contender.Gains.IndustryStockpilesGained);

            this.DustGainGroup.Visible = contender.Gains.Dust > 0f;
            this.DustGainLabel.Text = GuiFormater.FormatGui(contender.Gains.Dust, false, false, false, 1);

            // Hidden first, so a draw, a missing service or an empty reward list does not leave a
            // reward list from an earlier refresh on screen.
            this.ResourceGainGroup.Visible = false;
            if (result == EncounterResult.Victory && this.questRewardRepositoryService != null)
            {
                List<IDroppable> rewardFor = this.Encounter.GetRewardFor(base.playerEmpire.Index);

                if (rewardFor.Count > 0)
                {
                    this.ResourceGainGroup.Visible = true;
                    // Each reward's text is cut right after its last '#'; e.g. "ab#cd#ef" becomes
                    // "ab#cd#". Text with no '#' gives LastIndexOf -1 and so an empty piece. The
                    // pieces are joined with ", ".
                    this.ResourceGainLabel.Text = string.Join(", ", rewardFor.Select(reward => reward.ToGuiString().Substring(0, reward.ToGuiString().LastIndexOf('#') + 1)).ToArray());

                    // A detailed tooltip is built only for a single reward; with several rewards
                    // the tooltip content is cleared to null.
                    if (rewardFor.Count == 1)
                        rewardFor[0].ComputeDroppableTooltipContent(this.ResourceGainTooltip, contender.Empire);
                    else
                        this.ResourceGainTooltip.Content = null;
                }
            }
        }
        else
        {
            // On defeat every gain group is hidden, including the item reward group.
            this.XpGainGroup.Visible = false;
            this.CadaversGainGroup.Visible = false;
            this.CadaverBoostersGainGroup.Visible = false;
            this.EmpirePointsGainGroup.Visible = false;
            this.DustGainGroup.Visible = false;
            this.ResourceGainGroup.Visible = false;
            this.SiegePointsGainGroup.Visible = false;
            this.IndustryStockpileGainGroup.Visible = false;
        }
    }

    #endregion
}
