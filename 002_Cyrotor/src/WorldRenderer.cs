/*
 * Renders the world in LateUpdate once Load has fetched the services and the current world view
 * technique has loaded. Draw may first capture a screenshot on the bound key, then raises PreDraw
 * and pushes world size and time into global shader vectors. It culls each world column and its
 * patches against the camera frustum and calls EachFrameUpdate on those visible now or last frame,
 * passing a bitmask of visibility and exploration changes. PostDraw follows. While a loading
 * screen is shown, the layer mask admits one more layer each frame.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Video;
using Cyrotor.WorldGenerator;
using Cyrotor.WorldGenerator.Embedded;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WorldRenderer : Cyrotor.Unity.Framework.Behaviour
{
    public bool Verbose;

    /// <summary>
    /// The accessors are Synchronized, so subscribe and unsubscribe calls lock the instance and
    /// cannot lose handlers to a race.
    /// </summary>
    public event EventHandler PreDraw
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            this.preDraw = (EventHandler)Delegate.Combine(this.preDraw, value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            this.preDraw = (EventHandler)Delegate.Remove(this.preDraw, value);
        }
    }

    public event EventHandler PostDraw
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            this.postDraw = (EventHandler)Delegate.Combine(this.postDraw, value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            this.postDraw = (EventHandler)Delegate.Remove(this.postDraw, value);
        }
    }

    /// <summary>
    /// Written as a coroutine but yields nothing, so every service is fetched on the first step.
    /// LateUpdate draws nothing until the view service, video service and camera are present.
    /// </summary>
    public IEnumerator Load()
    {
        this.worldController = base.gameObject.GetComponent<WorldController>();
        if (this.worldController == null)
        {
            Diagnostics.LogError("[WorldRenderer] Start : worldController is null...");
        }
        ICameraService cameraService = Services.GetService<ICameraService>();
        if (cameraService != null)
        {
            this.mainCamera = cameraService.Camera;
        }
        this.viewService = Services.GetService<IViewService>();
        Diagnostics.Assert(this.viewService != null);
        this.videoStateService = Services.GetService<IVideoStateService>();
        Diagnostics.Assert(this.videoStateService != null);
        this.keyMapperService = Services.GetService<IKeyMappingService>();
        Diagnostics.Assert(this.keyMapperService != null);
        yield break;
    }

    /// <summary>
    /// Clearing the view and video services makes LateUpdate return early. Resetting
    /// loadingFirstFrameIndex restarts the loading layer ramp on the next load.
    /// </summary>
    public void Unload()
    {
        this.worldController = null;
        this.mainCamera = null;
        this.loadingFirstFrameIndex = 0;
        this.viewService = null;
        this.videoStateService = null;
    }

    /// <summary>
    /// Drawing is skipped while the OS is suspended or before the world view technique reports that
    /// it has loaded.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (this.viewService == null || null == this.mainCamera || this.videoStateService == null || this.videoStateService.OsIsSuspended)
        {
            return;
        }
        WorldView worldView = this.viewService.CurrentView as WorldView;
        if (worldView != null && worldView.CurrentWorldViewTechnique != null && worldView.CurrentWorldViewTechnique.HasBeenLoaded)
        {
            this.Draw(this.mainCamera);
        }
    }

    private void Draw(UnityEngine.Camera camera)
    {
        if (this.videoStateService.OsIsSuspended)
        {
            return;
        }
        Diagnostics.Assert(null != camera);
        bool inAScreenShotFrame = false;
        if (this.keyMapperService.GetKeyDown(KeyAction.ControlBindingsScreenshot))
        {
            string directory = string.Format("{0}/screenshots", Cyrotor.Unity.Framework.Application.GameDirectory);
            bool directoryAvailable = true;
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception e)
                {
                    directoryAvailable = false;
                    Diagnostics.LogWarning("Exception caught while trying to create game screen shot directory \"{0}\": {1}", new object[]
					{
						directory,
						e.ToString()
					});
                }
            }
            // The supersize factor starts at 1 and gains 1 for each of Left Shift and Left Control
            // held, so holding both gives 3. CaptureScreenshot renders at that multiple of the
            // screen resolution.
            int superSize = 1;
            if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
            {
                superSize++;
            }
            if (UnityEngine.Input.GetKey(KeyCode.LeftControl))
            {
                superSize++;
            }
            // If the directory could not be created, the capture is skipped and inAScreenShotFrame
            // stays false.
            if (directoryAvailable)
            {
                string filename = string.Format("{0}/{1}.png", directory, DateTime.Now.ToString("yyyy-MM-dd--hhmm-ss"));
                UnityEngine.Application.CaptureScreenshot(filename, superSize);
                inAScreenShotFrame = true;
            }
        }
        // PreDraw runs before the shader globals and patch updates, and PostDraw runs after every
        // patch.
        if (this.preDraw != null)
        {
            this.preDraw(this, camera, inAScreenShotFrame);
        }
        this.SetGlobalShaderValues();

        if (this.worldController != null)
        {
            IViewService service = Services.GetService<IViewService>();
            Diagnostics.Assert(null != service);
            WorldView worldView = service.CurrentView as WorldView;
            Diagnostics.Assert(null != worldView);
            IVisibilityRendererService visibilityRendererService = null;
            if (null != worldView && null != worldView.CurrentWorldViewTechnique)
            {
                visibilityRendererService = worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>();
            }
            // Both force flags are fixed at false in this method, so only current or last-frame
            // visibility brings a column or patch in.
            bool forceUpdate = false;
            bool forceExplorationChanged = false;
            // Without a visibility renderer service the mask is zero.
            ulong layerMask = (visibilityRendererService != null) ? visibilityRendererService.GetLayerMaskWithCurrentPlayerView() : 0uL;
            // Each loading frame admits one more layer bit. On the third loading frame the loop
            // sets bits 0 to 2, giving a mask of 7, so layers 3 and up are removed. Past 64 frames
            // the bit wraps to zero in unchecked ulong arithmetic, so the mask stays all ones.
            if (LoadingScreen.LoadingInProgress)
            {
                this.loadingFirstFrameIndex++;
                ulong loadingMask = 0uL;
                ulong bit = 1uL;
                for (int j = 0; j < this.loadingFirstFrameIndex; j++)
                {
                    loadingMask |= bit;
                    bit *= 2uL;
                }
                layerMask &= loadingMask;
            }
            this.primitiveLayerMask = layerMask;

            List<Primitive.DrawLog> temporaryLog = null;

            if (this.worldController.WorldColumns != null)
            {
                Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
                // Without a visibility renderer service the refresh date is not read again, so zero is used.
                int currentRefreshDate = (visibilityRendererService != null) ? visibilityRendererService.GetCurrentRefreshDate() : 0;
                // Reset once per frame, before any patch is updated.
                WorldCursor.ResetMousePickedPosition();
                for (int i = 0; i < this.worldController.WorldColumns.Length; i++)
                {
                    WorldColumn worldColumn = this.worldController.WorldColumns[i];
                    bool columnVisible = worldColumn.Cull(frustumPlanes);
                    // Counting last-frame visibility gives a column or patch one more update, with
                    // its visible bit cleared, on the frame it leaves the view.
                    if (columnVisible || worldColumn.LastFrameVisibility || forceUpdate)
                    {
                        for (int j = 0; j < worldColumn.WorldPatches.Length; j++)
                        {
                            // A patch counts as visible only if its column is too; the
                            // non-short-circuit & still runs the patch's Cull.
                            bool patchVisible = columnVisible & this.worldController.WorldColumns[i].WorldPatches[j].Cull(frustumPlanes);
                            WorldPatch worldPatch = worldColumn.WorldPatches[j];
                            if (patchVisible || worldPatch.LastFrameVisibility || forceUpdate)
                            {
                                bool explored = true;
                                bool explorationChanged = false;
                                bool visibilityChanged = false;
                                bool battleChanged = false;
                                bool terrainTypeChanged = false;
                                if (visibilityRendererService != null)
                                {
                                    // The patch's last refresh date is passed in so the service
                                    // can report what changed since then. That date is then
                                    // replaced with the current one.
                                    visibilityRendererService.PatchEploredByCurrentPlayer(i, j, worldPatch.LastFrameUpdateVisibilityRendererRefreshDate, ref explored, ref explorationChanged, ref visibilityChanged, ref battleChanged, ref terrainTypeChanged);
                                }
                                explorationChanged = (explorationChanged || forceExplorationChanged);
                                worldPatch.LastFrameUpdateVisibilityRendererRefreshDate = currentRefreshDate;
                                // Example: a visible, explored patch with no changes gets
                                // IsVisibleMask | PatchExploredMask.
                                int updateFlags = (patchVisible ? PatchRenderer.IsVisibleMask : 0) | (explored ? PatchRenderer.PatchExploredMask : 0) | (explorationChanged ? PatchRenderer.PatchExplorationChangedMask : 0) | (visibilityChanged ? PatchRenderer.PatchVisibilityChangedMask : 0) | (battleChanged ? PatchRenderer.PatchBattleChangeMask : 0) | (inAScreenShotFrame ? PatchRenderer.InAScreenShotFrameMask : 0) | (terrainTypeChanged ? PatchRenderer.PatchTerrainTypeChangedMask : 0);
                                worldPatch.EachFrameUpdate(camera, frustumPlanes, this.primitiveLayerMask, updateFlags, temporaryLog);
                            }
                            // Stored after the update so that the next frame's check sees this
                            // frame's result.
                            worldPatch.LastFrameVisibility = patchVisible;
                        }
                    }
                    worldColumn.LastFrameVisibility = columnVisible;
                }
            }
        }
        if (this.postDraw != null)
        {
            this.postDraw(this, camera, inAScreenShotFrame);
        }
    }

    /// <summary>
    /// Shader property IDs are looked up once, guarded by the -1 value, and kept in static fields
    /// shared by all renderers.
    /// </summary>
    private void SetGlobalShaderValues()
	{
		if (WorldRenderer.worldSizeShaderId == -1)
		{
			WorldRenderer.worldSizeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.worldSizeShaderName);
			WorldRenderer.invWorldSizeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.invWorldSizeShaderName);
			WorldRenderer.unityEngineTimeShaderId = UnityEngine.Shader.PropertyToID(WorldRenderer.unityEngineTimeShaderName);
		}
		if (null != this.worldController)
		{
			UnityEngine.Vector4 worldSize = new UnityEngine.Vector4(0f, 0f, 0f, 0f);
			worldSize.x = this.worldController.WorldRectangle.width;
			worldSize.y = this.worldController.WorldRectangle.height;
			worldSize.z = this.worldController.WorldMapWidth;
			worldSize.w = this.worldController.WorldMapHeight;
			// Inverse sizes let shaders multiply instead of divide. A zero width or height gives
			// infinity in that component.
			UnityEngine.Vector4 invWorldSize = new UnityEngine.Vector4(1f / worldSize.x, 1f / worldSize.y, 1f / worldSize.z, 1f / worldSize.w);
			UnityEngine.Shader.SetGlobalVector(WorldRenderer.worldSizeShaderId, worldSize);
			UnityEngine.Shader.SetGlobalVector(WorldRenderer.invWorldSizeShaderId, invWorldSize);
		}
		// The time vector holds time, deltaTime and smoothDeltaTime, with w set to 0. It is set
		// even without a world controller.
		UnityEngine.Vector4 time = new UnityEngine.Vector4(UnityEngine.Time.time, UnityEngine.Time.deltaTime, UnityEngine.Time.smoothDeltaTime, 0f);
		UnityEngine.Shader.SetGlobalVector(WorldRenderer.unityEngineTimeShaderId, time);
	}

    private static string worldSizeShaderName = "_WorldSize";

    private static int worldSizeShaderId = -1;

    private static string invWorldSizeShaderName = "_InvWorldSize";

    private static int invWorldSizeShaderId = -1;

    private static string unityEngineTimeShaderName = "_UnityEngineTime";

    private static int unityEngineTimeShaderId = -1;

    /// <summary>
    /// This nested delegate hides System.EventHandler within the class, so PreDraw and PostDraw
    /// handlers also receive the camera and the screenshot flag.
    /// </summary>
    public delegate void EventHandler(object sender, UnityEngine.Camera camera, bool inAScreenShotFrame);

    private UnityEngine.Camera mainCamera;

    private WorldController worldController;

    /// <summary>
    /// The mask given to every patch update this frame, after the loading restriction has been
    /// applied.
    /// </summary>
    private ulong primitiveLayerMask;

    /// <summary>
    /// Counts the frames drawn while loading; only Unload resets it.
    /// </summary>
    private int loadingFirstFrameIndex;

    private IViewService viewService;

    private IVideoStateService videoStateService;

    private IKeyMappingService keyMapperService;

    private EventHandler preDraw;

    private EventHandler postDraw;
}
