/*
 * Builds the mesh of a set of hexagon tiles, either as an outline or as a filled area. It hands
 * that mesh as a Primitive to the terrain patch renderer of the nearest ancestor WorldPatch rather
 * than drawing it through its own MeshRenderer. Each SetWorldArea overload lazily runs FirstInit,
 * replaces the stored tiles, rebuilds the mesh in UpdateMesh and then writes color and status into
 * the primitive's MaterialPropertyBlock. Color, selection status and extra color properties live
 * in fields and are rewritten together on each apply. The primitive is released on clear or
 * destroy, or left to auto-kill after a configured delay.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A simple dynamic required HexaArea geometry renderer.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WorldAreaHexagonRenderer : WorldPatchDependantBehaviour
{
    /// <summary>
    /// Line width handed to the boundary mesh builder; it is used only when ShowBoundary is set.
    /// </summary>
    public float Width = 0.3f;

    /// <summary>
    /// Subdivision count handed to the boundary mesh builder; like Width, it is ignored in fill
    /// mode.
    /// </summary>
    public int Subdivision = 4;

    /// <summary>
    /// Added to the y of the mesh origin in UpdateMesh, so the geometry is lifted by this amount.
    /// </summary>
    public float YOffset = 0.005f;

    /// <summary>
    /// When true, UpdateMesh builds a boundary outline and Fill is ignored; when both are false,
    /// the mesh is left unchanged.
    /// </summary>
    public bool ShowBoundary = false;

    public bool Fill = false;

    /// <summary>
    /// Adds an extra flag to the boundary build; if both curvilinear options are set, only the 2D
    /// one is used.
    /// </summary>
    public bool CurvilinearAbscissa2D = false;

    public bool CurvilinearAbscissa3D = false;

    public Color MainColor = Color.white;

    /// <summary>
    /// Length in seconds of the selection fade encoded into the status vector by
    /// SetMaterialSelectionStatus.
    /// </summary>
    public float SelectionAnimationDuration = 1f;

    /// <summary>
    /// Created in FirstInit and cleared before each SetWorldArea, so each call replaces the tiles
    /// instead of appending to them.
    /// </summary>
    private List<WorldPosition> worldArea;
    /// <summary>
    /// Passed only to the boundary mesh builder; each SetWorldArea asserts that it is valid.
    /// </summary>
    private WorldPosition referencePosition;

    private static string statusShaderParamName = "_Status";
    /// <summary>
    /// Shader property ids are shared by all instances; -1 marks them as unresolved until the first
    /// FirstInit looks them up.
    /// </summary>
    private static int statusShaderParamId = -1;
    private static string colorShaderParamName = "_Color";
    private static int colorShaderParamId = -1;

    private bool firstInitDone = false;

    /// <summary>
    /// Delay in seconds that OnDestroy hands to the primitive's auto-kill; zero means the primitive
    /// is released at once.
    /// </summary>
    private float onDestroyLaunchAutokillAnimation = 0.0f;

    /// <summary>
    /// Status sent to the shader: x is the base intensity, y the animation start time, z the
    /// duration and w the visibility timer. It is seeded from the material when the primitive is
    /// created.
    /// </summary>
    private Vector4 materialStatusVectorValue;

    // Primitive rendering code.
    private Primitive primitive = null;
    /// <summary>
    /// The patch whose renderer currently holds the primitive; it is compared in CreatePrimitiveIFN
    /// to detect a move to another patch.
    /// </summary>
    private WorldPatch primitiveWorldPatch = null;
    private MeshRenderer meshRenderer = null;
    /// <summary>
    /// Extra color properties keyed by shader property id and applied after _Color. A pair with the
    /// same id as _Color therefore overrides MainColor.
    /// </summary>
    private List<KeyValuePair<int, Color>> additionalMaterialColorProperties = null;

    #region API

    /// <summary>
    /// The four overloads share one flow: init and clear, store the reference position, copy the
    /// tiles, then rebuild the mesh and apply material values.
    /// </summary>
    public void SetWorldArea(WorldPosition[] worldArea, WorldPosition referencePosition, IGlobalPositionningService globalPositionningService)
    {
        Diagnostics.Assert(referencePosition.IsValid);
        this.BeforeSettingWorldArea(globalPositionningService);
        this.referencePosition = referencePosition;
        Diagnostics.Assert(this.worldArea != null);
        for (int i = 0; i < worldArea.Length; i++)
        {
            this.worldArea.Add(worldArea[i]);
        }
        this.AfterSettingWorldArea(globalPositionningService);
    }

    public void SetWorldArea(List<WorldPosition> worldArea, WorldPosition referencePosition, IGlobalPositionningService globalPositionningService)
    {
        Diagnostics.Assert(referencePosition.IsValid);
        this.BeforeSettingWorldArea(globalPositionningService);
        this.referencePosition = referencePosition;
        Diagnostics.Assert(this.worldArea != null);
        for (int i = 0; i < worldArea.Count; i++)
        {
            this.worldArea.Add(worldArea[i]);
        }
        this.AfterSettingWorldArea(globalPositionningService);
    }

    public void SetWorldArea(WorldArea worldArea, WorldPosition referencePosition, IGlobalPositionningService globalPositionningService)
    {
        Diagnostics.Assert(referencePosition.IsValid);
        this.BeforeSettingWorldArea(globalPositionningService);
        this.referencePosition = referencePosition;
        Diagnostics.Assert(this.worldArea != null);
        var worldPositions = worldArea.WorldPositions;
        for (int i = 0; i < worldPositions.Count; i++)
        {
            this.worldArea.Add(worldPositions[i]);
        }
        this.AfterSettingWorldArea(globalPositionningService);
    }

    /// <summary>
    /// Here worldArea is the field, since the parameter is the battle zone; the zone's positions
    /// are appended to the freshly cleared list.
    /// </summary>
    public void SetWorldArea(IBattleZone battleZone, WorldPosition referencePosition, IGlobalPositionningService globalPositionningService)
    {
        Diagnostics.Assert(referencePosition.IsValid);
        this.BeforeSettingWorldArea(globalPositionningService);
        this.referencePosition = referencePosition;
        Diagnostics.Assert(worldArea != null);
        var worldPositions = battleZone.GetWorldPositions();
        foreach (var worldPosition in worldPositions)
        {
            worldArea.Add(worldPosition);
        }
        this.AfterSettingWorldArea(globalPositionningService);
    }

    /// <summary>
    /// Before the first SetWorldArea the color is only stored; AfterSettingWorldArea applies it
    /// later.
    /// </summary>
    public void SetColor(Color color)
    {
        this.MainColor = color;

        if (this.firstInitDone)
        {
            this.ApplyMaterialProperty();
        }
    }

    /// <summary>
    /// Configure the renderer to stay active (if previously enabled) for a little while after the <code>OnDestroy</code> event was fired.
    /// <para>The purpose is to enable a "auto kill material animation" for as long as the passed duration.</para>
    /// <para>Not set, the default duration is zero, meaning that no additional rendering nor shader animation will occur.</para>
    /// </summary>
    /// <param name="duration">The autokill <code>MaterialAnimation</code> duration in seconds, greater or equal to zero.</param>
    public void SetOnDestroyLaunchAutokillAnimation(float duration)
    {
        Diagnostics.Assert(duration >= 0.0f);
        this.onDestroyLaunchAutokillAnimation = duration;
    }

    /// <summary>
    /// Only changes anything when the material exposes _Status; otherwise the status vector stays
    /// as it was. It requires that a SetWorldArea call has already run.
    /// </summary>
    public void SetMaterialSelectionStatus(bool selected, bool visible, bool resetVisibilityTimer)
    {
        Diagnostics.Assert(firstInitDone);
        Diagnostics.Assert(meshRenderer != null);

        bool isSupported = false;

        float time = Time.time;

        float animationDuration = this.SelectionAnimationDuration;

        var material = this.meshRenderer.sharedMaterial;

        if (material.HasProperty(statusShaderParamId))
        {
            isSupported = true;

            Vector4 statusVector = this.materialStatusVectorValue;

            // Keeps the previous visibility timer in w unless a reset is asked for, in which case
            // the current time is stored.
            float visibilityTimer = !resetVisibilityTimer ? statusVector.w : time;

            const float SelectedBaseIntensity = 1.0f;
            const float UnselectedBaseIntensity = 0.5f;
            const float InvisibleBaseIntensity = 0.0f;

            // Base intensity: 0 when hidden, 0.5 when visible but unselected, 1 when visible and
            // selected; hiding wins over selection.
            var shaderArgumentCppBulletProof = !visible ? InvisibleBaseIntensity : !selected ? UnselectedBaseIntensity : SelectedBaseIntensity;

            // Fraction of the previous animation not yet played, clamped to 0..1. For example,
            // with a duration of 1, a start of 10 and a time of 10.25, progress is 0.25 and the
            // remaining fraction is 0.75.
            var visibilityRemaining = 1.0f - Math.Max(0f, Math.Min(1f, (time - statusVector.y) / animationDuration));

            // The new start time is shifted back by the remaining part. In the example above it
            // becomes 10.25 - 0.75 = 9.5, so y carries over from the last state instead of
            // restarting at the current time.
            this.materialStatusVectorValue = new Vector4(shaderArgumentCppBulletProof, time - (visibilityRemaining * animationDuration), animationDuration, visibilityTimer);

            this.ApplyMaterialProperty();
        }
    }

    /// <summary>
    /// A linear search replaces an existing id in place or appends a new one. The value reaches the
    /// shader only on the next ApplyMaterialProperty, through SetColor, SetMaterialSelectionStatus
    /// or SetWorldArea.
    /// </summary>
    public void AddOrReplaceAdditionalMaterialColorProperty(int id, Color color)
    {
        if (additionalMaterialColorProperties == null)
        {
            additionalMaterialColorProperties = new List<KeyValuePair<int, Color>>();
        }

        for (int i = 0; i < additionalMaterialColorProperties.Count; i++)
        {
            if (additionalMaterialColorProperties[i].Key == id)
            {
                additionalMaterialColorProperties[i] = new KeyValuePair<int, Color>(id, color);
                return;
            }
        }

        additionalMaterialColorProperties.Add(new KeyValuePair<int, Color>(id, color));
    }

    /// <summary>
    /// Besides the base clearing, the primitive is removed from its patch renderer, because it is
    /// marked NotClearable and would otherwise stay.
    /// </summary>
    public override void ClearContentASAP() 
    {
        base.ClearContentASAP();

        ReleasePrimitive();
    }

    /// <summary>
    /// With an auto-kill delay, the primitive is faded out by the shader and left to remove itself.
    /// Without one, it is released at once.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // In autokill case, release the Primitive...
        if (onDestroyLaunchAutokillAnimation > 0.0f)
        {
            if (primitive != null)
            {
                // Marks the primitive invisible and unselected and resets the visibility timer, so
                // the fade can play during the auto-kill delay.
                SetMaterialSelectionStatus(false, false, true);

                primitive.LaunchAutoKillIn(onDestroyLaunchAutokillAnimation);
                primitive = null; // Hands the reference control to the Autokill code.
            }
        }

        // Else the content was either cleared beforehand or, here.
        else
        {
            ReleasePrimitive();
        }

        // The renderer reference is dropped in both paths.
        meshRenderer = null;
    }


    #endregion

    /// <summary>
    /// Walks up from the parent, not from this object, and returns the first WorldPatch found, or
    /// null if no ancestor has one.
    /// </summary>
    protected WorldPatch FindWorldPatch()
    {
        WorldPatch result = null;
        // The iterator sets result from the current ancestor before stepping up, and the condition
        // stops as soon as result is set.
        for (Transform parentTransform = this.transform.parent; result == null && parentTransform != null; result = parentTransform.GetComponent<WorldPatch>(), parentTransform = parentTransform.parent)
        { }
        return result;
    }

    /// <summary>
    /// The globalPositionningService argument is not used here; this step only ensures
    /// initialization and empties the tile list.
    /// </summary>
    private void BeforeSettingWorldArea(IGlobalPositionningService globalPositionningService)
    {
        if (!this.firstInitDone)
        {
            this.FirstInit();
        }

        Diagnostics.Assert(this.firstInitDone);

        this.worldArea.Clear();
    }

    /// <summary>
    /// The patch is looked up again on every call, so moving this object under another patch moves
    /// the primitive on the next rebuild.
    /// </summary>
    private void AfterSettingWorldArea(IGlobalPositionningService globalPositionningService)
    {
        var worldPatch = this.FindWorldPatch();

        this.UpdateMesh(globalPositionningService, worldPatch);

        this.ApplyMaterialProperty();
    }

    /// <summary>
    /// The block is cleared first, so only the status, MainColor and the extra colors remain.
    /// Nothing happens while no primitive exists.
    /// </summary>
    private void ApplyMaterialProperty()
    {
        if (primitive != null)
        {
            primitive.PrimitiveMaterialPropertyBlock.Clear();
            primitive.PrimitiveMaterialPropertyBlock.SetVector(statusShaderParamId, this.materialStatusVectorValue);
            primitive.PrimitiveMaterialPropertyBlock.SetColor(colorShaderParamId, this.MainColor);

            if (additionalMaterialColorProperties != null)
            {
                for (int i = 0; i < additionalMaterialColorProperties.Count; i++)
                {
                    primitive.PrimitiveMaterialPropertyBlock.SetColor(additionalMaterialColorProperties[i].Key, additionalMaterialColorProperties[i].Value);
                }
            }
        }
    }

    /// <summary>
    /// Runs once per instance, on the first SetWorldArea; FindWorldPatch is called here but its
    /// result is not used.
    /// </summary>
    private void FirstInit()
    {
        Diagnostics.Assert(!this.firstInitDone);

        var worldPatch = this.FindWorldPatch();

        // Both ids are resolved together, and only by the first instance to get here.
        if (statusShaderParamId == -1)
        {
            statusShaderParamId = Shader.PropertyToID(statusShaderParamName);
            colorShaderParamId = Shader.PropertyToID(colorShaderParamName);
        }

        if (this.worldArea == null)
        {
            this.worldArea = new List<WorldPosition>();
        }

        meshRenderer = GetComponent<MeshRenderer>();

        this.firstInitDone = true;
    }

    /// <summary>
    /// Creates the primitive on first use, or moves it when the ancestor patch has changed. If the
    /// new patch has no terrain patch renderer, an error is logged and nothing is created or moved.
    /// </summary>
    private void CreatePrimitiveIFN(WorldPatch worldPatch)
    {
        AbstractTerrainPatchRenderer patchRenderer = null;

        // Provide the patch parent of the patch renderer...
        if (!worldPatch.TryGetPatchRenderer(out patchRenderer))
        {
            Diagnostics.LogError("Could not find the terrain patch renderer in the parent world patch.");
            return;
        }

        // The matrix maps this object's transform into the patch's local space. It is set only on
        // creation or on a patch change, not on later rebuilds under the same patch.
        if (primitive == null)
        {
            // Notice the creation of a unity mesh
            primitive = new Primitive(PrimitiveLayerMask.AreaHexagon, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.AreaHexagon), false);

            // Fix Matrix
            primitive.PrimitiveMatrix = worldPatch.transform.worldToLocalMatrix * this.transform.localToWorldMatrix;

            // Shadow settings are copied from the MeshRenderer, which acts only as a source of
            // settings and of the material.
            primitive.CastShadows = this.meshRenderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On;
            primitive.ReceiveShadows = this.meshRenderer.receiveShadows;

            Diagnostics.Assert(meshRenderer.sharedMaterials == null || meshRenderer.sharedMaterials.Length == 1);
            primitive.PrimitiveMaterial = this.meshRenderer.sharedMaterial;
            primitive.PrimitiveMaterialPropertyBlock = new MaterialPropertyBlock();

            // Seeds the status vector from the material's own _Status so the first apply keeps the
            // material's value.
            if (this.meshRenderer.sharedMaterial.HasProperty(statusShaderParamId))
            {
                this.materialStatusVectorValue = this.meshRenderer.sharedMaterial.GetVector(statusShaderParamId);
            }

            // Marked as not clearable to allow express hide. 
            // Beware : because we specify NotClearable, the primitive will stay until OnDestroy and the we need to call ReleasePrimitive in OnDestroy to make sure to release the primitive.
            primitive.NotClearable = true;

            // Stored before the block is applied and the primitive is added, so later calls can
            // detect a patch change.
            primitiveWorldPatch = worldPatch;

            this.ApplyMaterialProperty();

            patchRenderer.AddPrimitive(primitive);
        }
        else if (primitiveWorldPatch != worldPatch)
        {
            // Removes the primitive from the old patch's renderer and adds it to the new one with
            // a recomputed matrix.
            AbstractTerrainPatchRenderer primitivePatchRenderer = null;
            
            // Provide the patch parent of the patch renderer...
            if (!primitiveWorldPatch.TryGetPatchRenderer(out primitivePatchRenderer))
            {
                Diagnostics.LogError("Could not find the terrain patch renderer in the parent world patch.");
                return;
            }

            primitivePatchRenderer.RemovePrimitive(this.primitive);
            primitive.PrimitiveMatrix = worldPatch.transform.worldToLocalMatrix * this.transform.localToWorldMatrix;
            patchRenderer.AddPrimitive(primitive);
            primitiveWorldPatch = worldPatch;
        }
    }

    /// <summary>
    /// Deletes the primitive through its patch renderer. If that renderer is missing, only a
    /// non-shared mesh is destroyed, and the fields are left set because of the early return.
    /// </summary>
    private void ReleasePrimitive()
    {
        if (primitive != null)
        {
            Diagnostics.Assert(primitiveWorldPatch != null);

            AbstractTerrainPatchRenderer primitivePatchRenderer = null;

            // Provide the patch parent of the patch renderer...
            if (!primitiveWorldPatch.TryGetPatchRenderer(out primitivePatchRenderer))
            {
                // Release the primitive's Mesh, if it is exclusive to the Primitive.
                if (!primitive.SharedMesh)
                {
                    DestroyImmediate(primitive.PrimitiveMesh, true);
                }

                return;
            }
            else 
            {
                primitivePatchRenderer.DeletePrimitive(primitive);
            }
            primitive = null;
            primitiveWorldPatch = null;
        }
    }

    /// <summary>
    /// Stops with a logged error if the patch, the game service or the world positioning service is
    /// missing. In that case no primitive is created and the mesh is not rebuilt.
    /// </summary>
    private void UpdateMesh(IGlobalPositionningService globalPositionningService, WorldPatch worldPatch)
    {
        if (worldPatch == null)
        {
            Diagnostics.LogError("Unable to find WorldPatch");
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        if (gameService == null)
        {
            Diagnostics.LogError("Unable to retrieve gameService");
            return;
        }

        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        if (worldPositionningService == null)
        {
            Diagnostics.LogError("Unable to retrieve worldPositionningService");
            return;
        }

        // Create primitive
        this.CreatePrimitiveIFN(worldPatch);

        // about world patches positions
        var worldPatchPosition3DAbsolute = worldPatch.AbsoluteWorldPosition2D;    // absolute world position, x axis is a free pole 
        // Rooted position of the patch inside its ring root, which differs from its absolute
        // position when the world wraps.
        var worldPatchPositionRooted = worldPatch.RootedTransform.position; // world position (non absolute) inside a ring root, x axis is a free pole
        var tempPosition = this.transform.position;
        // Origin = -absolute patch position - (this position - rooted patch position). For an
        // absolute x of 40, a rooted x of 10 and this at 12, origin x is -40 - 2 = -42.
        var origin = -worldPatchPosition3DAbsolute - (tempPosition - worldPatchPositionRooted);
        origin.y += this.YOffset;
        if (this.ShowBoundary)
        {
            // The base flags are always set for outlines; at most one curvilinear flag is added to
            // them.
            int flags = 11;
            if (this.CurvilinearAbscissa2D)
            {
                flags |= 256;
            }
            else if (this.CurvilinearAbscissa3D)
            {
                flags |= 65536;
            }
            // The boundary is built in white, so the visible color comes from MainColor through
            // the property block.
            HexagonGraphicsHelpers.FillMeshBoundary(primitive.PrimitiveMesh, worldPositionningService.World, this.referencePosition, this.worldArea, this.Width, this.Subdivision, Color.white, origin, globalPositionningService, flags);
        }
        else if (this.Fill)
        {
            // The fill builder takes the patch but neither Width, Subdivision nor the reference
            // position.
            HexagonGraphicsHelpers.FillMesh(primitive.PrimitiveMesh, worldPositionningService.World, worldPatch, this.worldArea, origin, globalPositionningService);
        }
    }
}
