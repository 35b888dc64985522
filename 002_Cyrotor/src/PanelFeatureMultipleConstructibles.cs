/*
 * Tooltip panel listing a technology's effects and the constructibles in a
 * MultipleConstructibleTooltipData context. OnShow parses each technology descriptor into effect
 * descriptions and hands them to the inherited EffectMapper. It waits for the base show, then
 * builds one ConstructibleTooltipData per constructible kept. ConstructiblesTable is filled
 * through RefreshConstructibleElement, which stacks each item and grows the table height. The
 * table is then placed under the effect list, and the panel height covers both.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureMultipleConstructibles : PanelFeatureEffects
{
    public UnityEngine.Transform ConstructibleItemPrefab;
    public AgeTransform ConstructiblesTable;

    /// <summary>
    /// Built once in OnLoad and reused on every show to fill ConstructiblesTable.
    /// </summary>
    protected AgeTransform.RefreshTableItem<ConstructibleTooltipData> refreshConstructibleElementDelegate;
    List<ConstructibleTooltipData> constructibleTooltipDataList = new List<ConstructibleTooltipData>();


    public override StaticString InternalName
    {
        get
        {
            return "MultipleConstructibles";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
       
        this.refreshConstructibleElementDelegate = new AgeTransform.RefreshTableItem<ConstructibleTooltipData>(this.RefreshConstructibleElement);

        // When GuiService is an IGuiService, its shared simulation parser is used; otherwise a new
        // parser is created and bound to it.
        if (this.GuiService is IGuiService)
        {
            this.simulationEffectParser = this.GuiService.GuiSimulationParser;
        }
        else
        {
            this.simulationEffectParser = new SimulationEffectParser()
            {
                GuiService = this.GuiService,
            };
        }

        this.Enable();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // RefreshConstructibleElement adds to the table height, so it restarts at zero. Without
        // this, the height would grow with every show.
        this.ConstructiblesTable.Height = 0f;
        this.constructibleTooltipDataList.Clear();

        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> effectDescriptions = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();

        MultipleConstructibleTooltipData multipleConstructibleTooltipData = this.context as MultipleConstructibleTooltipData;

        if (multipleConstructibleTooltipData != null)
        {
            // Search for the descriptors of the tooltip technology
            if (multipleConstructibleTooltipData.TechnologyDefinition != null && multipleConstructibleTooltipData.TechnologyDefinition.Descriptors != null)
            {
                // Every descriptor is parsed with the technology's DefaultClass, and the results
                // are appended to one list.
                for (int i = 0; i < multipleConstructibleTooltipData.TechnologyDefinition.Descriptors.Length; i++)
                {
                    this.simulationEffectParser.ParseSimulationDescriptor(
                        multipleConstructibleTooltipData.TechnologyDefinition.Descriptors[i], 
                        effectDescriptions, 
                        multipleConstructibleTooltipData.TechnologyDefinition.DefaultClass,
                        false,
                        null);
                }
            }
        }

        // Effects are loaded even when the list is empty; the effect list is then hidden below.
        EffectMapper.LoadEffects(effectDescriptions, true);

        // WAIT FOR THE PRIMITIVES OF THE EFFECTS TO BE CORRECTLY INITIALIZED
        yield return base.OnShow(parameters);

        float additionalEffectDescriptionHeight = 0f;
        if (effectDescriptions.Count == 0)
        {
            EffectMapper.EffectsList.Height = 0f;
            EffectMapper.EffectsList.Visible = false;
        }
        else
        {
            EffectMapper.EffectsList.Visible = true;
            // The vertical space taken by the effect list: its height plus its top and bottom
            // offsets and margins.
            additionalEffectDescriptionHeight = this.EffectMapper.EffectsList.PixelOffsetTop + this.EffectMapper.EffectsList.PixelMarginTop + this.EffectMapper.EffectsList.Height + this.EffectMapper.EffectsList.PixelMarginBottom + this.EffectMapper.EffectsList.PixelOffsetBottom;
        }

        if (multipleConstructibleTooltipData != null)
        {
            Empire empire = multipleConstructibleTooltipData.Empire;

            for (int i = 0; i < multipleConstructibleTooltipData.Constructibles.Count; i++)
            {
                // Foreign-affairs constructibles whose prerequisite check fails for the empire are
                // left out. Other constructibles, and all of them when the empire is null, are
                // kept.
                if (multipleConstructibleTooltipData.Constructibles[i] is DepartmentOfForeignAffairs.ConstructibleElement && empire != null)
                {
                    if (DepartmentOfForeignAffairs.CheckConstructibleEmpirePrerequisite(empire, multipleConstructibleTooltipData.Constructibles[i] as DepartmentOfForeignAffairs.ConstructibleElement, positiveFlags: ConstructionFlags.Prerequisite) == false)
                    {
                        continue;
                    }
                }

                this.constructibleTooltipDataList.Add(new ConstructibleTooltipData(empire, multipleConstructibleTooltipData.Context, multipleConstructibleTooltipData.Constructibles[i]));
            }

            // Exactly as many rows are reserved as constructibles kept.
            this.ConstructiblesTable.ReserveChildren(this.constructibleTooltipDataList.Count, this.ConstructibleItemPrefab);
            this.ConstructiblesTable.RefreshChildrenIList(this.constructibleTooltipDataList, this.refreshConstructibleElementDelegate, true, false);
        }

        this.ConstructiblesTable.Y = additionalEffectDescriptionHeight;
        // The VerticalSpacing added after the last item is subtracted. Example: items 20 and 30
        // high with spacing 4 and VerticalMargin 2 make the table 28 + 38 = 66. The panel is then
        // effects + 66 + table margins − 4.
        this.AgeTransform.Height = additionalEffectDescriptionHeight + this.ConstructiblesTable.Height + this.ConstructiblesTable.PixelMarginTop + this.ConstructiblesTable.PixelMarginBottom - this.ConstructiblesTable.VerticalSpacing;
    }

    /// <summary>
    /// Each item is placed at the table's current height, so items stack in refresh order. The
    /// table then grows by the item height plus one spacing and two vertical margins.
    /// </summary>
    protected virtual void RefreshConstructibleElement(AgeTransform tableItem, ConstructibleTooltipData tooltipData, int index)
    {
        MultipleConstructibleItem multipleConstructibleItem = tableItem.GetComponent<MultipleConstructibleItem>();

        // A row without a MultipleConstructibleItem is skipped and adds no height.
        if (multipleConstructibleItem == null)
        {
            return;
        }

        multipleConstructibleItem.Initialize(this.GuiService, this.simulationEffectParser);
        multipleConstructibleItem.AgeTransform.Y = this.ConstructiblesTable.Height;
        multipleConstructibleItem.Show(tooltipData);

        this.ConstructiblesTable.Height += multipleConstructibleItem.AgeTransform.Height + this.ConstructiblesTable.VerticalSpacing + this.ConstructiblesTable.VerticalMargin * 2;
    }
}
