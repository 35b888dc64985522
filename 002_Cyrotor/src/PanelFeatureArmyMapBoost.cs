/*
 * Shows or hides a map-boost section for an army. Services are looked up when a game loads, and
 * OnShow reads the active player's empire through the player controller repository, so showing
 * before OnLoadGame has run would find no repository. The section is made visible only when the
 * context is an Army carrying at least one map boost, and only then is its title set.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureArmyMapBoost : GuiPanelFeature
{
	public PanelFeatureArmyMapBoost()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "PanelFeatureArmyMapBoost";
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
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		bool isVisible = false;
		Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
		Army army = null;
		if (this.context is Army)
		{
			army = ((Army)this.context);
		}
		// A non-army context leaves army null, so the section stays hidden and the title keeps its
		// old text.
		if (army != null && army.MapBoostsOnArmy.Count > 0)
		{
			isVisible = true;
			this.Title.Text = AgeLocalizer.Instance.LocalizeString("%MapBoostsEffectsOnArmy");
		}
		yield return base.OnShow(parameters);
		// Visibility is applied after the base show step has finished.
		base.AgeTransform.Visible = isVisible;
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.mapBoostService = null;
		base.OnUnloadGame(game);
	}

	public AgePrimitiveLabel Title;

	private IMapBoostService mapBoostService;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private IVisibilityService visibilityService;
}
