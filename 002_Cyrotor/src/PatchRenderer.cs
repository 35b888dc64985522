/*
 * Draws and tracks everything shown for one world patch, split into a clearable content set that
 * regeneration rebuilds and a not-clearable set that callers add to and remove from individually.
 * Each frame, EachFrameUpdate decodes a flag word, starts a coroutine regeneration when the
 * renderer is dirty or never built, draws primitives and animates instanced mesh blocks for all
 * live sets, and refreshes game object activity when view, exploration or layer state changes.
 * During regeneration the old clearable set is kept as previousClearableGraphicContent and still
 * drawn, so the patch is not blank while new content arrives. Initialize must run before any
 * per-frame or add call; Clear must empty the clearable sets before Unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Video;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// It represents the graphical representation of one <see cref="WorldPatch"/>.
/// </summary>
public class PatchRenderer
{
    /// <summary>
    /// The variable name of the world size shader uniform variable.
    /// </summary>
    protected const string WorldSizeShaderUniformVariableName = "_WorldSizeData";

    /// <summary>
    /// The variable name of the patch size shader uniform variable.
    /// </summary>
    protected const string PatchSizeShaderUniformVariableName = "_PatchData";

    /// <summary>
    /// Content rebuilt by each regeneration; subclasses fill it through AddPrimitive,
    /// AddInstanciedMeshBlock and AddGameObject while OnRegenerate runs.
    /// </summary>
    private GraphicContent clearableGraphicContent;

    /// <summary>
    /// The clearable set from before the current regeneration, kept drawn until OnEndRegenerate
    /// clears it, then reused as the next fresh set by RegenerateIFN.
    /// </summary>
    private GraphicContent previousClearableGraphicContent;

    /// <summary>
    /// Content that survives regeneration; callers remove its items one by one through the Remove
    /// and Delete methods.
    /// </summary>
    private GraphicContent notClearableGraphicContent;

    private IVideoStateService videoStateService;

    /// <summary>
    /// The running regeneration coroutine, or null when none runs; it doubles as the guard that
    /// keeps RegenerateIFN from starting a second one.
    /// </summary>
    private UnityCoroutine regenerating;

    /// <summary>
    /// Passed to each GraphicContent; when true, each primitive also gets a GameObject with
    /// MeshFilter and MeshRenderer, and EachFrameUpdate skips the Graphics.DrawMesh path.
    /// </summary>
    private bool useGameObjectToHoldGraphicContent;

    /// <summary>
    /// Layers this renderer depends on; compared by bitwise AND in UsefullWithOptions and
    /// Invalidate.
    /// </summary>
    private ulong dependentLayerMask;

    /// <summary>
    /// Layer mask of the last frame, updated in EachFrameUpdate and used to filter which primitives
    /// draw and which game objects are active.
    /// </summary>
    private ulong currentPrimitiveLayerMask;

    /// <summary>
    /// Set only at the end of a completed Regenerate, so a failed first regeneration leaves it
    /// false and EachFrameUpdate tries again.
    /// </summary>
    private bool generated = false;

    /// <summary>
    /// Visibility seen on the previous frame; a change triggers an activity refresh of all game
    /// objects.
    /// </summary>
    private bool lastFrameInViewZone = false;

    /// <summary>
    /// When true, nothing is drawn and instanced blocks are hidden until the patch is explored.
    /// </summary>
    private bool hideObjectNotExplored;

    /// <summary>
    /// Set by Unload; a second Unload trips its assertion.
    /// </summary>
    private bool unloaded;
    /// <summary>
    /// Patch X and Z world offsets, copied once in Initialize from the parent's
    /// AbsoluteWorldPosition2D.
    /// </summary>
    private float offsetX;

    private float offsetZ;

    public PatchRenderer(ulong dependentLayerMask, bool hideObjectNotExplored = true)
    {
        // A new renderer starts dirty and ungenerated, with an empty layer mask, so the first
        // visible useful frame regenerates it.
        this.IsDirty = true;
        this.generated = false;
        this.currentPrimitiveLayerMask = 0;
        this.dependentLayerMask = dependentLayerMask;
        this.hideObjectNotExplored = hideObjectNotExplored;
    }


    /// <summary>
    /// The mask to described a visible <see cref="Primitive"/>.
    /// </summary>
    public static readonly int IsVisibleMask = 1;

    /// <summary>
    /// The mask to described if a <see cref="Primitive"/> in explored.
    /// </summary>
    public static readonly int PatchExploredMask = 2;

    /// <summary>
    /// The mask to described if a <see cref="Primitive"/> in explored has changed.
    /// </summary>
    public static readonly int PatchExplorationChangedMask = 4;

    /// <summary>
    /// The mask to described if the visibility of a <see cref="Primitive"/> is changed.
    /// </summary>
    public static readonly int PatchVisibilityChangedMask = 8;

    /// <summary>
    /// The mask to described if a battle is over.
    /// </summary>
    public static readonly int PatchBattleChangeMask = 16;

    /// <summary>
    /// The mask to described if a screenshot is taken.
    /// </summary>
    public static readonly int InAScreenShotFrameMask = 32;

    /// <summary>
    /// The mask to described if the terrain type of <see cref="Primitive"/> is changed.
    /// </summary>
    public static readonly int PatchTerrainTypeChangedMask = 64;


    #region Properties

    /// <summary>
    /// Set by Invalidate or OverrideDirtyFlag, reset by RegenerateIFN just before the coroutine
    /// starts.
    /// </summary>
    public bool IsDirty { get; protected set; }

    public bool IsRegenerating
    {
        get
        {
            // Non-null only between the start of a coroutine that did not finish at once and its
            // end or its exception handler.
            return this.regenerating != null;
        }
    }

    public ulong DependentLayerMask
    {
        get { return dependentLayerMask; }
    }

    public WorldPatch WorldPatch { get; protected set; }

    public WorldViewTechnique WorldViewTechnique { get; protected set; }

    protected UnityEngine.Vector4 WorldSizeData { get; private set; }

    public IGlobalPositionningService GlobalPositionningService { get; private set; }

    public IVisibilityRendererService VisibilityRendererService { get; private set; }

    protected WorldView WorldView { get; private set; }

    /// <summary>
    /// It describes if this renderer is visible in the current frame.
    /// </summary>
    public bool LastFrameInViewZone
    {
        get { return lastFrameInViewZone; }
    }

    public float OffsetX
    {
        get
        {
            return offsetX;
        }
    }

    public float OffsetZ
    {
        get
        {
            return offsetZ;
        }
    }

    #endregion


    /// <summary>
    /// It determines if the specified parameter is useful to regenerate the graphical representation.
    /// </summary>
    /// <param name="patchExplored">The flag about visibility.</param>
    /// <param name="layerMask">The layer mask.</param>
    /// <returns>
    /// It returns <c>true</c> if the specified parameter is useful to regenerate the graphical representation; otherwise <c>false</c>.
    /// </returns>
    public virtual bool UsefullWithOptions(bool patchExplored, ulong layerMask)
    {
        // Example: DependentLayerMask 0b0110 and layerMask 0b0100 give 0b0100, which is above
        // zero, so an explored patch is useful; an unexplored patch is never useful, whatever the
        // mask.
        return patchExplored && ((layerMask & this.DependentLayerMask) > 0);
    }


    ~PatchRenderer()
    {
    }


    /// <summary>
    /// To override the dirty flag.
    /// </summary>
    /// <param name="parPatchExplored">if set to <c>true</c> [par patch explored].</param>
    /// <param name="patchExplorationChanged">if set to <c>true</c> [patch exploration changed].</param>
    /// <param name="patchVisibilityChanged">if set to <c>true</c> [patch visibility changed].</param>
    /// <param name="patchTerrainTypeChanged">if set to <c>true</c> [patch terrain type changed].</param>
    /// <returns></returns>
    public virtual bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged)
    {
        // Base renderers never become dirty from per-frame flags; subclasses return true to force
        // a rebuild when exploration, visibility or terrain type flags matter to them.
        return false;
    }

    /// <summary>
    /// Clears the clearable graphic contents, finishing any pending regeneration first.
    /// </summary>
    public virtual void Clear()
    {
        // A running regeneration writes into the clearable sets, so it is driven to completion
        // first; afterward Regenerate has set regenerating to null, which the assertion checks.
        if (this.regenerating != null)
        {
            this.regenerating.RunUntilIsFinished();
            Diagnostics.Assert(this.regenerating == null);
        }

        // Both clearable sets are emptied with unloadWorldPatchDependantBehaviour set, which also
        // calls ClearContentASAP on their game objects; the not-clearable set is left as is.
        if (this.clearableGraphicContent != null)
        {
            this.clearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }

        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }
    }

    /// <summary>
    /// Releases the references held by this renderer.
    /// </summary>
    public virtual void Unload()
    {
        // Requires both clearable sets to be empty already, so Clear has to be called before
        // Unload; the not-clearable set is not checked.
        Diagnostics.Assert(!this.unloaded);
        Diagnostics.Assert(this.clearableGraphicContent == null || this.clearableGraphicContent.Empty);
        Diagnostics.Assert(this.previousClearableGraphicContent == null || this.previousClearableGraphicContent.Empty);
        // Dropping the technique makes later EachFrameUpdate calls return false at once.
        this.videoStateService = null;
        this.clearableGraphicContent = null;
        this.previousClearableGraphicContent = null;
        this.notClearableGraphicContent = null;
        this.WorldViewTechnique = null;
        this.WorldView = null;
        this.GlobalPositionningService = null;
        this.VisibilityRendererService = null;
        this.WorldPatch = null;
        this.unloaded = true;
    }

    public void AddPrimitive(Primitive primitive)
    {
        // The primitive's own NotClearable flag picks the set; the current layer mask is passed so
        // a game object holder, when used, starts active only if the primitive's layer is enabled.
        if (primitive.NotClearable)
        {
            this.notClearableGraphicContent.AddPrimitive(primitive, this.WorldPatch, this.currentPrimitiveLayerMask);
        }
        else
        {
            this.clearableGraphicContent.AddPrimitive(primitive, this.WorldPatch, this.currentPrimitiveLayerMask);
        }
    }

    public void DeletePrimitive(Primitive primitive)
    {
        Diagnostics.Assert(primitive.NotClearable);
        if (primitive.NotClearable)
        {
            Diagnostics.Assert(this.notClearableGraphicContent != null);
            // Passing true lets GraphicContent release the mesh to the pool, unless the mesh is
            // shared.
            this.notClearableGraphicContent.RemovePrimitive(primitive, this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }
        else
        {
            Diagnostics.Assert(this.clearableGraphicContent != null);
            this.clearableGraphicContent.RemovePrimitive(primitive, this.WorldViewTechnique as DefaultWorldViewTechnique, true);
        }
    }

    public void RemovePrimitive(Primitive primitive)
    {
        Diagnostics.Assert(primitive.NotClearable);
        if (primitive.NotClearable)
        {
            Diagnostics.Assert(this.notClearableGraphicContent != null);
            // Passing false removes the primitive and its holder object but keeps its mesh, unlike
            // DeletePrimitive.
            this.notClearableGraphicContent.RemovePrimitive(primitive, this.WorldViewTechnique as DefaultWorldViewTechnique, false);
        }
        else
        {
            Diagnostics.Assert(this.clearableGraphicContent != null);
            this.clearableGraphicContent.RemovePrimitive(primitive, this.WorldViewTechnique as DefaultWorldViewTechnique, false);
        }
    }

    public void AddInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        Diagnostics.Assert(instanciedMeshBlock != null);
        // Only closed blocks may be stored; both the clearable and not-clearable sets assert this
        // again on add.
        Diagnostics.Assert(instanciedMeshBlock.Closed);
        if (clearable)
        {
            this.clearableGraphicContent.AddInstanciedMeshBlock(instanciedMeshBlock);
        }
        else
        {
            this.notClearableGraphicContent.AddInstanciedMeshBlock(instanciedMeshBlock);
        }
    }

    public void RemoveInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        Diagnostics.Assert(instanciedMeshBlock != null);
        Diagnostics.Assert(!clearable);
        if (clearable)
        {
            this.clearableGraphicContent.RemoveInstanciedMeshBlock(instanciedMeshBlock, this.WorldViewTechnique as DefaultWorldViewTechnique);
        }
        else
        {
            this.notClearableGraphicContent.RemoveInstanciedMeshBlock(instanciedMeshBlock, this.WorldViewTechnique as DefaultWorldViewTechnique);
        }
    }

    public void ReleaseInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, bool clearable)
    {
        Diagnostics.Assert(instanciedMeshBlock != null);
        Diagnostics.Assert(!clearable);
        // Hands the block straight to the technique's InstanciedMeshHolders for release, without
        // touching either GraphicContent list.
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(instanciedMeshBlock);
    }

    public void AddGameObject(int row, int column, UnityEngine.GameObject gameObject, bool clearable, PrimitiveLayerMask layerMask)
    {
        // A null object is ignored quietly rather than stored.
        if (gameObject == null)
        {
            return;
        }

        Diagnostics.Assert(gameObject != null);
        if (clearable)
        {
            // Clearable objects are added with inViewZone false, so they start inactive;
            // OnEndRegenerate sets their real activity once regeneration ends.
            this.clearableGraphicContent.AddGameObject(row, column, gameObject, layerMask, false, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        }
        else
        {
            // Not-clearable objects take the last known view state, so one added mid-game appears
            // at once when the patch is in view.
            this.notClearableGraphicContent.AddGameObject(row, column, gameObject, layerMask, this.lastFrameInViewZone, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        }
    }

    public void RemoveGameObject(UnityEngine.GameObject gameObject, bool clearable)
    {
        if (gameObject == null)
        {
            return;
        }

        Diagnostics.Assert(!clearable);
        Diagnostics.Assert(this.notClearableGraphicContent != null);
        if (clearable)
        {
            this.clearableGraphicContent.RemoveGameObject(gameObject);
        }
        else
        {
            this.notClearableGraphicContent.RemoveGameObject(gameObject);
        }
    }

    /// <summary>
    /// Regenerates the graphic contents if needed, draws the primitives and updates the activity of the game objects.
    /// </summary>
    /// <returns>
    /// It returns <c>true</c> if the renderer is still dirty or regenerating; otherwise <c>false</c>.
    /// </returns>
    public virtual bool EachFrameUpdate(UnityEngine.Camera camera, UnityEngine.Plane[] frustum, ulong layerMask, int frameInfoFlags, List<Primitive.DrawLog> optionalDrawLog)
    {
        if (this.WorldViewTechnique == null)
        {
            return false;
        }

        // Unpacks the bit flags of frameInfoFlags; for example 3 means visible and explored with
        // no change bits. Masks 1, 2, 4, 8, 16 and 64 are read here.
        bool isVisible = (frameInfoFlags & IsVisibleMask) != 0;
        bool patchExplored = (frameInfoFlags & PatchExploredMask) != 0;
        bool patchExplorationChanged = (frameInfoFlags & PatchExplorationChangedMask) != 0;
        bool patchVisibilityChanged = (frameInfoFlags & PatchVisibilityChangedMask) != 0;
        bool patchBattleChanged = (frameInfoFlags & PatchBattleChangeMask) != 0;
        bool patchTerrainTypeChanged = (frameInfoFlags & PatchTerrainTypeChangedMask) != 0;
        bool usefull = this.UsefullWithOptions(patchExplored, layerMask);
        DefaultWorldViewTechnique defaultWorldViewTechnique = this.WorldViewTechnique as DefaultWorldViewTechnique;

        // Only a built, visible, clean renderer asks the subclass whether the frame's flags should
        // make it dirty.
        if (this.generated && isVisible && !this.IsDirty)
        {
            this.IsDirty = this.OverrideDirtyFlag(patchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
        }

        // Regeneration waits until the patch is both visible and useful; a dirty patch out of view
        // keeps its dirty flag and regenerates when it returns.
        if ((this.IsDirty || !this.generated) && isVisible && usefull)
        {
            this.RegenerateIFN();
        }

        float unityTime = UnityEngine.Time.time;
        // Direct drawing is skipped while the device is lost and when primitives are held by game
        // objects, which Unity renders on its own.
        if (!this.useGameObjectToHoldGraphicContent && !this.videoStateService.DeviceLost)
        {
            // Current, previous and not-clearable sets are all drawn, so during regeneration old
            // and new clearable content can show together.
            if (isVisible && (!this.hideObjectNotExplored || patchExplored))
            {
                this.clearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.currentPrimitiveLayerMask, patchExplored, unityTime, defaultWorldViewTechnique, optionalDrawLog);
                if (this.previousClearableGraphicContent != null)
                {
                    this.previousClearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.currentPrimitiveLayerMask, patchExplored, unityTime, defaultWorldViewTechnique, optionalDrawLog);
                }

                this.notClearableGraphicContent.DrawPrimitives(camera, this.WorldPatch, this.currentPrimitiveLayerMask, patchExplored, unityTime, defaultWorldViewTechnique, optionalDrawLog);
            }
        }

        // Instanced blocks are animated on every frame, even when hidden, so finished animations
        // are removed and released off screen too.
        bool instanciedMeshBlocksVisible = isVisible && (!this.hideObjectNotExplored || patchExplored);
        this.notClearableGraphicContent.AnimateAndUpdateInstanciedMeshBlockVisibility(instanciedMeshBlocksVisible, this.WorldPatch, unityTime, defaultWorldViewTechnique);
        this.clearableGraphicContent.AnimateAndUpdateInstanciedMeshBlockVisibility(instanciedMeshBlocksVisible, this.WorldPatch, unityTime, defaultWorldViewTechnique);
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.AnimateAndUpdateInstanciedMeshBlockVisibility(instanciedMeshBlocksVisible, this.WorldPatch, unityTime, defaultWorldViewTechnique);
        }

        // Game object activity is costly to refresh, so it runs only on a change in view zone,
        // exploration, battle state or layer mask; the new state is stored first so the refresh
        // uses it.
        if (this.lastFrameInViewZone != isVisible || patchExplorationChanged || patchBattleChanged || this.currentPrimitiveLayerMask != layerMask)
        {
            this.lastFrameInViewZone = isVisible;
            this.currentPrimitiveLayerMask = layerMask;
            this.UpdateGameObjectActivity(isVisible);
        }

        // True tells the caller this renderer still needs per-frame attention.
        return this.IsDirty || this.regenerating != null;
    }

    public virtual void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        this.WorldPatch = parent;
        this.WorldViewTechnique = technique;
        // Services come from the technique's service container, while the video and view services
        // come from the global Services locator.
        this.GlobalPositionningService = technique.Services.GetService<IGlobalPositionningService>();
        this.offsetX = parent.AbsoluteWorldPosition2D.x;
        this.offsetZ = parent.AbsoluteWorldPosition2D.z;
        this.VisibilityRendererService = technique.Services.GetService<IVisibilityRendererService>();
        this.videoStateService = Services.GetService<IVideoStateService>();
        Diagnostics.Assert(this.videoStateService != null);
        // Both sets are built here; AddPrimitive, EachFrameUpdate and the other members use them
        // without null checks, so Initialize must come first.
        this.clearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);
        this.notClearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);
        Diagnostics.Assert(this.WorldViewTechnique != null);
        Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);
        IViewService viewService = Services.GetService<IViewService>();
        Diagnostics.Assert(viewService != null);
        // The current view must be a WorldView, or the assertion fails and WorldView stays null.
        this.WorldView = viewService.CurrentView as WorldView;
        Diagnostics.Assert(this.WorldView != null);
    }

    public virtual void Invalidate(ulong invalidateLayerMask)
    {
        // Example: DependentLayerMask 0b0110 with invalidateLayerMask 0b1000 gives 0, so the
        // renderer stays clean; 0b0010 would make it dirty.
        if ((this.DependentLayerMask & invalidateLayerMask) != 0)
        {
            this.IsDirty = true;
        }
    }

    public IEnumerator Regenerate()
    {
        // Runs as a coroutine on the patch object: begin hook, then the subclass's OnRegenerate,
        // which may span frames, then the end hook.
        this.OnBeginRegenerate();
        yield return this.OnRegenerate();
        this.OnEndRegenerate();
        // These two lines run only when the coroutine completes; if an exception ends it, the
        // handler clears regenerating and generated keeps its old value.
        this.generated = true;
        this.regenerating = null;
    }

    protected virtual void OnBeginRegenerate()
    {
    }

    protected virtual void OnEndRegenerate()
    {
        // Once the new set is complete the old one is emptied without the ClearContentASAP step;
        // RegenerateIFN later reuses it as the next fresh set.
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, false);
        }

        // Clearable game objects were added inactive, so this gives them the visibility and layer
        // state of the last frame.
        if (this.clearableGraphicContent != null)
        {
            this.clearableGraphicContent.UpdateGameObjectActivity(this.lastFrameInViewZone, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        }
    }

    /// <summary>
    /// Base version yields nothing, so the whole coroutine may finish during StartCoroutine;
    /// subclasses add content here.
    /// </summary>
    protected virtual IEnumerator OnRegenerate()
    {
        yield break;
    }

    /// <summary>
    /// Starts the regeneration if it is not already running.
    /// </summary>
    protected void RegenerateIFN()
    {
        // One regeneration at a time; further dirty frames wait until it ends.
        if (this.regenerating != null)
        {
            return;
        }

        // Cleared before starting, so an Invalidate during regeneration makes the renderer dirty
        // again and causes another rebuild afterward.
        this.IsDirty = false;
        if (this.clearableGraphicContent != null)
        {
            // Rotates the two clearable sets: the current one becomes previous and keeps drawing,
            // and the emptied previous one receives the new content; a new set is allocated only
            // on the first regeneration.
            if (this.previousClearableGraphicContent != null)
            {
                this.previousClearableGraphicContent.Clear(this.WorldViewTechnique as DefaultWorldViewTechnique, false);
                GraphicContent swap = this.clearableGraphicContent;
                this.clearableGraphicContent = this.previousClearableGraphicContent;
                this.previousClearableGraphicContent = swap;
            }
            else
            {
                this.previousClearableGraphicContent = this.clearableGraphicContent;
                this.clearableGraphicContent = new GraphicContent(this.useGameObjectToHoldGraphicContent);
            }
        }

        Diagnostics.Assert(this.WorldPatch.gameObject.activeSelf);
        // Exceptions thrown inside the coroutine go to the handler below instead of leaving
        // regenerating set forever.
        this.regenerating = UnityCoroutine.StartCoroutine(this.WorldPatch, this.Regenerate(), new EventHandler<CoroutineExceptionEventArgs>(this.Regenerate_CoroutineExceptionHandler));
        // A coroutine that finished within StartCoroutine has already run Regenerate to its end,
        // so the reference is dropped here as well.
        if (this.regenerating.IsFinished)
        {
            this.regenerating = null;
            Diagnostics.Assert(this.generated);
        }
    }

    /// <summary>
    /// Applies view zone, layer mask and fog of war visibility to the game objects of all live
    /// sets.
    /// </summary>
    private void UpdateGameObjectActivity(bool inViewZone)
    {
        this.clearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        this.notClearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        if (this.previousClearableGraphicContent != null)
        {
            this.previousClearableGraphicContent.UpdateGameObjectActivity(inViewZone, this.currentPrimitiveLayerMask, this.VisibilityRendererService);
        }
    }

    private void Regenerate_CoroutineExceptionHandler(object sender, CoroutineExceptionEventArgs args)
    {
        Diagnostics.LogError("The patch renderer has caught an exception while regenerating: {0}\n{1}", args.Exception.Message, args.Exception.StackTrace);
        // Clearing the reference lets a later RegenerateIFN start again; IsDirty is already false,
        // so an ungenerated renderer retries on its next useful visible frame, while a generated
        // one waits for a new Invalidate.
        this.regenerating = null;
    }

    /// <summary>
    /// Records a game object with its layer and map cell; row or column -1 means the object is not
    /// tied to a cell.
    /// </summary>
    private struct GameObjectHolder
    {
        public WeakReference GameObject;
        public PrimitiveLayerMask LayerMask;
        public int Row;
        public int Column;

        public GameObjectHolder(int row, int column, UnityEngine.GameObject gameObject, PrimitiveLayerMask layerMask)
        {
            // Held weakly, so a destroyed or collected object is pruned by
            // UpdateGameObjectActivity rather than kept alive here.
            this.GameObject = new WeakReference(gameObject);
            this.LayerMask = layerMask;
            this.Row = row;
            this.Column = column;
        }
    }

    /// <summary>
    /// One set of drawable content: primitives drawn by hand, registered game objects, and
    /// instanced mesh blocks living in the technique's shared holders.
    /// </summary>
    private class GraphicContent
    {
        /// <summary>
        /// When holders are in use, primitives and primitiveHolders are parallel lists of equal
        /// length, and every add or remove changes both at the same index.
        /// </summary>
        private List<Primitive> primitives;
        private List<GameObjectHolder> gameObjects;
        private List<InstanciedMeshBlock> instanciedMeshBlocks;
        private List<WeakReference> primitiveHolders;
        private bool useGameObjectToHoldGraphicContent;

        public GraphicContent(bool useGameObjectToHoldGraphicContent)
        {
            this.useGameObjectToHoldGraphicContent = useGameObjectToHoldGraphicContent;
            // The holder list exists only in that mode; elsewhere a null primitiveHolders is read
            // as the mode being off.
            if (this.useGameObjectToHoldGraphicContent)
            {
                this.primitiveHolders = new List<WeakReference>();
            }

            this.primitives = new List<Primitive>();
            this.gameObjects = new List<GameObjectHolder>();
            this.instanciedMeshBlocks = new List<InstanciedMeshBlock>();
        }

        /// <summary>
        /// True when each list is null or has no items; Unload relies on this for the clearable
        /// sets.
        /// </summary>
        public bool Empty
        {
            get
            {
                return (this.primitives == null || this.primitives.Count == 0)
                    && (this.gameObjects == null || this.gameObjects.Count == 0)
                    && (this.instanciedMeshBlocks == null || this.instanciedMeshBlocks.Count == 0)
                    && (this.primitiveHolders == null || this.primitiveHolders.Count == 0);
            }
        }

        public void AddInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock)
        {
            Diagnostics.Assert(instanciedMeshBlock != null);
            Diagnostics.Assert(instanciedMeshBlock.Closed);
            // Lists are created in the constructor, but AddInstanciedMeshBlock and AddGameObject
            // still tolerate null.
            if (this.instanciedMeshBlocks == null)
            {
                this.instanciedMeshBlocks = new List<InstanciedMeshBlock>();
            }

            this.instanciedMeshBlocks.Add(instanciedMeshBlock);
        }

        public void AddPrimitive(Primitive primitive, WorldPatch worldPatch, ulong currentPrimitiveLayerMask)
        {
            // Checks the parallel-list invariant before and after the add.
            Diagnostics.Assert(this.primitiveHolders == null || this.primitiveHolders.Count == this.primitives.Count);
            Diagnostics.Assert(this.primitives != null);
            this.primitives.Add(primitive);
            if (this.useGameObjectToHoldGraphicContent)
            {
                this.AddGameObjectToHoldContent(primitive, worldPatch, currentPrimitiveLayerMask);
            }

            Diagnostics.Assert(this.primitiveHolders == null || this.primitiveHolders.Count == this.primitives.Count);
        }

        public void RemovePrimitive(Primitive primitive, DefaultWorldViewTechnique defaultWorldViewTechnique, bool destroyIt)
        {
            Diagnostics.Assert(this.primitiveHolders == null || this.primitiveHolders.Count == this.primitives.Count);
            // Searches from the start by equality; a primitive not in the list fails the assertion
            // and nothing is removed.
            int index = this.primitives.IndexOf(primitive, 0);
            Diagnostics.Assert(index >= 0);
            Diagnostics.Assert(index < this.primitives.Count);
            if (index >= 0 && index < this.primitives.Count)
            {
                // Shared meshes are never released to the pool, whatever the caller passed; the
                // entry and its holder leave the lists.
                this.DestroyUnityObjectAt(index, primitive.SharedMesh ? false : destroyIt, true);
            }

            Diagnostics.Assert(this.primitiveHolders == null || this.primitiveHolders.Count == this.primitives.Count);
        }

        public void AddGameObject(int row, int column, UnityEngine.GameObject gameObject, PrimitiveLayerMask gameObjectLayerMask, bool inViewZone, ulong currentPrimitiveLayerMask, IVisibilityRendererService visibilityRendererService)
        {
            if (gameObject == null)
            {
                return;
            }

            Diagnostics.Assert(gameObject != null);
            if (this.gameObjects == null)
            {
                this.gameObjects = new List<GameObjectHolder>();
            }

            // The holder is stored before the activity check, so the object is tracked even when
            // it starts inactive.
            this.gameObjects.Add(new GameObjectHolder(row, column, gameObject, gameObjectLayerMask));
            bool isVisible = true;
            bool isCovered = true;
            // Cell objects start visible and covered, and are queried for the current player's
            // view; covered is not part of the check below.
            if (row != -1 && column != -1)
            {
                visibilityRendererService.PositionInfoForCurrentPlayer(new WorldPosition(row, column), ref isVisible, ref isCovered);
            }

            // Active only if its layer is in the current mask, the patch is in view, and the cell
            // is visible; for example layer 0b01 against mask 0b10 gives 0, so it starts inactive.
            bool active = ((ulong)gameObjectLayerMask & currentPrimitiveLayerMask) != 0 && inViewZone && isVisible;
            gameObject.SetActive(active);
        }

        public void RemoveGameObject(UnityEngine.GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }

            Diagnostics.Assert(this.gameObjects != null);
            if (this.gameObjects != null)
            {
                for (int index = 0; index < this.gameObjects.Count; index++)
                {
                    GameObjectHolder holder = this.gameObjects[index];
                    // Matches by reference on live targets only and removes the first match; an
                    // unknown object leaves the list unchanged.
                    if (holder.GameObject.IsAlive && object.ReferenceEquals(this.gameObjects[index].GameObject.Target, gameObject))
                    {
                        this.gameObjects.RemoveAt(index);
                        break;
                    }
                }
            }
        }

        public bool RemoveInstanciedMeshBlock(InstanciedMeshBlock instanciedMeshBlock, DefaultWorldViewTechnique defaultWorldViewTechnique)
        {
            Diagnostics.Assert(defaultWorldViewTechnique != null);
            Diagnostics.Assert(defaultWorldViewTechnique.HxTechniqueGraphicData != null);
            Diagnostics.Assert(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders != null);
            // The block leaves the shared holders only if inserted, so a hidden block is not
            // removed twice; the return tells whether it was in this list.
            int index = this.instanciedMeshBlocks.IndexOf(instanciedMeshBlock);
            Diagnostics.Assert(index >= 0);
            Diagnostics.Assert(index < this.instanciedMeshBlocks.Count);
            if (instanciedMeshBlock.Inserted)
            {
                defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.RemoveInstanciedMeshBlock(instanciedMeshBlock);
            }

            if (index >= 0)
            {
                this.instanciedMeshBlocks.RemoveAt(index);
                return true;
            }

            return false;
        }

        public void AnimateAndUpdateInstanciedMeshBlockVisibility(bool visible, WorldPatch worldPatch, float unityTime, DefaultWorldViewTechnique defaultWorldViewTechnique)
        {
            if (this.instanciedMeshBlocks == null)
            {
                return;
            }

            // Alternates 0 and 1 with the patch's translation count; for example a count of 3
            // gives 1 and a count of -2 gives 0.
            int normalMatrixIndex = Math.Abs(worldPatch.WorldTranslationCount) % 2;
            Diagnostics.Assert(normalMatrixIndex >= 0);
            Diagnostics.Assert(normalMatrixIndex <= 1);
            for (int index = 0; index < this.instanciedMeshBlocks.Count; index++)
            {
                InstanciedMeshBlock instanciedMeshBlock = this.instanciedMeshBlocks[index];
                Diagnostics.Assert(instanciedMeshBlock != null);
                instanciedMeshBlock.SetNormalMatrixIndex(normalMatrixIndex, defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders);
                // Animate reports the end of the block's animation; a finished block is dropped
                // from this list and released to the shared holders.
                bool finished = instanciedMeshBlock.Animate(unityTime);
                if (finished)
                {
                    bool removed = this.RemoveInstanciedMeshBlock(instanciedMeshBlock, defaultWorldViewTechnique);
                    Diagnostics.Assert(removed);
                    if (removed)
                    {
                        defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(instanciedMeshBlock);
                        // RemoveAt shifted the next block into this index, so the loop steps back
                        // to process it.
                        index--;
                    }
                }
                else if (instanciedMeshBlock.Inserted != visible)
                {
                    // Inserted mirrors the requested visibility; blocks are added to or removed
                    // from the shared holders only when the two differ.
                    if (visible)
                    {
                        defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.AddInstanciedMeshBlock(instanciedMeshBlock);
                    }
                    else
                    {
                        defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.RemoveInstanciedMeshBlock(instanciedMeshBlock);
                    }
                }
            }
        }

        public void Clear(DefaultWorldViewTechnique defaultWorldViewTechnique, bool unloadWorldPatchDependantBehaviour)
        {
            // Destroys every live game object immediately and, when asked, clears its
            // patch-dependent content first, then forgets all holders.
            if (this.gameObjects != null)
            {
                foreach (GameObjectHolder holder in this.gameObjects)
                {
                    if (holder.GameObject.IsAlive)
                    {
                        UnityEngine.GameObject gameObject = holder.GameObject.Target as UnityEngine.GameObject;
                        if (unloadWorldPatchDependantBehaviour)
                        {
                            WorldPatchDependantBehaviour.ClearContentASAP(gameObject);
                        }

                        UnityEngine.Object.DestroyImmediate(gameObject);
                        holder.GameObject.Target = null;
                    }
                }

                this.gameObjects.Clear();
            }

            // Primitive entries are set to null rather than removed, which keeps indices aligned
            // with primitiveHolders during the loop; both lists are emptied after it.
            Diagnostics.Assert(this.primitiveHolders == null || this.primitives.Count == this.primitiveHolders.Count);
            if (this.primitives != null)
            {
                for (int index = 0; index < this.primitives.Count; index++)
                {
                    Primitive primitive = this.primitives[index];
                    if (primitive != null)
                    {
                        Diagnostics.Assert(!primitive.NotClearable);
                        // Only non-shared meshes go back to the pool; shared ones stay referenced
                        // by others.
                        this.DestroyUnityObjectAt(index, !primitive.SharedMesh, false);
                    }
                }

                this.primitives.Clear();
            }

            // Any holder still listed loses its target; DestroyUnityObjectAt has already destroyed
            // and nulled the live ones.
            if (this.primitiveHolders != null)
            {
                for (int index = 0; index < this.primitiveHolders.Count; index++)
                {
                    if (this.primitiveHolders[index] != null)
                    {
                        this.primitiveHolders[index].Target = null;
                        this.primitiveHolders[index] = null;
                    }
                }

                this.primitiveHolders.Clear();
            }

            // Every stored block is released to the shared holders, whether or not it was
            // inserted.
            if (this.instanciedMeshBlocks != null)
            {
                for (int index = 0; index < this.instanciedMeshBlocks.Count; index++)
                {
                    defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.ReleaseInstanciedMeshBlock(this.instanciedMeshBlocks[index]);
                }

                this.instanciedMeshBlocks.Clear();
            }

            Diagnostics.Assert(this.primitiveHolders == null || this.primitives.Count == this.primitiveHolders.Count);
        }

        public void DrawPrimitives(UnityEngine.Camera camera, WorldPatch worldPatch, ulong primitiveLayerMask, bool patchExplored, float unityTime, DefaultWorldViewTechnique defaultWorldViewTechnique, List<Primitive.DrawLog> optionalDrawLog)
        {
            Diagnostics.Assert(this.primitiveHolders == null || this.primitives.Count == this.primitiveHolders.Count);
            if (this.primitives == null || worldPatch == null)
            {
                return;
            }

            Transform worldPatchTransform = worldPatch.transform;
            // Each primitive is matched against the layer mask, killed if expired, or drawn with
            // its materials.
            for (int index = 0; index < this.primitives.Count; index++)
            {
                Primitive primitive = this.primitives[index];
                if (primitive == null)
                {
                    continue;
                }

                // Primitives whose layer is not in the frame's mask are skipped, not drawn and not
                // expired.
                if (((ulong)primitive.PrimitiveLayerMask & primitiveLayerMask) == 0)
                {
                    continue;
                }

                // AutoKillAtUnityTime of zero or less means no expiry; for example 12.5 with
                // unityTime 13 removes the primitive and releases a non-shared mesh.
                if (primitive.AutoKillAtUnityTime > 0f && primitive.AutoKillAtUnityTime < unityTime)
                {
                    this.DestroyUnityObjectAt(index, !primitive.SharedMesh, true);
                    // Removal shifted the next primitive into this index, so the loop steps back.
                    index--;
                }
                else if (primitive.PrimitiveMaterials != null)
                {
                    // A primitive with several materials is drawn without a property block.
                    Diagnostics.Assert(primitive.PrimitiveMaterialPropertyBlock == null);
                    for (int subMeshIndex = 0; subMeshIndex < primitive.PrimitiveMaterials.Length; subMeshIndex++)
                    {
                        Diagnostics.Assert(primitive.PrimitiveMaterials[subMeshIndex] != null);
                        // One draw per material, where material i pairs with submesh i; the
                        // primitive matrix is local to the patch, so it is multiplied by the
                        // patch's local-to-world matrix.
                        UnityEngine.Graphics.DrawMesh(primitive.PrimitiveMesh, worldPatchTransform.localToWorldMatrix * primitive.PrimitiveMatrix, primitive.PrimitiveMaterials[subMeshIndex], 0, camera, subMeshIndex, null, primitive.CastShadows, primitive.ReceiveShadows);
                    }
                }
                else
                {
                    Diagnostics.Assert(primitive.PrimitiveMaterial != null);
                    // Single material case uses the primitive's own submesh index and optional
                    // property block, on layer 0 and for this camera only.
                    UnityEngine.Graphics.DrawMesh(primitive.PrimitiveMesh, worldPatchTransform.localToWorldMatrix * primitive.PrimitiveMatrix, primitive.PrimitiveMaterial, 0, camera, primitive.SubMeshIndex, primitive.PrimitiveMaterialPropertyBlock, primitive.CastShadows, primitive.ReceiveShadows);
                }
            }
        }

        public void UpdateGameObjectActivity(bool inViewZone, ulong primitiveLayerMask, IVisibilityRendererService visibilityRendererService)
        {
            Diagnostics.Assert(this.primitiveHolders == null || this.primitives.Count == this.primitiveHolders.Count);
            if (this.gameObjects == null)
            {
                return;
            }

            // Runs backward so RemoveAt of dead holders does not skip the next entry.
            for (int index = this.gameObjects.Count - 1; index >= 0; index--)
            {
                GameObjectHolder holder = this.gameObjects[index];
                if (holder.GameObject == null || !holder.GameObject.IsAlive)
                {
                    this.gameObjects.RemoveAt(index);
                    continue;
                }

                UnityEngine.GameObject gameObject = holder.GameObject.Target as UnityEngine.GameObject;
                if (gameObject != null)
                {
                    bool isVisible = true;
                    bool isCovered = false;
                    // Fog of war is checked only for cell-bound objects and only when the
                    // preference to keep such objects active is off; otherwise they count as
                    // visible and uncovered.
                    if (!GameManager.Preferences.GameGraphicSettings.DontDeactivateObjectInFOW && holder.Column != -1 && holder.Row != -1)
                    {
                        visibilityRendererService.PositionInfoForCurrentPlayer(new WorldPosition(holder.Row, holder.Column), ref isVisible, ref isCovered);
                    }

                    // Unlike AddGameObject, a covered cell also hides the object here.
                    gameObject.SetActive((primitiveLayerMask & (ulong)holder.LayerMask) != 0 && inViewZone && isVisible && !isCovered);
                }
                else
                {
                    Diagnostics.LogWarning("Unhandled null GameObject reference in GameObjectHolder.");
                }
            }
        }

        private void AddGameObjectToHoldContent(Primitive primitive, WorldPatch worldPatch, ulong currentPrimitiveLayerMask)
        {
            Diagnostics.Assert(this.useGameObjectToHoldGraphicContent);
            // The name holds the layer name and a shared marker.
            string name = string.Format("Primitive {0} {1} ", Enum.GetName(typeof(PrimitiveLayerMask), primitive.PrimitiveLayerMask), primitive.SharedMesh ? "(shared)" : string.Empty);
            UnityEngine.GameObject holder = new UnityEngine.GameObject(name);
            MeshFilter meshFilter = holder.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = holder.AddComponent<MeshRenderer>();
            holder.transform.parent = worldPatch.transform;
            // Splits the primitive matrix into local transform parts: column 3 is the position,
            // columns 2 and 1 give forward and up for the rotation, and column lengths give the
            // scale; for example a first column of (2,0,0) yields an X scale of 2.
            Matrix4x4 matrix = primitive.PrimitiveMatrix;
            Vector3 position = matrix.GetColumn(3);
            Quaternion rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
            Vector3 scale = new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
            holder.transform.localPosition = position;
            holder.transform.localScale = scale;
            holder.transform.localRotation = rotation;
            if (primitive.PrimitiveMaterial != null)
            {
                meshRenderer.material = primitive.PrimitiveMaterial;
            }

            if (primitive.PrimitiveMaterials != null)
            {
                meshRenderer.materials = primitive.PrimitiveMaterials;
            }

            // Holders always cast shadows, while receiving shadows follows the primitive.
            meshRenderer.shadowCastingMode = ShadowCastingMode.On;
            meshRenderer.receiveShadows = primitive.ReceiveShadows;
            meshFilter.mesh = primitive.PrimitiveMesh;
            // The holder starts active only if its layer is in the current mask, and its weak
            // reference is added at the same index as the primitive.
            holder.SetActive(((ulong)primitive.PrimitiveLayerMask & currentPrimitiveLayerMask) != 0);
            this.primitiveHolders.Add(new WeakReference(holder));
        }

        private void DestroyUnityObjectAt(int index, bool destroyAsset, bool removeFromList)
        {
            // In holder mode the holder object and its components are destroyed and its slot
            // nulled, but the slot stays, keeping the lists aligned until removeFromList decides.
            if (this.primitiveHolders != null)
            {
                Diagnostics.Assert(this.primitiveHolders.Count == this.primitives.Count);
                WeakReference primitiveHolder = this.primitiveHolders[index];
                if (primitiveHolder.IsAlive)
                {
                    UnityEngine.GameObject holder = primitiveHolder.Target as UnityEngine.GameObject;
                    if (holder != null)
                    {
                        MeshFilter meshFilter = holder.GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = holder.GetComponent<MeshRenderer>();
                        UnityEngine.Object.DestroyImmediate(meshFilter, false);
                        UnityEngine.Object.DestroyImmediate(meshRenderer, false);
                        UnityEngine.Object.DestroyImmediate(holder, false);
                        this.primitiveHolders[index] = null;
                    }
                }
            }

            // Returns the mesh to the pool with its layer and drops the primitive's reference to
            // it.
            if (destroyAsset)
            {
                UnityGraphicObjectPool.Singleton.Release(this.primitives[index].PrimitiveMesh, this.primitives[index].PrimitiveLayerMask);
                this.primitives[index].PrimitiveMesh = null;
            }

            // Removing both entries keeps the parallel lists equal; otherwise the slot is nulled
            // so a caller's loop indices stay valid.
            if (removeFromList)
            {
                this.primitives.RemoveAt(index);
                if (this.primitiveHolders != null)
                {
                    this.primitiveHolders.RemoveAt(index);
                }
            }
            else
            {
                // Null slots are skipped by DrawPrimitives and Clear and go away when the list is
                // emptied.
                this.primitives[index] = null;
            }
        }
    }
}
