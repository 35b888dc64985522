/*
 * Builds a scrollable breakdown of the effects of one empire plan class, with one row for each
 * effect parsed from each plan level. Initialize stores the empire, class and client, loads that
 * class's plan definitions, and ends with ResetLevel, which calls Refresh. Refresh checks each
 * definition's prerequisites, parses its effects and wraps each one with its failure tags and with
 * whether its level is at or below CurrentLevel. LoadEffects then lays out the rows through
 * RefreshEffectMapperElement, and clicking an enabled row stores its rank and notifies Client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PlanEffectBreakdownMapper : GuiEffectMapper
{
    private EmpirePlanDefinition[] empirePlanDefinitions;

    private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;

    public AgePrimitiveLabel Title;

    private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

    private List<EffectDescriptionHolder> effectDescriptionHolders = new List<EffectDescriptionHolder>();

    public Color ActiveColor = Color.green;

    public Color DisabledColor = Color.white;

    private AgeTransform.RefreshTableItem<EffectDescriptionHolder> refreshEffectMapperElementDelegateOverrride;

    public int CurrentLevel { get; private set; }

    public StaticString EmpirePlanClass { get; private set; }

    public int ClassIndex { get; set; }

    public int SelectedRank { get; set; }

    public GameObject Client { get; set; }

    protected Empire Empire { get; set; }

    public void Initialize(Cyrotor.Unity.Gui.IGuiService guiService, Empire empire, StaticString empirePlanClass, int classIndex, GameObject client)
    {
        // The list width is this element's width minus the list's left and right margins, e.g. 400
        // wide with margins of 10 and 10 gives 380; locked rows later copy this width.
        EffectsList.Width = base.GetComponent<AgeTransform>().Width - (float)EffectsList.PixelMarginLeft - (float)EffectsList.PixelMarginRight;
        Empire = empire;
        GuiElement guiElement;
        // When no GUI element matches the class, the title label keeps its previous text and
        // tooltip.
        if (guiService.GuiPanelHelper.TryGetGuiElement(empirePlanClass, out guiElement))
        {
            Title.Text = guiElement.Title;
            Title.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }
        EmpirePlanClass = empirePlanClass;
        ClassIndex = classIndex;
        Client = client;
        departmentOfPlanificationAndDevelopment = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        empirePlanDefinitions = departmentOfPlanificationAndDevelopment.GetEmpirePlanDefinitionByClass(EmpirePlanClass);
        Initialize(guiService, false);
        // The delegate must be set before ResetLevel, because ResetLevel calls Refresh, which
        // hands the delegate to EffectsList for every row.
        refreshEffectMapperElementDelegateOverrride = RefreshEffectMapperElement;
        ResetLevel(departmentOfPlanificationAndDevelopment);
    }

    public void Refresh()
    {
        // Holders are rebuilt from scratch on each call, so a new CurrentLevel shows only after
        // Refresh runs.
        effectDescriptionHolders.Clear();
        List<StaticString> list = new List<StaticString>();
        var service = GuiService as IGuiService;
        for (int i = 0; i < empirePlanDefinitions.Length; i++)
        {
            EmpirePlanDefinition empirePlanDefinition = empirePlanDefinitions[i];
            // The list is cleared for each definition, so its holders get only that definition's
            // unmet prerequisite tags; an empty array means no prerequisite failed.
            list.Clear();
            DepartmentOfTheTreasury.CheckConstructiblePrerequisites(Empire, empirePlanDefinition, ref list, new string[0]);
            StaticString[] failureTags = list.ToArray();

            effectDescriptions.Clear();
            
            // A null definition parses nothing, so the inner loop adds no rows for it.
            if (empirePlanDefinitions[i] != null)
            {
                service.GuiSimulationParser.ParseSimulationDescriptor(empirePlanDefinitions[i], effectDescriptions, null, false, false);
            }

            for (int j = 0; j < effectDescriptions.Count; j++)
            {
                // Rows are flattened across all definitions, and a row is activated when its plan
                // level is at or below CurrentLevel, e.g. levels 1 to 4 with CurrentLevel 2
                // activate only the rows of levels 1 and 2.
                EffectDescriptionHolder effectDescriptionHolder = new EffectDescriptionHolder(effectDescriptions[j], empirePlanDefinition.EmpirePlanLevel <= CurrentLevel);
                effectDescriptionHolder.FailureTags = failureTags;

                effectDescriptionHolders.Add(effectDescriptionHolder);
            }
        }

        LoadEffects(effectDescriptionHolders);
    }

    public void ForceCurrentLevel(int level)
    {
        Diagnostics.Log($"Force level {level} on plan {EmpirePlanClass}");
        CurrentLevel = level;
        Refresh();
    }

    /// <summary>
    /// CurrentLevel becomes the provider's current plan level for this class, or 0 when there is
    /// none or forceZero is set; the rows are then rebuilt.
    /// </summary>
    public void ResetLevel(IEmpirePlanProvider empirePlanProvider, bool forceZero = false)
    {
        EmpirePlanDefinition currentEmpirePlanDefinition = empirePlanProvider.GetCurrentEmpirePlanDefinition(EmpirePlanClass);
        CurrentLevel = 0;
        if (currentEmpirePlanDefinition != null)
        {
            CurrentLevel = (forceZero ? 0 : currentEmpirePlanDefinition.EmpirePlanLevel);
        }

        Refresh();
    }

    public void LoadEffects(List<EffectDescriptionHolder> effectMapperElements)
    {
        if (effectMapperElements.Count > 0)
        {
            // height is reset before the rows refresh, and the value it holds afterwards becomes
            // the list height.
            height = 0f;
            EffectsList.ReserveChildren(effectMapperElements.Count, EffectPrefab, "Item");
            EffectsList.RefreshChildrenIList(effectMapperElements, refreshEffectMapperElementDelegateOverrride, true, false);
            EffectsList.Height = height;
        }
        else
        {
            // With no rows the list is unloaded instead of reserving zero children.
            UnloadEffects();
        }
    }

    protected void RefreshEffectMapperElement(AgeTransform tableitem, EffectDescriptionHolder elementDescription, int index)
    {
        GuiEffectClickableItem clickableItem = tableitem.gameObject.GetComponent<GuiEffectClickableItem>();
        clickableItem.Value.WordWrap = false;
        // Rows with any failure tag are drawn locked: disabled, half transparent, tinted red, with
        // no click target and with their text replaced by an era unlock message.
        if (elementDescription.FailureTags != null && elementDescription.FailureTags.Length > 0)
        {
            clickableItem.Button.AgeTransform.Enable = false;
            clickableItem.Button.OnActivateObject = null;
            tableitem.Alpha = 0.5f;
            clickableItem.Value.DontFormatSymbols = true;
            clickableItem.Value.TintColor = Color.red;
            base.RefreshEffectMapperElement(tableitem, elementDescription.EffectDescription, index);
            DepartmentOfScience agency = Empire.GetAgency<DepartmentOfScience>();
            // Without the science agency, the row keeps the base effect text and no era is
            // computed.
            if (agency == null)
            {
                Diagnostics.LogError("Wasn't able to retrieve the department of science.");
                return;
            }

            int unlockedPlanLevel = (int)Empire.GetPropertyValue(SimulationProperties.EmpirePlanLevelUnlocked);
            string failureTag = (string)elementDescription.FailureTags[0];
            // The last character of the first failure tag is parsed as a digit, so int.Parse
            // throws if it is not one; e.g. a tag ending in 3, an unlocked plan level of 2 and
            // current era 4 give 3 - 2 + 4 = 5, shown as V.
            int unlockEra = int.Parse(failureTag.Substring(failureTag.Length - 1, 1)) - unlockedPlanLevel + agency.CurrentTechnologyEraNumber;
            clickableItem.Value.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%EmpirePlanEraUnlockFormat"), AgeUtils.ToRoman(unlockEra));
            AgeTooltip tooltip = clickableItem.GetComponent<AgeTooltip>();
            if (tooltip != null)
            {
                tooltip.Content = clickableItem.Value.Text;
            }

            tableitem.Width = EffectsList.Width;
        }
        else
        {
            clickableItem.Button.AgeTransform.Enable = true;
            clickableItem.Button.OnActivateMethod = "OnClickLine";
            clickableItem.Button.OnActivateObject = base.gameObject;
            // The data is the 1-based position of the row in the flattened list, which OnClickLine
            // parses back into SelectedRank; e.g. the third row sends 3.
            clickableItem.Button.OnActivateData = (index + 1).ToString();
            clickableItem.Value.DontFormatSymbols = false;
            clickableItem.Value.TintColor = Color.white;
            base.RefreshEffectMapperElement(tableitem, elementDescription.EffectDescription, index);
            // Rows above CurrentLevel stay clickable but are drawn half transparent.
            if (elementDescription.Activated)
            {
                tableitem.Alpha = 1f;
            }
            else
            {
                tableitem.Alpha = 0.5f;
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // With an empty array, a later Refresh loops zero times instead of reading a null array.
        empirePlanDefinitions = new EmpirePlanDefinition[0];
        departmentOfPlanificationAndDevelopment = null;
        effectDescriptions.Clear();
        effectDescriptionHolders.Clear();
        EffectsList.DestroyAllChildren();
    }

    private void OnClickLine(GameObject obj)
    {
        AgeControlButton component = obj.GetComponent<AgeControlButton>();
        int result;
        // Non-numeric data is ignored: SelectedRank keeps its value and Client is not notified.
        if (int.TryParse(component.OnActivateData, out result))
        {
            SelectedRank = result;
            // Client receives this mapper and can read SelectedRank, ClassIndex and
            // EmpirePlanClass from it.
            Client.SendMessage("OnClickBreakdownLine", this);
        }
    }

    public class EffectDescriptionHolder
    {
        public EffectDescription EffectDescription { get; set; }
        public bool Activated { get; set; }
        /// <summary>
        /// Refresh sets this after construction; a null or empty array counts as no failure when
        /// the row is drawn.
        /// </summary>
        public StaticString[] FailureTags { get; set; }

        public EffectDescriptionHolder(EffectDescription effectDescription, bool activated)
        {
            EffectDescription = effectDescription;
            Activated = activated;
        }
    }
}
