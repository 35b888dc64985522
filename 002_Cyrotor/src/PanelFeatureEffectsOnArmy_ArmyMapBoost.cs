/*
 * Shows the map boost effects panel for the army held in the panel's context, and hides the panel
 * when that army has no boosts. OnLoadGame fetches game services and picks the effect parser.
 * OnShow refreshes the boost slots before the base layout runs, then sets visibility last.
 * OnUnloadGame clears the boost context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;

public class PanelFeatureEffectsOnArmy_ArmyMapBoost : PanelFeatureEffectsOnArmy
{
	private IMapBoostService mapBoostService;
	private IPlayerControllerRepositoryService playerControllerRepository;
	private IVisibilityService visibilityService;

    public override Cyrotor.StaticString InternalName
    {
        get
        {
            return "ArmyMapBoostPanel";
        }
        protected set
        {
        }
    }

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.mapBoostService = base.Game.Services.GetService<IMapBoostService>();
		this.playerControllerRepository = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.visibilityService = base.Game.Services.GetService<IVisibilityService>();
		// The parser is chosen the same way as in the base OnLoad: the GUI service's shared parser
		// if available, otherwise a new one bound to GuiService.
		this.simulationEffectParser = new SimulationEffectParser();
		if (this.GuiService is IGuiService)
		{
			this.simulationEffectParser = this.GuiService.GuiSimulationParser;
		}
		else
		{
			SimulationEffectParser temp = new SimulationEffectParser();
			temp.GuiService = this.GuiService;
			this.simulationEffectParser = temp;
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		bool isVisible = false;
        Army army = null;

        // The army comes from this.context. The base OnShow, however, looks for an Army in
        // parameters, so layout only happens when both hold one.
        if (this.context is Army)
		{
            army = (Army)this.context;
        }

		if (army != null && army.MapBoostsOnArmy.Count() > 0)
		{
            isVisible = true;
            Empire playerEmpire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
    		// The refresh runs before base.OnShow so that the context list is filled when the base
    		// lays out subtitles and computes height.
    		RefreshMapBoostEffects(army, playerEmpire);
		}

		yield return base.OnShow(parameters);

		// This is set after base.OnShow, so the final visibility is decided only by whether the
		// army carried boosts.
		this.AgeTransform.Visible = isVisible;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Clears the boost context before dropping service references and unloading the base.
		this.ClearMapBoostEffects();
		this.mapBoostService = null;
		base.OnUnloadGame(game);
	}
}
