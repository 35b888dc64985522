/*
 * Places a flat icon quad on the terrain patch that owns this object. OnEnable, or Start as a
 * fallback, finds the parent world patch and owner matrix, then the Create coroutine registers the
 * icon with that patch's terrain renderer. When instancing is disabled in the graphics settings it
 * adds a standalone Primitive, otherwise it adds one instance to a shared instanced-mesh block.
 * ReleaseContent removes whichever was registered, and is called on clear, disable and destroy.
 * Tiling and Offset select the part of the texture shown.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class WorldPatch2DViewIcon : WorldPatchDependantBehaviour
{
    private WorldPatch WorldPatch
    {
        get
        {
            return this.worldPatch;
        }
    }

    public static Mesh CreateMesh(Vector2 tiling, Vector2 offset, float scale)
    {
        // A pooled mesh is used when the pool singleton exists; otherwise a new Mesh is made.
        Mesh mesh = (UnityGraphicObjectPool.Singleton != null) ? UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayerMask.Icons) : new Mesh();
        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        Vector2[] cornerOffsets = new Vector2[4];
        Vector3[] normals = new Vector3[4];
        int[] indices = new int[]
        {
            0,
            2,
            1,
            1,
            2,
            3
        };
        for (int i = 0; i < vertices.Length; i++)
        {
            // Corner i is (i % 2, i / 2): 0 is (0,0), 1 is (1,0), 2 is (0,1) and 3 is (1,1), and
            // the indices make two triangles from these.
            float cornerX = i % 2;
            float cornerY = i / 2;
            // All positions are at the origin; the quad's size lives only in uv2, centered on the
            // corner and scaled. With scale 2, corner 0 gets (-1,-1).
            vertices[i] = new Vector3(0f, 0f, 0f);
            // With tiling (0.5,0.5) and offset (0.5,0), corner 3 gets UV (1,0.5).
            uvs[i] = new Vector2(cornerX * tiling.x, cornerY * tiling.y) + offset;
            cornerOffsets[i] = new Vector2((cornerX - 0.5f) * scale, (cornerY - 0.5f) * scale);
            normals[i] = new Vector3(0f, 1f, 0f);
        }
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.uv2 = cornerOffsets;
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
        return mesh;
    }

    public static int GetOrCreateMeshIndex(Renderer meshRenderer, InstanciedMeshHolders instanciedMeshHolders)
    {
        // The entry is keyed by the material name. The shared mesh is a unit quad with default
        // tiling and offset, and per-icon values are passed with each instance.
        string meshName = string.Format("ICON_{0}", meshRenderer.sharedMaterial.name);
        int meshIndex = instanciedMeshHolders.RetrieveMeshIndex(meshName, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance));
        if (meshIndex == -1)
        {
            Mesh mesh = WorldPatch2DViewIcon.CreateMesh(Vector2.one, Vector2.zero, 1f);
            mesh.name = meshName;
            meshIndex = instanciedMeshHolders.AddSmallMesh(new InstanciedMeshHolders.MeshAndSubMeshIndex(mesh, 0), InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance));
            // Checks that a lookup after adding finds the new index.
            Diagnostics.Assert(instanciedMeshHolders.RetrieveMeshIndex(meshName, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance, Matrix4x4.identity, meshRenderer.sharedMaterial, instanciedMeshHolders.MaxPerBigLineInstance(InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance)) == meshIndex);
        }
        return meshIndex;
    }

    public override void ClearContentASAP()
    {
        base.ClearContentASAP();
        this.ReleaseContent();
    }

    protected override IEnumerator Start()
    {
        // OnEnable runs before Start, so usually the patch is already found and Create is running.
        if (this.worldPatch != null)
        {
            yield break;
        }
        // Tiling must be in (0,1] and Offset in [0,1].
        Diagnostics.Assert(this.Tiling.x > 0f);
        Diagnostics.Assert(this.Tiling.y > 0f);
        Diagnostics.Assert(this.Tiling.x <= 1f);
        Diagnostics.Assert(this.Tiling.y <= 1f);
        Diagnostics.Assert(this.Offset.x >= 0f);
        Diagnostics.Assert(this.Offset.y >= 0f);
        Diagnostics.Assert(this.Offset.x <= 1f);
        Diagnostics.Assert(this.Offset.y <= 1f);
        WorldEntityHelper.FindWorldPatch(base.transform.parent, out this.worldPatch, out this.ownerMatrix);
        if (this.WorldPatch == null)
        {
            Diagnostics.LogError("WorldPatch2DViewIcon decal was unable to retrieve its parent patch; aborting...");
            // If no patch is found, the component destroys itself.
            global::UnityEngine.Object.Destroy(this);
        }
        else
        {
            UnityCoroutine.StartCoroutine(this, this.Create(), null);
        }
        yield break;
    }

    protected virtual void OnDestroy()
    {
        this.ReleaseContent();
        this.worldPatch = null;
    }

    protected virtual void OnDisable()
    {
        // Clearing the patch makes the next OnEnable search for it again and rebuild.
        this.ClearContentASAP();
        this.worldPatch = null;
    }

    protected virtual void OnEnable()
    {
        if (this.worldPatch != null)
        {
            return;
        }
        WorldEntityHelper.FindWorldPatch(base.transform.parent, out this.worldPatch, out this.ownerMatrix);
        if (this.WorldPatch == null)
        {
            return;
        }
        UnityCoroutine.StartCoroutine(this, this.Create(), null);
    }

    private void ReleaseContent()
    {
        if (this.primitive != null)
        {
            AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
            // If the renderer is missing, the method returns and leaves the field set.
            if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer))
            {
                Diagnostics.LogWarning("Could not find the terrain patch renderer in the parent WorldPatch2dViewIcon. If it happens while violent quit it is not a issue.");
                return;
            }
            abstractTerrainPatchRenderer.DeletePrimitive(this.primitive);
            this.primitive = null;
        }
        if (this.instanciedMeshBlock != null)
        {
            AbstractTerrainPatchRenderer abstractTerrainPatchRenderer = null;
            if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out abstractTerrainPatchRenderer))
            {
                Diagnostics.LogWarning("Could not find the terrain patch renderer in the parent world patch.");
                return;
            }
            abstractTerrainPatchRenderer.RemoveInstanciedMeshBlock(this.instanciedMeshBlock, false);
            this.instanciedMeshBlock = null;
        }
    }

    private IEnumerator Create()
    {
        AbstractTerrainPatchRenderer patchRenderer = null;
        if (!this.WorldPatch.TryGetPatchRenderer<AbstractTerrainPatchRenderer>(out patchRenderer))
        {
            Diagnostics.LogError("Could not find the terrain patch renderer in the parent world patch.");
            yield break;
        }
        MeshFilter meshFilter = base.GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.GetComponent<Renderer>() != null)
        {
            Renderer meshRenderer = meshFilter.GetComponent<Renderer>();
            // The standalone path bakes tiling, offset and scale into a mesh owned by this icon.
            if (GameManager.Preferences.GameGraphicSettings.DisableInstancing)
            {
                Matrix4x4 parentMatrix = Matrix4x4.identity;
                if (patchRenderer.WorldPatch != null)
                {
                    parentMatrix = patchRenderer.WorldPatch.transform.worldToLocalMatrix;
                }
                // Gives the icon's transform relative to the patch. The scale is the length of its
                // transformed x axis, so an icon scaled 3 uniformly under an unscaled patch gets
                // 3.
                Matrix4x4 primitiveMatrix = parentMatrix * meshFilter.transform.localToWorldMatrix;
                float scale = primitiveMatrix.MultiplyVector(new Vector3(1f, 0f, 0f)).magnitude;
                Mesh mesh = WorldPatch2DViewIcon.CreateMesh(this.Tiling, this.Offset, scale);
                this.primitive = new Primitive(PrimitiveLayerMask.Icons, mesh, false);
                this.primitive.PrimitiveMaterial = meshRenderer.sharedMaterial;
                this.primitive.PrimitiveMaterials = meshRenderer.sharedMaterials;
                this.primitive.CastShadows = false;
                // Marked not clearable and shadowless.
                this.primitive.NotClearable = true;
                this.primitive.PrimitiveMatrix = primitiveMatrix;
                patchRenderer.AddPrimitive(this.primitive);
                yield break;
            }
            else
            {
                WorldViewTechnique worldViewTechnique = patchRenderer.WorldViewTechnique;
                IInstancingRendererService service = worldViewTechnique.GetService<IInstancingRendererService>();
                InstanciedMeshHolders instanciedMeshHolders = service.GetInstanciedMeshHolders();
                int orCreateMeshIndex = WorldPatch2DViewIcon.GetOrCreateMeshIndex(meshRenderer, instanciedMeshHolders);
                this.instanciedMeshBlock = service.GetInstanciedMeshHolders().GetOrCreateInstanciedMeshBlock(0, 16777216UL, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
                Vector3 worldPatchPosition = this.worldPatch.AbsoluteWorldPosition2D;
                // Moves the owner matrix to the patch's absolute 2D position; its origin is the
                // instance position and its x-axis length the scale.
                Matrix4x4 globalOwnerMatrix = Matrix4x4.TRS(worldPatchPosition, Quaternion.identity, Vector3.one) * this.ownerMatrix;
                Vector3 position = globalOwnerMatrix.MultiplyPoint(Vector3.zero);
                Vector3 forward = globalOwnerMatrix.MultiplyVector(new Vector3(1f, 0f, 0f));
                // The facing is fixed to the right, and only Tiling.x is passed with the instance.
                Vector2 iconForward2D = Vector2.right;
                InstanciedMeshHelpers.AddIconInstance(instanciedMeshHolders, this.instanciedMeshBlock, position, iconForward2D, this.Offset, forward.magnitude, this.Tiling.x, orCreateMeshIndex, 0, 0);
                // The block is closed and indexed before it is handed to the renderer.
                this.instanciedMeshBlock.CloseAndBuildPerTypeIndice();
                patchRenderer.AddInstanciedMeshBlock(this.instanciedMeshBlock, false);
                yield break;
            }
        }
        // Without a MeshFilter and Renderer, nothing is registered.
        yield break;
    }

    public Vector2 Tiling = Vector2.one;

    public Vector2 Offset = Vector2.zero;

    /// <summary>
    /// Set only in the standalone path; instanciedMeshBlock is set only in the instanced path.
    /// </summary>
    private Primitive primitive;

    private InstanciedMeshBlock instanciedMeshBlock;

    /// <summary>
    /// Filled with the patch by FindWorldPatch and used only in the instanced path.
    /// </summary>
    private Matrix4x4 ownerMatrix;

    private WorldPatch worldPatch;
}
