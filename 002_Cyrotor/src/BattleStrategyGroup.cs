/*
 * Sets up one toggle for a targeting strategy. Switching it calls the given method on the client
 * object with the strategy name as data, and the strategy's GUI element supplies the tooltip and
 * icon when found. Engage starts the icon's alpha animation, and Reset stops it and restores full
 * opacity.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

[Diagnostics.Tag("Gui")]
public class BattleStrategyGroup : MonoBehaviour
{
    public AgeTransform AgeTransform;
    public AgeControlToggle Toggle;
    public AgePrimitiveImage StrategyIcon;
    public AgeModifierAlpha IconModifier;

    public void SetupStrategy(StaticString targettingStrategy, GameObject client, string method)
    {
        IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

        this.Toggle.OnSwitchObject = client;
        this.Toggle.OnSwitchMethod = method;
        this.Toggle.OnSwitchData = (string)targettingStrategy;

        GuiElement guiElement;
        if (guiPanelHelper.TryGetGuiElement(targettingStrategy, out guiElement))
        {
            this.AgeTransform.AgeTooltip.Content = guiElement.Description;

            Texture2D thumbnailTexture;
            if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out thumbnailTexture))
            {
                this.StrategyIcon.Image = thumbnailTexture;
            }
        }
    }

    public void Engage()
    {
        this.IconModifier.StartAnimation();
    }

    public void Reset()
    {
        this.IconModifier.Reset();
        this.StrategyIcon.AgeTransform.Alpha = 1;
    }

    /// <summary>
    /// Clears the client reference so the toggle no longer points at it after destruction.
    /// </summary>
    protected void OnDestroy()
    {
        this.Toggle.OnSwitchObject = null;
    }
}
