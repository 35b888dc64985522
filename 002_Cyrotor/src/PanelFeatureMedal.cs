/*
 * Builds a quest-reward tooltip from the first droppable of the first reward of a Quest context.
 * OnShow asks that droppable for a tooltip class, content and client data for the active player's
 * empire, and sets the title from GenerateGuiLocalizedString. DeserializeTooltipClass then
 * instantiates one sub-feature per panel feature description of that class under DroppableTable
 * and records them in additionalFeatures. Each sub-feature is shown with the same content; once
 * all of them report visible, OnShow stacks them and sizes the panel around them. Unload and
 * OnHide tear the sub-features down and empty the list, so the next show builds them again.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PanelFeatureMedal : GuiPanelFeature
{
    /// <summary>
    /// Parent of every instantiated sub-feature; its margins are added around the stacked
    /// sub-features when the panel is sized.
    /// </summary>
    public AgeTransform DroppableTable;
    public AgeTransform Title;

    public AgePrimitiveLabel TitleLabel;

    /// <summary>
    /// Sub-features built for the current droppable: DeserializeTooltipClass fills this list,
    /// OnShow lays it out, and Unload or HideDroppablePanelFeature empties it.
    /// </summary>
    private List<GuiPanelFeature> additionalFeatures = new List<GuiPanelFeature>();
    /// <summary>
    /// Buffer reused by each GenerateGuiLocalizedString call so the title is built without a new
    /// builder every show.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();

    public override StaticString InternalName
    {
        get
        {
            return "Medal";
        }

        protected set
        {
        }
    }
    /// <summary>
    /// Each sub-feature is hidden and unloaded before DestroyAllChildren removes its object. The
    /// list is cleared afterwards so no later call reaches a destroyed feature.
    /// </summary>
    public override void Unload()
    {
        base.Unload();

        for (int i = 0; i < this.additionalFeatures.Count; i++)
        {
            this.additionalFeatures[i].Hide(true);
            this.additionalFeatures[i].Unload();
        }

        this.DroppableTable.DestroyAllChildren();
        this.additionalFeatures.Clear();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.Enable();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        // If the context is not a Quest, or any link in the reward chain is null or empty, no
        // sub-features are built and only the base panel is shown.
        Quest quest = this.context as Quest;

        // Only QuestRewards[0].Droppables[0] is used; any further rewards or droppables are
        // ignored.
        if (quest != null && quest.QuestRewards != null && quest.QuestRewards.Length > 0 && quest.QuestRewards[0].Droppables != null && quest.QuestRewards[0].Droppables.Length > 0)
        {
            IDroppable droppable = quest.QuestRewards[0].Droppables[0];

            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            // The tooltip content is computed from the point of view of the active player
            // controller's empire.
            Empire empire = playerControllerService.ActivePlayerController.Empire as Empire;

            string tooltipClass;
            string tooltipContent;
            object tooltipClientData;
            droppable.ComputeDroppableTooltipContent(empire, out tooltipClass, out tooltipContent, out tooltipClientData);

            this.TitleLabel.Text = this.GenerateGuiLocalizedString(droppable, tooltipClass);

            // The return value is not used; the call matters only because it fills
            // additionalFeatures.
            this.DeserializeTooltipClass(tooltipClass);

            for (int i = 0; i < this.additionalFeatures.Count; i++)
            {
                // Every sub-feature receives the same argument array: the tooltip content, the
                // client data, then true.
                this.additionalFeatures[i].Show(new object[] { tooltipContent, tooltipClientData, true });
            }
        }

        yield return base.OnShow(parameters);

        // Wait for all primitives init
        if (this.additionalFeatures.Count > 0)
        {
            // Polls once per frame until every sub-feature reports IsVisible. The coroutine does
            // not continue to the layout while any one of them is still not visible.
            bool visible = true;
            do
            {
                yield return null;
                visible = true;
                for (int i = 0; i < this.additionalFeatures.Count; i++)
                {
                    visible &= this.additionalFeatures[i].IsVisible;
                }
            }
            while (visible == false);

            // Compute tooltip size
            float maxWidth = 0;
            float y = 0;
            // Each sub-feature is placed at the running y, and only visible ones advance it by
            // their height plus a 2-pixel gap. Example: two visible features 40 and 30 high get Y
            // 0 and 42, y ends at 74, and trimming the last gap gives 72. The width is the largest
            // width among all features, visible or not.
            for (int i = 0; i < this.additionalFeatures.Count; i++)
            {
                AgeTransform panelTransform = this.additionalFeatures[i].GetComponent<AgeTransform>();
                if (panelTransform.Width > maxWidth)
                {
                    maxWidth = panelTransform.Width;
                }
                panelTransform.Y = y;
                if (panelTransform.Visible)
                    y += panelTransform.Height + 2;
            }
            // Removes the gap added after the last visible feature.
            y -= 2;

            // Panel height is the stacked content plus DroppableTable's vertical margins plus the
            // Title's height and vertical margins. The width adds only the table's horizontal
            // margins.
            this.AgeTransform.Height = y + this.DroppableTable.PixelMarginTop + this.DroppableTable.PixelMarginBottom + this.Title.Height + this.Title.PixelMarginBottom + this.Title.PixelMarginTop;
            this.AgeTransform.Width = maxWidth + this.DroppableTable.PixelMarginLeft + this.DroppableTable.PixelMarginRight;

            for (int i = 0; i < this.additionalFeatures.Count; i++)
            {
                // Gives every sub-feature the widest width so their columns line up.
                this.additionalFeatures[i].GetComponent<AgeTransform>().Width = maxWidth;
            }
        }
    }

    protected override IEnumerator OnHide(bool instant)
    {
        // Sub-features are removed before the base hide runs.
        yield return this.HideDroppablePanelFeature(instant);
        yield return base.OnHide(instant);
    }

    /// <summary>
    /// Looks up "&lt;class&gt;_Reward" first and falls back to the plain class name. For each panel
    /// feature description, it loads the prefab from Resources, instantiates it and takes its
    /// GuiPanelFeature. A failure at any step logs the prefab path and skips that entry. The
    /// survivors are parented to DroppableTable, initialized, loaded and hidden, ready for OnShow
    /// to show them.
    /// </summary>
    private bool DeserializeTooltipClass(string tooltipClass)
    {
        IDatabase<GuiTooltipDescription> database = Databases.GetDatabase<GuiTooltipDescription>();

        GuiTooltipDescription tooltipDescription = null;
        if (database.TryGetValue(tooltipClass + "_Reward", out tooltipDescription) == false)
        {
            database.TryGetValue(tooltipClass, out tooltipDescription);
        }

        if (tooltipDescription != null)
        {
            for (int i = 0; i < tooltipDescription.PanelFeaturesDescriptions.Length; i++)
            {
                GameObject prefab = Resources.Load(tooltipDescription.PanelFeaturesDescriptions[i].Prefab) as GameObject;

                if (prefab == null)
                {
                    Diagnostics.Log("Cannot load the tooltip ('{0}') feature with prefab: {1}.\nTry to verify the path.", tooltipClass, tooltipDescription.PanelFeaturesDescriptions[i].Prefab);
                    continue;
                }

                GameObject prefabInstance = GameObject.Instantiate(prefab);
                if (prefabInstance == null)
                {
                    Diagnostics.Log("Cannot load the tooltip ('{0}') feature with prefab: {1}.\nTry to verify the path.", tooltipClass, tooltipDescription.PanelFeaturesDescriptions[i].Prefab);
                    continue;
                }

                GuiPanelFeature panelFeatureBehaviour = prefabInstance.GetComponent<GuiPanelFeature>();
                if (panelFeatureBehaviour == null)
                {
                    Diagnostics.Log("Cannot find the tooltip feature behavior for tooltip ('{0}') with prefab: {1}.\nPlease add the feature behavior on the feature prefab.", tooltipClass, tooltipDescription.PanelFeaturesDescriptions[i].Prefab);
                    continue;
                }

                // Binding data
                if (tooltipDescription.PanelFeaturesDescriptions[i].Data != null)
                {
                    // Each Data entry of the description goes through the inherited
                    // DeserializeFeatureDescription before the feature is kept.
                    for (int k = 0; k < tooltipDescription.PanelFeaturesDescriptions[i].Data.Length; k++)
                    {
                        this.DeserializeFeatureDescription(tooltipDescription.PanelFeaturesDescriptions[i].Data[k]);
                    }
                }

                this.additionalFeatures.Add(panelFeatureBehaviour);

                // The index prefix keeps names distinct when one class lists the same feature
                // twice, e.g. "0" and "1" followed by the same InternalName.
                panelFeatureBehaviour.name = i.ToString() + panelFeatureBehaviour.InternalName;
                panelFeatureBehaviour.transform.parent = this.DroppableTable.transform;
                panelFeatureBehaviour.AgeTransform.Init();

                panelFeatureBehaviour.Initialize();
                panelFeatureBehaviour.Load();

                // Hidden at once so nothing appears before OnShow calls Show with the tooltip
                // content.
                panelFeatureBehaviour.Hide(true);
            }
        }
        return false;
    }

    private IEnumerator HideDroppablePanelFeature(bool instant)
    {
        // Waits until the panel's transform modifiers stop running, so the sub-features stay in
        // place during the hide animation before they are destroyed.
        while (this.AgeTransform.ModifiersRunning)
        {
            yield return null;
        }

        for (int i = 0; i < this.additionalFeatures.Count; i++)
        {
            this.additionalFeatures[i].Hide(true);
            this.additionalFeatures[i].Unload();
        }

        this.DroppableTable.DestroyAllChildren();
        this.additionalFeatures.Clear();
    }

    /// <summary>
    /// The result is the localized "%QuestRewardsTooltipTitle", then the icon, a space and the
    /// title, which defaults to the localized "%&lt;class&gt;TooltipTitle". Technologies in three
    /// listed categories get a fixed symbol. Other technologies take the symbol of the GUI element
    /// found for their category, falling back to the droppable's GUISymbol when that element is not
    /// an ExtendedGuiElement. Wonders also take that element's title. If no element is found, the
    /// icon stays empty. Non-technology droppables always use GUISymbol.
    /// </summary>
    private string GenerateGuiLocalizedString(IDroppable droppable, string tooltipClass)
    {
        AgeLocalizer ageLocalizer = AgeLocalizer.Instance;
        string titleLocalizeKey = "%" + tooltipClass + "TooltipTitle";
        string title = ageLocalizer.LocalizeString(titleLocalizeKey);
        string icon = string.Empty; ;

        DroppableReferenceTechnology droppableReferenceTechnology = droppable as DroppableReferenceTechnology;
        if (droppableReferenceTechnology != null)
        {
            if (droppableReferenceTechnology.ConstructibleElement.Category == "ArmyAction" ||
                droppableReferenceTechnology.ConstructibleElement.Category == "ArmySize" ||
                droppableReferenceTechnology.ConstructibleElement.Category == "Empire")
            {
                icon = "\\7763\\";
            }
            else
            {
                GuiElement guiElement;
                if (this.GuiService.GuiPanelHelper.TryGetGuiElement(droppableReferenceTechnology.ConstructibleElement.Category, out guiElement))
                {
                    ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
                    if (extendedGuiElement != null)
                    {
                        icon = extendedGuiElement.SymbolString;
                    }
                    else
                    {
                        icon = droppable.GUISymbol;
                    }

                    if (droppableReferenceTechnology.ConstructibleElement.SubCategory == "SubCategoryWonder")
                    {
                        title = ageLocalizer.LocalizeString(guiElement.Title);
                    }
                }
            }

        }
        else
        {
            icon = droppable.GUISymbol;
        }

        // Setting Length to 0 empties the shared builder left from the previous call.
        this.stringBuilder.Length = 0;
        this.stringBuilder.Append(ageLocalizer.LocalizeString("%QuestRewardsTooltipTitle"));
        this.stringBuilder.Append(icon);
        this.stringBuilder.Append(" ");
        this.stringBuilder.Append(title);
		
		// Resource rewards are wrapped in a localized format, with the built title as the first
		// argument and the quantity as the second.
		if (droppable is DroppableResource)
			return string.Format(AgeLocalizer.Instance.LocalizeString("%QuestRewardsTooltipResourceFormat"),this.stringBuilder.ToString(), (droppable as DroppableResource).Quantity.ToString());

        return this.stringBuilder.ToString();
    }
}
