/*
 * Shows a road title when the active player's empire has its bit set in the cadaster map at the
 * context's world position. The cadaster map is fetched from the world atlas at game load and read
 * as one byte per tile, which is ANDed with the empire's Bits mask. In every other case the title
 * stays empty and the base OnShow hides the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Utilities.Maps;
using System.Collections;
using System.Collections.Generic;

public class PanelFeatureResume_Road : PanelFeatureResume
{
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private IWorldPositionningService worldPositionningService;
    private GridMap<byte> cadasterMap;
    public override StaticString InternalName { get { return "Resume_Road"; } }


    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
        this.playerControllerRepositoryService = Game.Services.GetService<IPlayerControllerRepositoryService>();
        this.cadasterMap = this.worldPositionningService.World.Atlas.GetMap(WorldAtlas.Maps.Cadaster) as GridMap<byte>;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.HeaderTitle.Text = string.Empty;
        this.EffectMapper.LoadEffects(null, true);
        WorldPosition ワールドPosition = WorldPosition.Invalid;
        if (this.context is WorldPosition)
        {
            ワールドPosition = (WorldPosition)this.context;
        }
        else if (this.context is IWorldPositionable)
        {
            IWorldPositionable worldPositionable = this.context as IWorldPositionable;
            ワールドPosition = worldPositionable.WorldPosition;
        }
        // An invalid position skips the map read and leaves the panel hidden.
        if (ワールドPosition.IsValid)
        {
            // Example: a tile byte of 0b0110 and an empire mask of 0b0100 give 4, so the title is
            // set; with a mask of 0b0001 the result is 0 and the title is not set.
            if ((WorldPositionExtension.GetValue<byte>(this.cadasterMap, ワールドPosition) & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) > 0)
            {
                this.HeaderTitle.Text = "%RoadTitle";
            }
            else
            {
                base.AgeTransform.Height = 0f;
            }
        }
        yield return base.OnShow(parameters);
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.worldPositionningService = null;
        this.playerControllerRepositoryService = null;
        base.OnUnloadGame(game);
    }
}
