/*
 * Fills one battle-effect row with the effect's small icon and a tooltip. The tooltip holds the
 * localized title, then the remaining round count in parentheses for effects that come from battle
 * actions, then a blank line and the localized description.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleEffectItem : MonoBehaviour
{
    public AgeTransform AgeTransform;
    public AgePrimitiveImage Icon;

    public void RefreshContent(GuiBattleEffect guiBattleEffect)
    {
        this.Icon.Image = guiBattleEffect.GetImageTexture(GuiPanel.IconSize.Small);

        this.AgeTransform.AgeTooltip.Content = AgeLocalizer.Instance.LocalizeString(guiBattleEffect.Title);

        if (guiBattleEffect is GuiBattleEffect_BattleAction)
        {
            GuiBattleEffect_BattleAction battleAction = guiBattleEffect as GuiBattleEffect_BattleAction;
            // Appended after the title and before the description, so the count sits on the title
            // line.
            this.AgeTransform.AgeTooltip.Content += string.Format(" ({0} \\7708\\)", battleAction.BattleEffectInstruction.RemainingRound);
        }

        this.AgeTransform.AgeTooltip.Content += "\n \n" + AgeLocalizer.Instance.LocalizeString(guiBattleEffect.Description);
    }
}
