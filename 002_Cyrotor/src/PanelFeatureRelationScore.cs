/*
 * Shows the diplomatic relation score modifiers that an IRelationScoreProvider context supplies,
 * one table row each. OnShow copies the modifiers into a reused list. It drops null entries and
 * those whose absolute total is under 0.1, then fills the table. The row callback stacks rows
 * through the shared height field, and OnShow applies that height to the table and to the panel.
 * The callback delegate exists only between OnLoadGame and OnUnloadGame.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureRelationScore : GuiPanelFeature
{
    public AgePrimitiveLabel Title;

    public AgeTransform ModifiersTable;

    public Transform ModifierPrefab;

    /// <summary>
    /// Cleared at the start of each OnShow, so rows from an earlier context never carry over.
    /// </summary>
    private List<DiplomaticRelationScore.ModifiersData> modifiersDatasReferences = new List<DiplomaticRelationScore.ModifiersData>();

    private AgeTransform.RefreshTableItem<DiplomaticRelationScore.ModifiersData> refreshModifiersDataReferenceDelegate;

    /// <summary>
    /// Running Y offset for the next row while the table refreshes; after the refresh it holds the
    /// total content height.
    /// </summary>
    private float height;

    public override StaticString InternalName
    {
        get
        {
            return "RelationScore";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.refreshModifiersDataReferenceDelegate = new AgeTransform.RefreshTableItem<DiplomaticRelationScore.ModifiersData>(this.RefreshModifiersDataReference);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.modifiersDatasReferences.Clear();
        IRelationScoreProvider relationScoreProvider = this.context as IRelationScoreProvider;
        // A context that is not a provider leaves the list empty, which leads to the no-modifiers
        // branch below.
        if (this.context is IRelationScoreProvider)
        {
            IEnumerable<DiplomaticRelationScore.ModifiersData> mofifiersDatas = relationScoreProvider.MofifiersDatas;
            if (mofifiersDatas != null)
            {
                foreach (DiplomaticRelationScore.ModifiersData modifiersData in mofifiersDatas)
                {
                    this.modifiersDatasReferences.Add(modifiersData);
                }
            }
        }

        // Filtre sur effet nul.
        modifiersDatasReferences.RemoveAll(data => data == null || (Math.Abs(data.TotalValue) < 0.1f));

        // Must be reset before refreshing, because RefreshModifiersDataReference adds each row's
        // height to it.
        height = 0f;

        this.ModifiersTable.ReserveChildren(this.modifiersDatasReferences.Count, this.ModifierPrefab, "Item");
        this.ModifiersTable.RefreshChildrenIList<DiplomaticRelationScore.ModifiersData>(this.modifiersDatasReferences, this.refreshModifiersDataReferenceDelegate, true, false);
        this.ModifiersTable.Height = this.height;
        int visibleLines = this.ModifiersTable.ComputeVisibleChildren();
        // Zero visible rows, including when every modifier was filtered out, gives the
        // no-modifiers title and a panel only as tall as the top margin.
        if (visibleLines > 0)
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureRelationScoreModifiersTitle");
            base.AgeTransform.Height = this.ModifiersTable.PixelMarginTop + this.ModifiersTable.Height + this.ModifiersTable.PixelMarginBottom;
        }
        else
        {
            this.Title.Text = AgeLocalizer.Instance.LocalizeString("%FeatureNoRelationScoreModifiersTitle");
            base.AgeTransform.Height = this.ModifiersTable.PixelMarginTop;
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.refreshModifiersDataReferenceDelegate = null;
        this.ModifiersTable.DestroyAllChildren();
        base.OnUnloadGame(game);
    }

    private void RefreshModifiersDataReference(AgeTransform tableitem, DiplomaticRelationScore.ModifiersData modifiersData, int index)
    {
        FeatureItemRelationScoreModifier modifierItem = tableitem.GetComponent<FeatureItemRelationScoreModifier>();
        modifierItem.SetContent(modifiersData, base.GuiService.GuiPanelHelper);
        modifierItem.GetComponent<AgeTransform>().Y = this.height;
        this.height += modifierItem.Title.AgeTransform.Height;
        float halfTitleHeight = Mathf.Floor(modifierItem.Title.AgeTransform.Height * 0.5f);
        // An odd title height adds one extra pixel. A 17-pixel title floors to 8, and 16 differs
        // from 17, so the offset advances 18; a 16-pixel title advances exactly 16.
        if (halfTitleHeight * 2f != modifierItem.Title.AgeTransform.Height)
        {
            this.height += 1.0f;
        }
    }
}
