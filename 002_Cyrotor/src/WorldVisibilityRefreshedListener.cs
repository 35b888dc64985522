using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Event;
using Cyrotor.Utilities.Maps;

/// <summary>
/// A component that allows a stationary behaviour (flora, explorers, towers, ...) to know
/// when a player is able to see their position. This behaviour generates events directly
/// via message sending when it need to refresh its position with its new position on the grid.
/// </summary>
public class WorldVisibilityRefreshedListener : MonoBehaviour
{
    // Different methods to handle its time refreshment on the world map grid.
    public enum RefreshMethod
    {
        // Uses registered events in the world visibility renderer service to be fired only on each change of exploration.
        Event,
        // Uses the standard update boucle and each frame checks for a change of exploration for the behavior's emire.
        Polling,
    }

    // This object is sending events to any object that may need it. The event has the name "OnWorldPositionExplored".
    // It can be nice to manage GameObject activation/pause/... or listen to another dedicated event..
    public RefreshMethod RefreshmentMethod = RefreshMethod.Polling;

    // Current exploration bits.
    int explorationBits;

    /// <summary>
    /// Exploration values per grid cell; each bit belongs to one empire and is masked with the
    /// empire's Bits.
    /// </summary>
    Cyrotor.Utilities.Maps.GridMap<short> explorationMap;

    IGlobalPositionningService globalPositionningService;

    IVisibilityRendererService visibilityRendererService;

    public Empire Empire { get; private set; }

    public WorldPosition WorldPosition { get; set; }

    private IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; set; }

    protected virtual void Awake()
    {
        // Start from Invalid so UpdateWorldPosition resolves the position once and OnDestroy
        // unregisters only when a position was actually found.
        WorldPosition = WorldPosition.Invalid;
    }

    // Unregister itself from imteractive events such has a visibility change at the given position
    protected virtual void OnDestroy()
    {
        if (WorldPosition.IsValid)
        {
            // Only Event mode registers a handler, but unregistering is attempted whenever the
            // position is valid.
            visibilityRendererService.UnregisterPatchVisibilityChangedEventHandler(WorldPosition, CheckForExplorationChange);
        }

        Empire = null;
        PlayerControllerRepositoryService = null;
        WorldPosition = WorldPosition.Invalid;
        globalPositionningService = null;
        visibilityRendererService = null;
    }

    // Gets necessary services, registered itself in the world map grid and then update it with an observer object needed if a
    // refreshment method is the polling (search a change of exploration bits for the player empire in the update loop).
    protected virtual void Start()
    {
        IGameService gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            Game game = gameService.Game as Game;
            if (game != null &&
                game.World != null &&
                game.World.Atlas != null)
            {
                this.explorationMap = game.World.Atlas.GetMap(WorldAtlas.Maps.Exploration) as GridMap<short>;
            }

            this.PlayerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        }

        // Without an exploration map no change can ever be detected, so the listener removes
        // itself rather than polling nothing.
        if (this.explorationMap == null)
        {
            Destroy(this);
            return;
        }

        IViewService service = Services.GetService<IViewService>();
        if (service == null)
        {
            Diagnostics.LogError("Can't retrieve view service.");
            Destroy(this);
            return;
        }

        WorldView worldView = service.FindByType(typeof(WorldView)) as WorldView;
        if (worldView == null || worldView.CurrentWorldViewTechnique == null)
        {
            Diagnostics.LogError("Can't retrieve the world view technique.");
            Destroy(this);
            return;
        }

        this.globalPositionningService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        this.visibilityRendererService = worldView.CurrentWorldViewTechnique.Services.GetService<IVisibilityRendererService>();

        // Resolves the grid position now that the positioning service exists; in Event mode this
        // also subscribes to visibility changes.
        UpdateWorldPosition();
    }

    private void CheckForExplorationChange()
    {
        // Only major empires carry exploration bits, so with no active player or another empire
        // type nothing is sent.
        MajorEmpire majorEmpire = this.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return;
        }

        // Retries resolving the position in case it was still invalid at Start.
        this.UpdateWorldPosition();
        if (this.WorldPosition.IsValid == false)
        {
            return;
        }

        int _explorationBits;
        if (this.explorationMap != null)
        {
            // Masking with the empire's bits keeps only what the active empire explored, e.g. a
            // cell value of 0b0110 with Bits 0b0010 gives 2.
            _explorationBits = explorationMap.GetValue(WorldPosition) & majorEmpire.Bits;
            // The message is sent only on change, so receivers see each transition once rather
            // than every frame.
            if (_explorationBits != explorationBits)
            {
                explorationBits = _explorationBits;
                // Receivers are other components on this GameObject, such as
                // WorldVisibilityConstrainedAudioEmitter; none is required.
                base.SendMessage("OnWorldPositionExplored", _explorationBits, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    // Look for activePlayerController Empire bits change.
    private void Update()
    {
        // In Event mode the check still runs when the active empire changes, because the stored
        // bits belong to the previous empire.
        bool check = RefreshmentMethod == RefreshMethod.Polling;
        Diagnostics.Assert(PlayerControllerRepositoryService != null);

        Empire empire = this.PlayerControllerRepositoryService.ActivePlayerController != null ? this.PlayerControllerRepositoryService.ActivePlayerController.Empire as Empire : null;
        if (this.Empire != empire)
        {
            this.Empire = empire;
            check = true;
        }

        // Check for exploration change
        if (check)
        {
            this.CheckForExplorationChange();
        }
    }

    // Register the transform position on the global world positionning service and register the
    // updating method requested by the behavior with a fonction triggered when the position is invalid or not.
    private void UpdateWorldPosition()
    {
        WorldPosition currentWorldPosition = this.WorldPosition;
        if (currentWorldPosition.IsValid)
        {
            // The position is resolved only once, which suits stationary objects; a moved object
            // keeps its old cell.
            return;
        }

        Diagnostics.Assert(this.globalPositionningService != null);
        this.WorldPosition = this.globalPositionningService.GetWorldPosition(this.transform.position);

        if (RefreshmentMethod == RefreshMethod.Event)
        {
            // We automatically subscribe the patch visibility change at our new world position
            if (WorldPosition.IsValid)
            {
                Diagnostics.Assert(this.visibilityRendererService != null);
                // Registration happens only once, because the early return above prevents a second
                // subscription.
                this.visibilityRendererService.RegisterPatchVisibilityChangedEventHandler(WorldPosition, CheckForExplorationChange);
            }
        }
    }
}
