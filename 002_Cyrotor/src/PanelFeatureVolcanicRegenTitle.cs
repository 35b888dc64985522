/*
 * Shows a volcanic regeneration title for a WorldPosition or positionable context when the tile
 * carries the TerrainTagVolcanic tag and the active empire lacks the FactionTraitFlames3 tag. The
 * positioning service is cached in OnLoadGame and cleared in OnUnloadGame. An invalid position
 * keeps the panel hidden.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureVolcanicRegenTitle : GuiPanelFeature
{
	private IWorldPositionningService worldPositioningService;

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositioningService = base.Game.Services.GetService<IWorldPositionningService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		bool isVisible = false;
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		// Looked up on every show; the cast below assumes the active controller's empire is an
		// Empire.
		var playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = (Empire)playerControllerRepositoryService.ActivePlayerController.Empire;

		if (worldPosition != WorldPosition.Invalid)
		{
		    // Both conditions must hold: the panel is hidden on non-volcanic tiles and for empires
		    // with the flames trait.
		    isVisible = (worldPositioningService.ContainsTerrainTag(worldPosition, "TerrainTagVolcanic") && !empire.SimulationObject.Tags.Contains("FactionTraitFlames3"));
	    }

		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = isVisible;
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositioningService = null;
	}
}
