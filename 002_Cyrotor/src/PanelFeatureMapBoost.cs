/*
 * Shows the name of a map boost at the context's position, and hides the panel otherwise. Services
 * are captured when a game loads, and the boost service is dropped on unload. OnShow takes the
 * position from a WorldPosition or an IWorldPositionable. It requires a valid position, visibility
 * for the active player, and an available boost. Visibility is applied after the base show.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureMapBoost : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	private IMapBoostService mapBoostService;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private IVisibilityService visibilityService;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "MapBoostPanel";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		mapBoostService = Game.Services.GetService<IMapBoostService>();
		playerControllerRepository = Game.Services.GetService<IPlayerControllerRepositoryService>();
		visibilityService = Game.Services.GetService<IVisibilityService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		bool isVisible = false;
		// Any other context leaves the position Invalid, which fails the IsValid check below.
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (context is WorldPosition)
		{
			worldPosition = (WorldPosition)context;
		}
		else if (context is IWorldPositionable)
		{
			worldPosition = (context as IWorldPositionable).WorldPosition;
		}
		Empire playerEmpire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		// An empire tagged "FactionTraitFlamesHeatWave" counts every position as visible.
		bool positionIsVisible = visibilityService.IsWorldPositionVisibleFor(worldPosition, playerEmpire) || playerEmpire.SimulationObject.Tags.Contains("FactionTraitFlamesHeatWave");
		MapBoost boost = mapBoostService.GetMapBoostAtPosition(worldPosition);
		if (worldPosition.IsValid && positionIsVisible && boost != null && boost.IsBuffAvailable)
		{
			isVisible = true;
			IGuiEntity guiEntity = boost.MapBoostDefinition;
			// The title is the localized Gui title of the boost's definition.
			Title.Text = AgeLocalizer.Instance.LocalizeString(guiEntity.Gui.Title);
		}
		yield return base.OnShow(parameters);
		// Set after base.OnShow has run, so the panel is hidden whenever any condition above
		// failed.
		base.AgeTransform.Visible = isVisible;
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		mapBoostService = null;
		base.OnUnloadGame(game);
	}
}
