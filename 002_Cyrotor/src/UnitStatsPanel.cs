/*
 * Shows one unit's stats in four feature sub-panels: attributes, capacities, battle actions and
 * cost. OnLoad gathers the four features into a list so OnHide can hide each of them, and it fixes
 * the attributes class and the capacities sizing once. OnShow expects three parameters and takes
 * the unit from the second. It builds cost tooltip data for the active player's empire and shows
 * attributes and capacities. Battle actions are always hidden, and cost is shown only when
 * DisplayCost is set. RefreshContent resends the same name-and-unit pairs, so it depends on OnShow
 * having set Unit and tooltipData.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Tooltips;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System.Collections;
using System.Collections.Generic;

public class UnitStatsPanel : GuiPanel
{
    public PanelFeatureAttributes PanelFeatureAttributes;

    public PanelFeatureCapacities PanelFeatureCapacities;

    public PanelFeatureBattleAction PanelFeatureBattleAction;

    public PanelFeatureCost PanelFeatureCost;

    public AgeControlScrollView CapacitiesScrollview;

    /// <summary>
    /// Built by BuildList during OnLoad, and cleared and nulled in OnUnload. OnHide checks it for
    /// null before hiding each feature.
    /// </summary>
    private List<GuiPanelFeature> panelFeatureList;

    /// <summary>
    /// Created in OnShow from the active player's empire and the unit's design. The cost feature
    /// receives this object instead of the unit.
    /// </summary>
    private ConstructibleTooltipData tooltipData;

    public Unit Unit
    {
        get;
        private set;
    }

    /// <summary>
    /// Read by both OnShow and RefreshContent. It must be set before the panel is shown, because
    /// only OnShow chooses whether the cost feature is shown or hidden.
    /// </summary>
    public bool DisplayCost
    {
        get;
        set;
    }

    public override void RefreshContent()
    {
        base.RefreshContent();
        this.PanelFeatureAttributes.Refresh(new object[]
        {
            this.Unit.Name,
            this.Unit
        });
        this.PanelFeatureCapacities.Refresh(new object[]
        {
            this.Unit.Name,
            this.Unit
        });
        CapacitiesScrollview.ResetUp();
        if (this.DisplayCost)
        {
            this.PanelFeatureCost.Refresh(new object[]
            {
                this.Unit.Name,
                this.tooltipData
            });
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        if (this.panelFeatureList != null)
        {
            for (int i = 0; i < this.panelFeatureList.Count; i++)
            {
                this.panelFeatureList[i].Hide(instant);
            }
        }
        // Both are cleared on hide, so RefreshContent needs a new OnShow before it can run again,
        // since it reads Unit.Name.
        this.Unit = null;
        this.tooltipData = null;
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.BuildList();
        this.PanelFeatureAttributes.ForceAttributesClass("ClassUnit");
        this.PanelFeatureCapacities.ResizeSelf = false;
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Only parameters[1] is read here. It must be a Unit, because the `as` cast yields null
        // otherwise and the next assert fails.
        Diagnostics.Assert(parameters.Length == 3, "Invalid parameters number while showing UnitStatsPanel");
        this.Unit = (parameters[1] as Unit);
        Diagnostics.Assert(this.Unit != null);
        IPlayerControllerRepositoryService playerRepositoryService = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.tooltipData = new ConstructibleTooltipData(playerRepositoryService.ActivePlayerController.Empire as Empire, playerRepositoryService.ActivePlayerController.Empire, this.Unit.UnitDesign);
        this.PanelFeatureAttributes.Show(new object[]
        {
            this.Unit.Name,
            this.Unit
        });
        this.PanelFeatureCapacities.Show(new object[]
        {
            this.Unit.Name,
            this.Unit
        });
        CapacitiesScrollview.ResetUp();
        this.PanelFeatureBattleAction.Hide(true);
        // Set before the cost feature may be shown, so the cost display leaves out the per-turn
        // figure.
        this.PanelFeatureCost.DisplayTurnCost = false;
        if (this.DisplayCost)
        {
            this.PanelFeatureCost.Show(new object[]
            {
                this.Unit.Name,
                this.tooltipData
            });
            yield break;
        }
        this.PanelFeatureCost.Hide(true);
        yield break;
    }

    protected override void OnUnload()
    {
        this.panelFeatureList.Clear();
        this.panelFeatureList = null;
        base.OnUnload();
    }

    private void BuildList()
    {
        this.panelFeatureList = new List<GuiPanelFeature>();
        this.panelFeatureList.Add(this.PanelFeatureAttributes);
        this.panelFeatureList.Add(this.PanelFeatureCapacities);
        this.panelFeatureList.Add(this.PanelFeatureBattleAction);
        this.panelFeatureList.Add(this.PanelFeatureCost);
    }
}
