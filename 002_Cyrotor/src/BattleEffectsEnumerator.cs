/*
 * Rebuilds the list of battle effects shown for one battle unit and lays them out in a table.
 * RefreshContent puts the unit's rounded battle morale first, then adds an entry for each active
 * effect instruction that has a GUI element. It hands the list to the table, which calls
 * RefreshBattleEffectInstruction for each row. Awake must run before RefreshContent, because it
 * creates the row delegate the table uses.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class BattleEffectsEnumerator : MonoBehaviour
{
    public Transform BattleEffectItemPrefab;
    public AgeTransform AgeTransform;
    public AgePrimitiveLabel Title;
    public AgeTransform BattleEffectsTable;

    private AgeTransform.RefreshTableItem<GuiBattleEffect> refreshBattleEffectInstructionDelegate;

    /// <summary>
    /// Reused between refreshes and cleared at the start of each one.
    /// </summary>
    private List<GuiBattleEffect> filteredBattleEffectInstructions = new List<GuiBattleEffect>();

    public void RefreshContent(WorldBattleUnit worldBattleUnit)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        this.filteredBattleEffectInstructions.Clear();

        // Unit Morale Battle Effect

        int battleMorale = Mathf.RoundToInt(worldBattleUnit.EncounterUnit.GetPropertyValue(SimulationProperties.BattleMorale));
        this.filteredBattleEffectInstructions.Add(new GuiBattleEffect_Moral(battleMorale));

        // Units effects

        GuiElement guiElement;
        int effectLevel;
        for (int i = 0; i < worldBattleUnit.ActiveBattleEffectInstructions.Count; ++i)
        {
            // The lookup key is the effect name plus a level. An ability level of 0 or less maps
            // to 1, and a level of 2 maps to 3, so an effect named Burn at level 2 is looked up as
            // Burn3. Instructions without a matching element are not shown.
            effectLevel = 1;
            if (worldBattleUnit.ActiveBattleEffectInstructions[i].UnitAbilityLevel > 0)
            {
                effectLevel = worldBattleUnit.ActiveBattleEffectInstructions[i].UnitAbilityLevel + 1;
            }

            // Retrieve GUI element for the same battle effect and with the good ability level
            if (guiPanelHelper.TryGetGuiElement((string)worldBattleUnit.ActiveBattleEffectInstructions[i].BattleEffectName + effectLevel, out guiElement))
            {
                // if not cumulable, do not display the same battle effect multiple times
                if (worldBattleUnit.ActiveBattleEffectInstructions[i].IsCumulable
                    || !this.filteredBattleEffectInstructions.Exists((GuiBattleEffect match) => { return match is GuiBattleEffect_BattleAction && (match as GuiBattleEffect_BattleAction).BattleEffectInstruction.BattleEffectName == worldBattleUnit.ActiveBattleEffectInstructions[i].BattleEffectName; }))
                {
                    this.filteredBattleEffectInstructions.Add(new GuiBattleEffect_BattleAction(worldBattleUnit.ActiveBattleEffectInstructions[i]));
                }
            }
        }

        this.BattleEffectsTable.Height = 0;
        this.BattleEffectsTable.ReserveChildren(this.filteredBattleEffectInstructions.Count, this.BattleEffectItemPrefab, "BattleEffectItem");
        this.BattleEffectsTable.RefreshChildrenIList<GuiBattleEffect>(this.filteredBattleEffectInstructions, this.refreshBattleEffectInstructionDelegate, true, false);
        this.BattleEffectsTable.ArrangeChildren();
        // The panel grows or shrinks to end at the bottom of the arranged table.
        this.AgeTransform.Height = this.BattleEffectsTable.Y + this.BattleEffectsTable.Height;

        // The title and its tooltip hold localization keys, chosen by whether any entry was
        // collected.
        if (this.filteredBattleEffectInstructions.Count > 0)
        {
            this.Title.Text = "%BattleEffectsEnumeratorTitle";
            this.Title.AgeTransform.AgeTooltip.Content = "%BattleEffectsEnumeratorDescription";
        }
        else
        {
            this.Title.Text = "%BattleEffectsEnumeratorNoneTitle";
            this.Title.AgeTransform.AgeTooltip.Content = "%BattleEffectsEnumeratorNoneDescription";
        }
    }

    protected virtual void Awake()
    {
        // Created once here and passed to the table on every refresh.
        this.refreshBattleEffectInstructionDelegate = new AgeTransform.RefreshTableItem<GuiBattleEffect>(this.RefreshBattleEffectInstruction);
    }

    protected virtual void OnDestroy()
    {
        this.refreshBattleEffectInstructionDelegate = null;
    }

    private void RefreshBattleEffectInstruction(AgeTransform tableItem, GuiBattleEffect guiBattleEffect, int index)
    {
        // Each table row must carry a BattleEffectItem component, which draws the entry.
        BattleEffectItem battleEffectItem = tableItem.GetComponent<BattleEffectItem>();
        battleEffectItem.RefreshContent(guiBattleEffect);
    }
}
