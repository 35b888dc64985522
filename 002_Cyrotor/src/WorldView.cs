/*
 * Runs the world view of a game. Awake fetches the camera controller, world controller and world
 * renderer from the same object. Per game, LoadGame loads the renderer and the controller, waits
 * for an active player controller, and then loads a rendering technique. Techniques come from the
 * WorldViewTechniques prefabs and are picked by name. ReloadCurrentWorldViewTechnique releases the
 * old technique, then ignites the new one, builds patches sized by it, loads it and raises Loaded,
 * and raises Ready after the renderer's next PostDraw. A failure posts the out-of-game runtime
 * state. Update reads debug keys, and UnloadGame tears everything down unless the application is
 * quitting.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using UnityEngine;
using ICommandService = Cyrotor.Unity.Framework.ICommandService;
using Application = UnityEngine.Application;

[Diagnostics.Tag("View")]
public class WorldView : View
{
    public string DefaultWorldViewTechniqueName = "Default";
    public GameObject[] WorldViewTechniques;
    public static float ElevationHeight = 0.3f;
    public event EventHandler<WorldViewTechniqueChangeEventArgs> WorldViewTechniqueChange;
    /// <summary>
    /// This is the WorldViewCameraController fetched in Awake; it is null if the object has none.
    /// </summary>
    public override ICameraController CameraController { get { return this.cameraController; } }
    public StaticString CurrentWorldViewTechniqueName
    {
        get
        {
            if (this.currentWorldViewTechnique == null)
            {
                return StaticString.Empty;
            }

            return this.currentWorldViewTechnique.Name;
        }
    }
    
    public WorldViewTechnique CurrentWorldViewTechnique { get { return this.currentWorldViewTechnique; } private set { this.currentWorldViewTechnique = null; } }
    public WorldController WorldController { get { return this.worldController; } }
    public WorldRenderer WorldRenderer { get { return this.worldRenderer; } }

    public override void Activate(bool active, params object[] parameters)
    {
        base.Activate(active, parameters);

        IAudioLayeredMusicService audioLayeredMusicService = Services.GetService<IAudioLayeredMusicService>();
        if (audioLayeredMusicService != null && active == false)
        {
            // Ambiance music stops only on deactivation; activating the view leaves the music
            // unchanged.
            audioLayeredMusicService.StopAmbianceMusic();
        }
    }

    public override void Focus(bool focused)
    {
        base.Focus(focused);

        if (focused)
        {
            if (this.CameraService != null)
            {
                Diagnostics.Log("Camera controller set!");
                // The camera service receives this view's controller before the default technique
                // starts loading.
                this.CameraService.CameraController = this.CameraController;
            }
            // This only starts a coroutine, so the technique is not loaded yet when Focus returns.
            this.ReloadWorldViewTechnique(this.DefaultWorldViewTechniqueName);

            ICursorService cursorService = Services.GetService<ICursorService>();
            if (cursorService != null)
            {
                cursorService.ChangeCursor(typeof(WorldCursor));
            }
        }
    }

    public void ReloadWorldViewTechnique(StaticString name)
    {
        // The first prefab whose technique has the name wins. An unknown name, or a prefab without
        // the component, does nothing.
        for (int i = 0; i < this.WorldViewTechniques.Length; i++)
        {
            WorldViewTechnique technique = this.WorldViewTechniques[i].GetComponent<WorldViewTechnique>();
            if (technique != null && technique.Name == name)
            {
                // Exceptions thrown inside the coroutine reach the callback instead of the caller.
                UnityCoroutine.StartCoroutine(this, this.ReloadCurrentWorldViewTechnique(this.WorldViewTechniques[i]),
                    this.ReloadCurrentWorldViewTechnique_ExceptionCallback);
                break;
            }
        }
    }
    
    protected override void Awake()
    {
        base.Awake();
        this.cameraController = this.GetComponent<WorldViewCameraController>();
        this.worldController = this.GetComponent<WorldController>();
        this.worldRenderer = this.GetComponent<WorldRenderer>();
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        Diagnostics.Log("Loading the world view... loading the camera controller...");
        if (this.cameraController != null)
        {
            yield return this.cameraController.Load();
        }

        Diagnostics.Log("Loading the world view... loading the world renderer...");

        // Update returns early until this is set, so the debug keys stay inactive before Load.
        this.cursorService = Services.GetService<ICursorService>();
        Diagnostics.Log("Loading the world view... complete!");
    }

    protected override IEnumerator LoadGame(IGame game)
    {
        yield return base.LoadGame(game);

        // Given no technique (their prefabs are the engine's assets), the world view holds the placeholder of its
        // default one while it has a game.
        WorldViewPlaceholder.GiveTechnique(this);

        if (this.worldRenderer != null)
        {
            yield return this.worldRenderer.Load();
        }
        
        // The as-cast yields null when the game is not a Game, and that null is passed to the
        // world controller.
        var fantasyGame = this.Game as Game;
        if (this.worldController != null)
        {
            yield return this.worldController.LoadGame(fantasyGame);
        }

        // The world view shows its game once the game binds the active player's controller: its technique draws
        // the world as that player sees it (the visibility renderer reads the player's empire as it loads), and the
        // game of a save is set before its client is launched.
        IPlayerControllerRepositoryService playerControllerRepositoryService = game.Services.GetService<IPlayerControllerRepositoryService>();
        // Polls once per frame with no timeout until a player controller is bound.
        while (playerControllerRepositoryService.ActivePlayerController == null)
        {
            yield return null;
        }

        // Shown since the start, before any game, the world view has the focus already: it loads its technique
        // with its game.
        if (this.IsFocused)
        {
            this.ReloadWorldViewTechnique(this.DefaultWorldViewTechniqueName);
        }
    }

    protected void OnApplicationQuit()
    {
        // Unity calls this before destroying objects at quit; the flag makes UnloadGame skip
        // teardown then.
        this.onApplicationQuitCalled = true;
    }
    
    protected override void UnloadGame(IGame game)
    {
        if (this.onApplicationQuitCalled == true)
        {
            return;
        }

        Diagnostics.Log("Unloading game; destroying the world view technique...");
        // The technique goes first: releasing it also destroys the patches and raises the
        // Releasing and Released events before the controller and renderer unload.
        this.ReleaseCurrentWorldViewTechnique();

        Diagnostics.Log("Unloading game; destroying all world patches...");
        this.worldController.UnloadGame(game);
        this.worldRenderer.Unload();
        // This undoes the GiveTechnique call made in LoadGame.
        WorldViewPlaceholder.TakeTechnique(this);

        base.UnloadGame(game);
    }

    protected virtual void Update()
    {
        if (this.cursorService == null)
        {
            return;
        }

        Cyrotor.Unity.View.Cursor currentCursor = this.cursorService.CurrentCursor;
        // G swaps between the god cursor and the normal cursor, but only in alpha or lower builds
        // or with modding tools on.
        if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.Alpha || Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
        {
            if (UnityEngine.Input.GetKeyUp(KeyCode.G))
            {
                if (currentCursor != null && currentCursor is GodWorldCursor)
                {
                    this.cursorService.ChangeCursor(typeof(WorldCursor));
                }
                else
                {
                    this.cursorService.ChangeCursor(typeof(GodWorldCursor));
                }
            }
        }

        if (UnityEngine.Input.GetKeyUp(KeyCode.Tab) == true)
        {
            // Tab cycles only when there are at least two prefabs and a technique is loaded.
            if (this.WorldViewTechniques.Length > 1 && this.currentWorldViewTechnique != null)
            {
                for (int i = 0; i < this.WorldViewTechniques.Length; i++)
                {
                    var techniqueGO = this.WorldViewTechniques[i];
                    var technique = techniqueGO.GetComponent<WorldViewTechnique>();
                    if (technique != null)
                    {
                        if (this.currentWorldViewTechnique.Name == technique.Name)
                        {
                            // Wraps to the next prefab. Example: with 3 prefabs and the current
                            // one at index 2, (2+1)%3 gives 0. The break stops the loop after i
                            // has been changed.
                            i = (i + 1) % this.WorldViewTechniques.Length;
                            UnityCoroutine.StartCoroutine(this, this.ReloadCurrentWorldViewTechnique(this.WorldViewTechniques[i]),
                                this.ReloadCurrentWorldViewTechnique_ExceptionCallback);
                            break;
                        }
                    }
                }
            }
        }

        if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.Beta)
        {
            if (UnityEngine.Input.GetKeyUp(KeyCode.F1) && (UnityEngine.Input.GetKey(KeyCode.LeftAlt)))
            {
                // Alt+F1 toggles a mode in which F2 to F6 send commands through the command
                // service.
                this.gdcCheatActivation = !this.gdcCheatActivation;
            }

            if (this.gdcCheatActivation)
            {
                ICommandService commandService = Services.GetService<ICommandService>();
                if (UnityEngine.Input.GetKeyUp(KeyCode.F2))
                {
                    commandService.Execute("/ShowMeTheMoney");
                }
                if (UnityEngine.Input.GetKeyUp(KeyCode.F3))
                {
                    commandService.Execute("/ShowMeTheWay");
                }
                if (UnityEngine.Input.GetKeyUp(KeyCode.F4))
                {
                    var seasonService = this.Game.Services.GetService<ISeasonService>();
                    // F4 flips the season: summer sends one command, and any other season sends
                    // the other.
                    if (seasonService.GetCurrentSeason().SeasonDefinition.SeasonType == "Summer")
                    {
                        commandService.Execute("/WinterIsComing");
                    }
                    else
                    {
                        commandService.Execute("/LetTheSunshineIn");
                    }
                }
                if (UnityEngine.Input.GetKeyUp(KeyCode.F5))
                {
                    commandService.Execute("/LightMeUp");
                }
                if (UnityEngine.Input.GetKeyUp(KeyCode.F6))
                {
                    commandService.Execute("/IAmACheater");
                }
            }
        }
    }

    #region Internals

    private void OnWorldViewTechniqueChanged(WorldViewTechniqueChangeEventArgs e)
    {
        // The delegate is copied so the null check and the call see the same invocation list.
        var handler = this.WorldViewTechniqueChange;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    private IEnumerator ReloadCurrentWorldViewTechnique(GameObject worldViewTechniquePrefab)
    {
        if (worldViewTechniquePrefab == null)
        {
            // Because this is an iterator, the exception is raised on the coroutine's first step
            // and goes to the exception callback.
            throw new ArgumentNullException("worldViewTechniquePrefab");
        }
        
        // The old technique and its patches are removed before the new technique is instantiated.
        this.ReleaseCurrentWorldViewTechnique();

        GameObject currentWorldViewTechniqueObject = UnityEngine.Object.Instantiate(worldViewTechniquePrefab);
        currentWorldViewTechniqueObject.transform.parent = gameObject.transform;

        WorldViewTechnique technique = currentWorldViewTechniqueObject.GetComponent<WorldViewTechnique>();

        Diagnostics.Log("Initializing the render view technique...");
        // Ignite receives this view. The patches are then sized by the technique's hexa rows and
        // columns per patch.
        yield return technique.Ignite(this);

        // update the worldController
        yield return this.worldController.CreatePatches(technique.HexaRowPerPatch, technique.HexaColumnPerPatch);

        // Ignite can finish without throwing and still not initialize. In that case the patches
        // and the instance are destroyed, and the throw routes the failure to the callback.
        if (technique.HasBeenInitialized)
        {
            currentWorldViewTechnique = technique;

            Diagnostics.Log("Loading the render view technique...");
            yield return currentWorldViewTechnique.Load();

            this.OnWorldViewTechniqueChanged(new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Loaded, currentWorldViewTechnique));

            // One-shot subscription: the handler unsubscribes itself, so Ready fires once per
            // load.
            this.worldRenderer.PostDraw += this.WorldRenderer_PostDraw;
        }
        else
        {
            this.worldController.DestroyPatches();
            UnityEngine.Object.DestroyImmediate(currentWorldViewTechniqueObject);
            throw new InvalidOperationException("The technique initialization has failed but no exception have been raised.");
        }
    }

    private void ReleaseCurrentWorldViewTechnique()
    {
        if (this.currentWorldViewTechnique == null)
        {
            return;
        }

        Diagnostics.Log("Releasing the current world view technique...");

        // Listeners get Releasing while the technique still exists and Released with a null
        // technique afterwards.
        this.OnWorldViewTechniqueChanged(new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Releasing, this.currentWorldViewTechnique));
        this.currentWorldViewTechnique.UnloadAncillaries();
        this.worldController.DestroyPatches();
        this.currentWorldViewTechnique.Unload();
        this.currentWorldViewTechnique.Release();

        // DestroyImmediate removes the old object in the same frame, before a replacement is
        // instantiated.
        UnityEngine.Object.DestroyImmediate(this.currentWorldViewTechnique.gameObject);
        this.currentWorldViewTechnique = null;

        this.OnWorldViewTechniqueChanged(new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Released, null));
    }

    private void ReloadCurrentWorldViewTechnique_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
    {
        Diagnostics.LogError("An error has occurred while loading the new technique. {0}\n{1}\n", e.Exception.Message, e.Exception.StackTrace);

        IRuntimeService runtime = Services.GetService<IRuntimeService>();
        Diagnostics.Assert(runtime != null);
        Diagnostics.Assert(runtime.Runtime != null);
        // A failed technique load sends the runtime to the out-of-game state.
        runtime.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
    }

    private void WorldRenderer_PostDraw(object sender, Camera camera, bool inAScreenShotFrame)
    {
        worldRenderer.PostDraw -= this.WorldRenderer_PostDraw;
        // Progress display is cleared once the first frame with the new technique has been drawn.
        Diagnostics.Progress.Clear();

        this.OnWorldViewTechniqueChanged(new WorldViewTechniqueChangeEventArgs(WorldViewTechniqueChangeAction.Ready, this.currentWorldViewTechnique));
    }


    private WorldViewTechnique currentWorldViewTechnique;
    private WorldViewCameraController cameraController;
    private WorldController worldController;
    private WorldRenderer worldRenderer;
    private ICursorService cursorService;
    /// <summary>
    /// Toggled by Alt+F1 and read every frame in Update.
    /// </summary>
    private bool gdcCheatActivation;

    private bool onApplicationQuitCalled;

    #endregion
}
