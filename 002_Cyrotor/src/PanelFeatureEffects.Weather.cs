/*
 * Shows the weather effect at a map position taken from the tooltip context, either a
 * WorldPosition or anything positionable. The weather service, fetched in OnLoadGame, gives the
 * definition at that position. That definition's extended GUI element can supply one localized
 * override line for the effect mapper. After the base show, the panel is hidden unless a weather
 * definition was found.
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

public class PanelFeatureEffects_Weather : PanelFeatureEffects
{
    private IWorldPositionningService worldPositionningService;
    private IWeatherService weatherService;
    /// <summary>
    /// Reused across shows and cleared at the start of each one.
    /// </summary>
    private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
    public override StaticString InternalName
    {
        get
        {
            return "Effects_Weather";
        }
    }
    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.worldPositionningService = this.Game.Services.GetService<IWorldPositionningService>();
        this.weatherService = this.Game.Services.GetService<IWeatherService>();
    }
    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.effectDescriptions.Clear();
        // Loading null first empties the mapper before the rebuilt list is loaded below.
        this.EffectMapper.LoadEffects(null, true);
        WorldPosition position = WorldPosition.Invalid;
        if (context is WorldPosition)
        {
            position = (WorldPosition)this.context;
        }
        else if (context is IWorldPositionable)
        {
            position = (context as IWorldPositionable).WorldPosition;
        }
        WeatherDefinition weatherDefinition = null;
        // An invalid position, including any context that is neither kind, leaves the definition
        // null and the panel hidden.
        if (position.IsValid)
        {
            weatherDefinition = this.weatherService.GetWeatherDefinitionAtPosition(position);
        }
        GuiElement guiElement;
        if (weatherDefinition != null && base.GuiService.GuiPanelHelper.TryGetGuiElement(weatherDefinition.Name, out guiElement) &&
            guiElement is ExtendedGuiElement)
        {
            ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
            // Only an override with text adds an entry; otherwise the mapper gets an empty list.
            if (extendedGuiElement.TooltipElement != null && !string.IsNullOrEmpty(extendedGuiElement.TooltipElement.EffectOverride))
            {
                SimulationEffect.EffectDescription effectDescription = new SimulationEffect.EffectDescription();
                effectDescription.Override = AgeLocalizer.Instance.LocalizeString(extendedGuiElement.TooltipElement.EffectOverride);
                this.effectDescriptions.Add(effectDescription);
            }
        }
        this.EffectMapper.LoadEffects(this.effectDescriptions, true);
        yield return base.OnShow(parameters);

        // These settings come after the base show, so they take effect over whatever it set.
        if (weatherDefinition != null)
        {
            Title.Text = "%WeatherWorldEffectTitle";
            AgeTransform.Visible = true;
        }
        else
        {
            AgeTransform.Visible = false;
        }
    }
    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        base.OnUnloadGame(game);
    }
}
