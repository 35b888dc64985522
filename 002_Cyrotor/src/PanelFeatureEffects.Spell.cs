/*
 * Lists the battle actions of a spell whose prerequisites the tooltip's empire meets, each shown
 * by its GUI element title, and loads them into the effect mapper before the base show runs; any
 * other context skips the load.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_Spell : PanelFeatureEffects
{
    public override StaticString InternalName
    {
        get
        {
            return "Effects_Booster";
        }
    }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        SpellDefinitionTooltipData spellDefinition = null;
        if (context is SpellDefinitionTooltipData)
        {
            spellDefinition = context as SpellDefinitionTooltipData;
        }
        if (spellDefinition != null)
        {
            List<SimulationEffect.EffectDescription> effects = new List<SimulationEffect.EffectDescription>();
            for (int i = 0; i < spellDefinition.SpellDefinition.SpellBattleActions.Length; i++)
            {
                // Actions that fail the empire's prerequisites are left out, and passing actions
                // without a GUI element are skipped too.
                if (spellDefinition.SpellDefinition.SpellBattleActions[i].CheckPrerequisites(spellDefinition.Empire))
                {
                    GuiElement guiElement;
                    if (GuiService.GuiPanelHelper.TryGetGuiElement(spellDefinition.SpellDefinition.SpellBattleActions[i].Name, out guiElement))
                    {
                        effects.Add(new SimulationEffect.EffectDescription(guiElement.Title));
                    }
                }
            }
            // The mapper is loaded only here, so it receives an empty list when no action
            // qualifies.
            this.EffectMapper.LoadEffects(effects, true);
        }

        yield return base.OnShow(parameters);
    }
}
