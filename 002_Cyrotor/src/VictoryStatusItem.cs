/*
 * Shows one victory condition with a localized title, a tooltip describing the player's progress,
 * and a table with one competitor row per major empire. SetContent must come first: it stores the
 * condition, player and rank that every row uses, and installs this item as the table's comparer.
 * UpdateVictoryStatus then sizes and fills the rows, sorts them with Compare and lays them out.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics.Profiler;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Native.Input;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Origin;
using Profiling;
using UnityEngine;

public class VictoryStatusItem : MonoBehaviour, IComparer<AgeTransform>
{
    public AgeTransform VictoryTitleGroup;

	public AgePrimitiveLabel VictoryTitle;

	public AgeTransform CompetitorsTable;

	public Transform CompetitorVictoryItemPrefab;

    /// <summary>
    /// Tooltip text that SetContent builds from the localized description.
    /// </summary>
    private string format = string.Empty;
    private string varName = string.Empty;

    public VictoryCondition VictoryCondition
	{
		get;
		private set;
	}

	private PlayerController PlayerController
	{
		get;
		set;
	}
	private int VictoryRank
	{
		get;
		set;
	}

    /// <summary>
    /// Rows that lack a CompetitorVictoryItem, are hidden or are fully transparent sort before
    /// shown rows and count as equal to each other. Shown rows compare by Comparable: strings in
    /// ascending order, and any other value descending, so larger values come first.
    /// </summary>
    public int Compare(AgeTransform x, AgeTransform y)
    {
        CompetitorVictoryItem xItem = x.GetComponent<CompetitorVictoryItem>();
        CompetitorVictoryItem yItem = y.GetComponent<CompetitorVictoryItem>();
        if ((xItem == null && yItem == null) || ((!x.Visible || !(x.Alpha > 0f)) && (!y.Visible || !(y.Alpha > 0f))))
        {
            return 0;
        }
        if (xItem == null || !x.Visible || !(x.Alpha > 0f))
        {
            return -1;
        }
        if (yItem == null || !y.Visible || !(y.Alpha > 0f))
        {
            return 1;
        }
        int sortDirection = 1;
        if (!(xItem.Comparable is string))
        {
            sortDirection = -1;
        }
        return sortDirection * xItem.Comparable.CompareTo(yItem.Comparable);
    }

    public void SetContent(VictoryCondition victoryCondition, IGuiPanelHelper helper, PlayerController playerController, int rank)
    {
        this.PlayerController = playerController;
        this.VictoryCondition = victoryCondition;
        this.VictoryRank = rank;
        GuiElement guiElement;
        if (helper.TryGetGuiElement(new StaticString("VictoryCondition" + this.VictoryCondition.Name), out guiElement))
        {
            this.VictoryTitle.Text = guiElement.Title;
            MajorEmpire majorEmpire = playerController.Empire as MajorEmpire;
            if (majorEmpire.VictoryConditionStatuses.ContainsKey(victoryCondition.Name))
            {
                this.VictoryTitleGroup.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
                this.format = AgeLocalizer.Instance.LocalizeString(guiElement.Description);
                // Each progress variable named in the description is replaced by the formatted
                // value at the same index in the empire's status. The check looks for the bare
                // name, but the replacement targets the name prefixed with $.
                for (int i = 0; i < victoryCondition.Progression.Vars.Length; i++)
                {
                    if (this.format.Contains(victoryCondition.Progression.Vars[i].Name))
                    {
                        this.varName = "$" + victoryCondition.Progression.Vars[i].Name;
                        this.format = this.format.Replace(this.varName, GuiFormater.FormatGui(majorEmpire.VictoryConditionStatuses[victoryCondition.Name].Variables[i], false, false, false, 0));
                    }
                }
            }
            else
            {
                this.VictoryTitleGroup.AgeTooltip.Content = string.Empty;
            }
            this.VictoryTitleGroup.AgeTooltip.Content = this.format;
        }
        else
        {
            // Without a GUI element, the title falls back to the condition name behind a <LOC>
            // prefix and the tooltip is emptied.
            this.VictoryTitle.Text = "<LOC>" + victoryCondition.Name;
            this.VictoryTitleGroup.AgeTooltip.Content = string.Empty;
        }
        this.CompetitorsTable.ChildrenComparer = this;
    }

    public void UpdateVictoryStatus(List<MajorEmpire> empires)
    {
        this.CompetitorsTable.ReserveChildren(empires.Count, this.CompetitorVictoryItemPrefab, "Item");
        this.CompetitorsTable.RefreshChildrenIList<MajorEmpire>(empires, new AgeTransform.RefreshTableItem<MajorEmpire>(this.RefreshCompetitorVictoryItem), true, false);
        // Sorting follows the refresh so that Compare sees the rows' new content.
        this.CompetitorsTable.Sort();
        this.CompetitorsTable.ArrangeChildren();
    }

    /// <summary>
    /// Each row receives the condition, player and rank stored by SetContent, so calling this
    /// before SetContent passes a null player and rank 0.
    /// </summary>
    private void RefreshCompetitorVictoryItem(AgeTransform item, MajorEmpire empire, int index)
    {
        CompetitorVictoryItem competitorVictoryItem = item.GetComponent<CompetitorVictoryItem>();
        competitorVictoryItem.SetContent(empire, this.VictoryCondition, this.PlayerController, this.VictoryRank);
    }
}
