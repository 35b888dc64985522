/*
 * Describes the weather at the context's world position. OnShow asks the weather service for the
 * weather definition there and titles the header from that weather's GUI element. When modifiers
 * are displayed and that element is an ExtendedGuiElement whose tooltip has an effect override,
 * the localized override is shown as a single effect line.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureResume_Weather : PanelFeatureResume
{
    private IWeatherService weatherService;
    private IWorldPositionningService worldPositionningService;
    /// <summary>
    /// Reused list, cleared at each OnShow, so effects never pile up across shows.
    /// </summary>
    private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

    public override StaticString InternalName { get { return "Resume_Weather"; } }

    #region Methods

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.weatherService = base.Game.Services.GetService<IWeatherService>();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        effectDescriptions.Clear();

        this.HeaderTitle.Text = string.Empty;
        this.EffectMapper.LoadEffects(null, true);
        WorldPosition ワールドPosition = WorldPosition.Invalid;
        if (this.context is WorldPosition)
        {
            ワールドPosition = (WorldPosition)this.context;
        }
        else if (this.context is IWorldPositionable)
        {
            ワールドPosition = (this.context as IWorldPositionable).WorldPosition;
        }
        WeatherDefinition weather = null;
        if (ワールドPosition.IsValid)
        {
            // No weather definition, or an invalid position, leaves the title empty and the panel
            // hidden.
            weather = this.weatherService.GetWeatherDefinitionAtPosition(ワールドPosition);
        }
        if (weather != null)
        {
            GuiElement guiElement;
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(weather.Name, out guiElement))
            {
                this.HeaderTitle.Text = guiElement.Title;
            }

            if (guiElement is ExtendedGuiElement && this.DisplayModifiers)
            {
                ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
                if (extendedGuiElement.TooltipElement != null && !string.IsNullOrEmpty(extendedGuiElement.TooltipElement.EffectOverride))
                {
                    // This description carries only the localized override text in place of parsed
                    // effects.
                    EffectDescription effectDescription = new EffectDescription();
                    effectDescription.Override = AgeLocalizer.Instance.LocalizeString(extendedGuiElement.TooltipElement.EffectOverride);
                    effectDescriptions.Add(effectDescription);
                }
            }
        }

        // Loaded even when the list is empty, which clears anything shown before.
        this.EffectMapper.LoadEffects(effectDescriptions, true);

        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.weatherService = null;
        this.worldPositionningService = null;
        base.OnUnloadGame(game);
    }
    #endregion Methods
}
