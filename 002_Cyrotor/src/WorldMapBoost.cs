/*
 * Builds and maintains the on-map visual for a MapBoost game entity. Ignite yields to the base
 * ignition, then fetches the positioning and mapping services and the player controller
 * repository, and casts the entity to MapBoost. It then subscribes to the entity's StatusChanged
 * event, copies the world position, parents the object under its world patch and spawns the boost
 * model. Each status change resyncs the model's particles with buff availability and spawns a
 * pickup effect on the first change. Release reverses this: it clears and invalidates the patch,
 * unsubscribes and destroys every spawned object.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using UnityEngine;

public class WorldMapBoost : WorldEntity, IWorldEntityWithCulling, IWorldEntityWithInterfaceConstraintCulling
{
    #region IWorldEntityWithCulling Members

    /// <summary>
    /// Plain stored flag, written and read only through the culling interface.
    /// </summary>
    bool IWorldEntityWithCulling.Visible
    {
        get;
        set;
    }

    /// <summary>
    /// The culling anchor sits one world unit above the transform, e.g. a transform at (3, 0, 5)
    /// gives (3, 1, 5).
    /// </summary>
    Vector3 IWorldEntityWithInterfaceConstraintCulling.AnchorPosition
    {
        get
        {
            return this.transform.position + Vector3.up;
        }
    }

    /// <summary>
    /// Always returns true, doing no preparation before culling.
    /// </summary>
    bool IWorldEntityWithCulling.PrepareForCulling()
    {
        return true;
    }

    Transform IWorldEntityWithCulling.Transform
    {
        get { return this.Transform; }
    }

    #endregion

    public static string FactionColorShaderParamName = "_FactionColor";
    private static int factionColorShaderParamId = -1;

    private IGlobalPositionningService GlobalPositionningService
    {
        get;
        set;
    }

    private IWorldEntityMappingService WorldEntityMappingService
    {
        get;
        set;
    }

    private MapBoost mapBoost;
    private GameObject mapBoostTypeObject;
    private GameObject mapBoostPickupFx;
    private ParticleControler boostParticleController;

    private IPlayerControllerRepositoryControl playerControllerRepositoryControl;

    /// <summary>
    /// Order matters here. The world position must be copied before Attach looks up the patch. The
    /// services, the player controller repository and mapBoost must all be set before
    /// CreateMapBoostType uses them. A non-MapBoost entity throws InvalidOperationException before
    /// any subscription is made.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
    {
        yield return base.Ignite(gameEntity, serviceProvider);

        this.GlobalPositionningService = serviceProvider.GetService<IGlobalPositionningService>();
        this.WorldEntityMappingService = serviceProvider.GetService<IWorldEntityMappingService>();

        // initialise playerControllerRepositoryControl
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Diagnostics.Assert(gameService != null);
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(playerControllerRepositoryService != null);
        // The repository service is cast to its control interface, which offers the
        // GetPlayerControllerById lookup that GetLocalPlayerEmpire relies on.
        this.playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        Diagnostics.Assert(this.playerControllerRepositoryControl != null);

        // link simulation object with world entity.
        this.mapBoost = gameEntity as MapBoost;
        if (this.mapBoost == null)
        {
            throw new System.InvalidOperationException("The game entity is not a pillar.");
        }
        // Subscribed here and removed in Release, so particle and pickup effects follow status
        // changes for the entity's lifetime.
        this.mapBoost.StatusChanged += OnMapBoostStatusChanged;
        // init world position.
        this.WorldPosition = this.mapBoost.WorldPosition;
        // attach to parent transform.
        this.Attach();
        // init the material.
        this.CreateMapBoostType();
    }

    /// <summary>
    /// Flags the patch under the current WorldPosition so it recombines its content. It
    /// dereferences GlobalPositionningService, so it must run before Release clears that service.
    /// </summary>
    public void InvalidatePatch()
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
        // patch may have been released before.
        if (worldPatch != null)
        {
            worldPatch.Invalidate(CombineFlag.Invalidated);
        }
    }

    /// <summary>
    /// Tear-down order: base release, clear patch content, invalidate the patch while the
    /// positioning service is still set, unsubscribe, destroy spawned objects, and only then drop
    /// the service reference.
    /// </summary>
    public override void Release()
    {
        base.Release();
        WorldPatchDependantBehaviour.ClearContentASAP(base.gameObject);
        this.InvalidatePatch();

        if (this.mapBoost != null)
        {
            this.mapBoost.StatusChanged -= OnMapBoostStatusChanged;
            this.mapBoost = null;
        }

        this.DestroyMapBoostType();
        this.GlobalPositionningService = null;
    }

    /// <summary>
    /// Parents this entity under the patch's rooted transform and moves it to the 3D position of
    /// WorldPosition. With no patch it logs and returns, leaving the transform unparented and no
    /// patch invalidated.
    /// </summary>
    private void Attach()
    {
        WorldPatch worldPatch = this.GlobalPositionningService.GetWorldPatch(base.WorldPosition);
        if (worldPatch == null)
        {
            global::Cyrotor.Diagnostics.LogError("Invalid null world patch for world position '{0}'.", new object[]
            {
                base.WorldPosition.ToString()
            });
            return;
        }

        this.transform.parent = worldPatch.RootedTransform;
        Vector3 position = this.GlobalPositionningService.Get3DPosition(base.WorldPosition);
        this.transform.position = position;
        this.InvalidatePatch();
    }

    /// <summary>
    /// Spawns the model through the mapping service under the "WorldMapBoost" key, passing the
    /// definition name in the context. It asserts no previous model exists, so it runs once per
    /// ignition.
    /// </summary>
    private void CreateMapBoostType()
    {
        // mapBoost type and cursor placement.
        Diagnostics.Assert(this.mapBoostTypeObject == null);
        InterpreterContext context = new InterpreterContext(null);

        context.Register("MapBoostDefinitionName", this.mapBoost.MapBoostDefinition.Name);

        // init mapBoost type.
        this.mapBoostTypeObject = this.WorldEntityMappingService.Instantiate(this.mapBoost, "WorldMapBoost", context);
        if (this.mapBoostTypeObject == null)
        {
            global::Cyrotor.Diagnostics.LogError("Invalid null map boost type game object.");
            return;
        }

        // associate to caller.
        this.mapBoostTypeObject.transform.parent = base.transform;
        this.mapBoostTypeObject.transform.localPosition = Vector3.zero;
        // Re-parenting keeps the child's world rotation, and that rotation is then reused as local
        // rotation, so the parent's rotation is applied on top of it.
        this.mapBoostTypeObject.transform.localRotation = this.mapBoostTypeObject.transform.rotation;

        boostParticleController = mapBoostTypeObject.GetComponent<ParticleControler>();
        if (boostParticleController != null)
        {
            // Particles start in the current buff availability state. Without a ParticleControler
            // component, no particle state is driven here or on later status changes.
            boostParticleController.status = (mapBoost.IsBuffAvailable);

            Empire villagesEmpire = GetLocalPlayerEmpire();
            // isFlame is only ever set to true here, when the local player's empire carries the
            // "FactionTraitFlamesHeatWave" tag; nothing resets it.
            if (villagesEmpire != null && villagesEmpire.SimulationObject.Tags.Contains((StaticString)"FactionTraitFlamesHeatWave"))
            {
                boostParticleController.isFlame = true;
            }
        }
    }

    /// <summary>
    /// Both fields are nulled after destruction, so repeated calls do nothing and a later status
    /// change can spawn a new pickup effect.
    /// </summary>
    private void DestroyMapBoostType()
    {
        if (mapBoostTypeObject != null)
        {
            GameObject.DestroyImmediate(mapBoostTypeObject);
            mapBoostTypeObject = null;
        }

        if (mapBoostPickupFx != null)
        {
            GameObject.DestroyImmediate(mapBoostPickupFx);
            mapBoostPickupFx = null;
        }
    }

    /// <summary>
    /// Every status change resyncs the particles with IsBuffAvailable, but the pickup effect is
    /// spawned only on the first change and then kept. If spawning fails, the field stays null and
    /// the next change tries again.
    /// </summary>
    private void OnMapBoostStatusChanged(object sender, EventArgs eventArgs)
    {
        if (boostParticleController != null)
        {
            boostParticleController.status = (mapBoost.IsBuffAvailable);
        }

        if (mapBoostPickupFx == null)
        {
            mapBoostPickupFx = this.WorldEntityMappingService.Instantiate(this.mapBoost, "MapBoostPickup", null);
            if (mapBoostPickupFx == null)
            {
                Diagnostics.LogError("Invalid null map boost pickup game object.");
                return;
            }

            mapBoostPickupFx.transform.parent = base.transform;
            mapBoostPickupFx.transform.localPosition = Vector3.zero;
            mapBoostPickupFx.transform.localRotation = mapBoostPickupFx.transform.rotation;
        }
    }

    /// <summary>
    /// Builds the controller id from the session user's account id (e.g. account 42 gives
    /// "player#42"). Returns null when there is no controller, no empire, or an empire that is not
    /// an Empire.
    /// </summary>
    private Empire GetLocalPlayerEmpire()
    {
        // Expected session state for the assertion below: the session must already be open.
        bool wasInit = true;

        // Get Session instance
        ISessionService sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(sessionService != null);
        Diagnostics.Assert(sessionService.Session != null);
        Diagnostics.Assert(sessionService.Session.IsOpened == wasInit);
        Diagnostics.Assert(sessionService.Session.SteamIDUser.AccountID == global::Cyrotor.Unity.Framework.Application.UserUniqueID);

        // Find Faction's owner
        string playerControllerId = "player#" + sessionService.Session.SteamIDUser.AccountID;
        PlayerController controller = this.playerControllerRepositoryControl.GetPlayerControllerById((StaticString)playerControllerId);
        if (controller != null && controller.Empire != null)
        {
            return controller.Empire as Empire;
        }
        return null;
    }
}
