/*
 * Shows a damage notice for a tile whose river mapping hurts units that enter it, and hides the
 * panel otherwise. OnShow turns the context into a world position, follows river id to mapping
 * name to RiverTypeMapping, and looks for a Damage layer named OnEnter. A match picks one GUI
 * element, whose localized tooltip EffectOverride becomes the only effect line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureEffects_DamageableTile : PanelFeatureEffects
{
	private IWorldPositionningService worldPositionningService;
    private IWeatherService weatherService;
	/// <summary>
	/// Reused across shows. It is cleared at the start of every OnShow.
	/// </summary>
	private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();

    public override Cyrotor.StaticString InternalName
    {
        get
        {
            return "Effects_DamageableTile";
        }
    }

	protected override IEnumerator OnLoadGame()
	{
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
    }

	protected override IEnumerator OnShow(params object[] parameters)
	{
		effectDescriptions.Clear();
        this.EffectMapper.LoadEffects(null, true);
        // Contexts that are neither a WorldPosition nor positionable leave this Invalid, so no
        // river lookup happens and the panel hides.
        WorldPosition worldPosition = WorldPosition.Invalid;
        if (this.context is WorldPosition)
        {
            worldPosition = (WorldPosition)context;
        }
        else if (this.context is IWorldPositionable)
        {
            worldPosition = (context as IWorldPositionable).WorldPosition;
        }
        StaticString guiElementName = string.Empty;

        if (worldPosition.IsValid)
        {
            short riverID = this.worldPositionningService.GetRiverId(worldPosition);
            StaticString riverMappingName = this.worldPositionningService.GetRiverTypeMappingName(riverID);

            // An empty mapping name, as for a tile with no river mapping, skips the database
            // lookup.
            if (!StaticString.IsNullOrEmpty(riverMappingName))
            {
                IDatabase<RiverTypeMapping> riverMappingDatabase = Databases.GetDatabase<RiverTypeMapping>(false);
                RiverTypeMapping riverTypeMapping = null;

                if (riverMappingDatabase.TryGetValue(riverMappingName, out riverTypeMapping) && riverTypeMapping != null)
                {
                    for (int layerIndex = 0; layerIndex < riverTypeMapping.Layers.Length; layerIndex++)
                    {
                        // Any layer with Type "Damage" and Name "OnEnter" selects the element. The
                        // loop does not stop early, but every match sets the same name.
                        if (riverTypeMapping.Layers[layerIndex].Type.Equals("Damage") && riverTypeMapping.Layers[layerIndex].Name.Equals("OnEnter"))
                        {
                            guiElementName = "DamageableTileLavaRiver";
                        }
                    }
                }
            }
        }
        
        GuiElement guiElement;

        // The empty guiElementName doubles as the flag for "no damaging river found".
        if (!guiElementName.Equals(string.Empty))
        {
            if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiElementName, out guiElement) && guiElement is ExtendedGuiElement)
            {
                ExtendedGuiElement extendedGuiElement = (guiElement as ExtendedGuiElement);

                if (extendedGuiElement.TooltipElement != null && !string.IsNullOrEmpty(extendedGuiElement.TooltipElement.EffectOverride))
                {
                    SimulationEffect.EffectDescription effectDescription = new SimulationEffect.EffectDescription();
                    effectDescription.Override = AgeLocalizer.Instance.LocalizeString(extendedGuiElement.TooltipElement.EffectOverride);
                    effectDescriptions.Add(effectDescription);
                }
            }
        }

        // Loaded even when empty, so a tile with no match ends with an empty list.
        this.EffectMapper.LoadEffects(effectDescriptions, true);
        yield return base.OnShow(parameters);
        // Visibility depends only on the river match, even if no override line was added.
        if (!guiElementName.Equals(string.Empty))
        {
            this.Title.Text = "%WeatherWorldEffectTitle";
            base.AgeTransform.Visible = true;
        }
        else
        {
            base.AgeTransform.Visible = false;
        }

        yield break;
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        base.OnUnloadGame(game);
    }
}
