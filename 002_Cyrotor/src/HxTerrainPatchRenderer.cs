/*
 * Builds the terrain and water primitives of one world patch and the edge-of-the-world decorations
 * on its borders, and ray-picks the patch's collidable meshes under the mouse each frame.
 * Initialize starts regeneration, and OnRegenerate creates terrain content before edge content,
 * then sets generationDone. Terrain creation maps submesh material types to materials and merges
 * repeated materials into shared slots, passing the resulting index remap to the mesh helper. It
 * also grows the patch bounds and layers a pack ice primitive over each sea submesh. Edge prefabs
 * are placed on north, west and east borders according to the patch position and world cyclicity,
 * as instanced meshes or as game objects.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.App;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Graphics.Render;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Graphics.Texturing;
using Cyrotor.Utilities;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework.Modding;
using Cyrotor.Unity.Audio.Emitter;
using Hx.Geometry;
using static Hx.Geometry.WorldMeshes;

public class HxTerrainPatchRenderer : AbstractTerrainPatchRenderer
{
    /// <summary>
    /// Set to true only at the end of OnRegenerate.
    /// </summary>
    private bool generationDone;

    public HxTerrainPatchRenderer()
        : base(536870914ul, false)
    {
    }

    /// <summary>
    /// These materials are loaded again on every CreateTerrainContent call.
    /// </summary>
    private static string noTransitionMatPath = "Materials/Environment/Terrain/Hx/NoTransitionMat";
    private static string simpleTransitionMatPath = "Materials/Environment/Terrain/Hx/simpleTransitionMat";
    private static string tripleTransitionMatPath = "Materials/Environment/Terrain/Hx/tripleTransitionMat";
    private static string seaMatPath = "Materials/Environment/Terrain/Hx/SeaMat";
    private static string riverMatPath = "Materials/Environment/Terrain/Hx/RiverMat";
    private static string holeMatPath = "Materials/Environment/Terrain/Hx/HoleMat";
    private static string lavaRiverMatPath = "Materials/Environment/Terrain/Hx/LavaRiverMat";
    private static string packIceMatPath = "Materials/Environment/Terrain/Hx/PackIceMat";

    /// <summary>
    /// The renderer is useful whenever the requested layer mask shares a bit with
    /// DependentLayerMask. The patchExplored argument is not consulted.
    /// </summary>
    public override bool UsefullWithOptions(bool patchExplored, ulong layerMask)
    {
        return ((layerMask & DependentLayerMask) == 0) ? false : true;
    }

    public override bool EachFrameUpdate(Camera camera, Plane[] frustum, ulong layerMask, int frameInfoFlags, List<Primitive.DrawLog> optionalDrawLog)
    {
        // The base result is returned unchanged; the picking below only reports hits to
        // WorldCursor. It runs only when a camera is given and the frame flags mark the patch as
        // visible.
        var result = base.EachFrameUpdate(camera, frustum, layerMask, frameInfoFlags, optionalDrawLog);

        if (camera != null && (frameInfoFlags & PatchRenderer.IsVisibleMask) != 0)
        {
            // Collider
            {
                var rootitem = this.WorldPatch.RootedTransform;
                var gameItemPos = rootitem.position;
                // Mesh vertices are stored relative to worldPos, so the ray origin is shifted into
                // that space and hit points are shifted back. For example, a root at (100,0,50)
                // with OffsetX 100 and OffsetZ 40 gives worldPos (0,0,10).
                var worldPos = gameItemPos - new UnityEngine.Vector3(this.OffsetX, 0, this.OffsetZ);

                var currentMouseRay = camera.ScreenPointToRay(Input.mousePosition);
                var startPoint = new Hx.Geometry.Vector3(currentMouseRay.origin.x, currentMouseRay.origin.y, currentMouseRay.origin.z);
                // The direction is copied as it is, because a translation does not change a
                // direction.
                var rayDirection = currentMouseRay.direction;
                var direction = new Hx.Geometry.Vector3(rayDirection.x, rayDirection.y, rayDirection.z);

                var offset = new Hx.Geometry.Vector3(worldPos.x, worldPos.y, worldPos.z);
                var localStartPoint = startPoint - offset;
                var technique = this.WorldViewTechnique as DefaultWorldViewTechnique;
                var patchData = technique.GetSurfacePatchData(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
                Diagnostics.Assert(patchData != null);

                // Compute terrain collision
                for (var meshIndex = 0; meshIndex < patchData.MeshList.Count; ++meshIndex)
                {
                    var mesh = patchData.MeshList[meshIndex];
                    if ((mesh.OptionMasks & EncodingValues.CollidableMeshOptionMask) == 0)
                    {
                        // Mesh does not produce collision.
                        continue;
                    }

                    // Cheap cull: if the ray misses the whole mesh box, none of its subparts or
                    // triangles are tested.
                    if (!MathHelper.IntersectBBox3d(localStartPoint, direction, mesh.BBoxMin, mesh.BBoxMax))
                    {
                        // Mesh bounding box does not intersect.
                        continue; // Not intersecting with the mesh.
                    }

                    for (var subMeshIndex = 0; subMeshIndex < mesh.SubMeshes.Length; ++subMeshIndex)
                    {
                        var subMesh = mesh.SubMeshes[subMeshIndex];
                        // SubPartBBox holds min/max corner pairs, and subpart k uses entries 2k
                        // and 2k+1. A length of 6 therefore gives subparts 0, 1 and 2.
                        for (var subPartIndex = 0; (subPartIndex * 2) < subMesh.SubPartBBox.Length; ++subPartIndex)
                        {
                            var subpart_mincorner = subMesh.SubPartBBox[subPartIndex * 2];
                            var subpart_maxcorner = subMesh.SubPartBBox[(subPartIndex * 2) + 1];
                            if (!MathHelper.IntersectBBox3d(localStartPoint, direction, subpart_mincorner, subpart_maxcorner))
                            {
                                continue; // Not intersecting with the mesh subPart.
                            }

                            // SubPartTriangleIndices acts as running offsets: subpart k covers
                            // triangles from entry k up to, but not including, entry k+1. With
                            // [0,40,90], subpart 1 is triangles 40 to 89.
                            var min = subMesh.SubPartTriangleIndices[subPartIndex];
                            var max = subMesh.SubPartTriangleIndices[subPartIndex + 1];
                            for (var triangleIndex = min; triangleIndex < max; ++triangleIndex)
                            {
                                // Each triangle is three consecutive entries in Indices, which in
                                // turn index the mesh's Vertices.
                                var v0 = mesh.Vertices[subMesh.Indices[triangleIndex * 3]];
                                var v1 = mesh.Vertices[subMesh.Indices[(triangleIndex * 3) + 1]];
                                var v2 = mesh.Vertices[subMesh.Indices[(triangleIndex * 3) + 2]];

                                // t_intersect starts at float.MaxValue and is filled with the ray
                                // distance on a hit. The loops do not stop at the first hit: every
                                // intersected triangle is reported to SetMousePickedPositionIFN
                                // with its own distance.
                                var t_intersect = float.MaxValue;
                                var _interset_u_v = Hx.Geometry.Vector3.Zero;
                                var isIntersectionWithTriangle = MathHelper.IntersectTriangle(localStartPoint, direction, v0, v1, v2, ref _interset_u_v, ref t_intersect);
                                if (isIntersectionWithTriangle)
                                {
                                    // The hit point comes back in mesh-local space, so adding
                                    // worldPos returns it to Unity world space.
                                    var intersectPoint = new UnityEngine.Vector3(_interset_u_v.X, _interset_u_v.Y, _interset_u_v.Z) + worldPos;
                                    WorldCursor.SetMousePickedPositionIFN(intersectPoint, t_intersect);
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        // activateTerrain is always true, so RegenerateIFN is always requested after base
        // initialization.
        bool activateTerrain = true;
        if (activateTerrain) // Do we produce Terrain & water?
        {
            this.RegenerateIFN();
        }
    }

    protected override System.Collections.IEnumerator OnRegenerate()
    {
        if (this.generationDone)
        {
            yield return null;
        }

        Diagnostics.Assert(this.WorldViewTechnique != null);
        Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);

        var technique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        // Terrain content is created before edge prefabs. Both add to the patch bounds through
        // WorldPatch.AddBBox.
        this.CreateTerrainContent(technique);
        this.CreateEdgesOfTheWorldContentIFN(technique);

        this.generationDone = true;
        yield return null;
    }

    /// <summary>
    /// Transforms all eight corners of an axis-aligned box and widens minBBox and maxBBox to
    /// contain them. On the first call the range is seeded from the transformed center, so the zero
    /// initial values cannot leak into the result. Example: center 0, size 2, and a matrix scaling
    /// x by 3 give an x range of -3 to 3.
    /// </summary>
    private static void AddTransformedBounds(Matrix4x4 matrix, Bounds bounds, ref bool neverInitialized, ref UnityEngine.Vector3 minBBox, ref UnityEngine.Vector3 maxBBox)
    {
        if (neverInitialized)
        {
            minBBox = matrix.MultiplyPoint(bounds.center);
            maxBBox = minBBox;
            neverInitialized = false;
        }
        UnityEngine.Vector3 leftbottomcorner = bounds.center - 0.5f * bounds.size;
        for (int iz = 0; iz <= 1; ++iz)
            for (int iy = 0; iy <= 1; ++iy)
                for (int ix = 0; ix <= 1; ++ix)
                {
                    UnityEngine.Vector3 point = leftbottomcorner + new UnityEngine.Vector3(ix * bounds.size.x, iy * bounds.size.y, iz * bounds.size.z);
                    UnityEngine.Vector3 result = matrix.MultiplyPoint(point);
                    minBBox = UnityEngine.Vector3.Min(result, minBBox);
                    maxBBox = UnityEngine.Vector3.Max(result, maxBBox);
                }
    }

    private void CreateTerrainContent(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {

        var noTransitionMat = Resources.Load(noTransitionMatPath, typeof(Material)) as Material;
        var simpleTransitionMat = Resources.Load(simpleTransitionMatPath, typeof(Material)) as Material;
        var tripleTransitionMat = Resources.Load(tripleTransitionMatPath, typeof(Material)) as Material;
        var seaMat = Resources.Load(seaMatPath, typeof(Material)) as Material;
        var holeMat = Resources.Load(holeMatPath, typeof(Material)) as Material;
        var riverMat = Resources.Load(riverMatPath, typeof(Material)) as Material;
        var lavaRiverMat = Resources.Load(lavaRiverMatPath, typeof(Material)) as Material;
        var packIceMat = Resources.Load(packIceMatPath, typeof(Material)) as Material;

        // Indexed by submesh MaterialType. Types 0 to 1 use no-transition, 2 to 3 simple, 4 to 5
        // triple, 6 sea, 7 hole, 11 river, 12 to 13 simple, and 14 lava river. Slots 8 to 10 are
        // null here and are used by the line renderer. Pack ice is kept outside the table and
        // applied separately to sea submeshes.
        Material[] materialTypeToMaterial =
        {
            noTransitionMat,
            noTransitionMat,
            simpleTransitionMat,
            simpleTransitionMat,
            tripleTransitionMat,
            tripleTransitionMat,
            seaMat,
            holeMat,
            null,
            null,
            null,
            riverMat,
            simpleTransitionMat,
            simpleTransitionMat,
            lavaRiverMat
        };

        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.NoTransitionPlannarMaterialType] == noTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.NoTransitionCliffMaterialType] == noTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.SimpleTransitionPlannarMaterialType] == simpleTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.SimpleTransitionCliffMaterialType] == simpleTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.TripleTransitionPlannarMaterialType] == tripleTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.TripleTransitionCliffMaterialType] == tripleTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.SeaMaterialType] == seaMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.HoleMaterialType] == holeMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.RiverMaterialType] == riverMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.RiverBedMaterialType] == simpleTransitionMat);
        Diagnostics.Assert(materialTypeToMaterial[14] == lavaRiverMat);
        Diagnostics.Assert(packIceMat != null);


        var patchData = defaultWorldViewTechnique.GetSurfacePatchData(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
        foreach (var mesh in patchData.MeshList)
        {
            // Only terrain and water meshes become primitives here.
            if (mesh.MeshType != EncodingValues.MeshTypeTerrain &&  mesh.MeshType != EncodingValues.MeshTypeWater)
                continue;

            Material[] primitiveMaterials = new Material[mesh.SubMeshes.Length];
            var layerMask = (mesh.MeshType == EncodingValues.MeshTypeTerrain) ? PrimitiveLayerMask.Terrain : PrimitiveLayerMask.Water;
            Diagnostics.Assert(primitiveMaterials != null);
            for (var i = 0; i < mesh.SubMeshes.Length; ++i)
            {
                primitiveMaterials[i] = materialTypeToMaterial[mesh.SubMeshes[i].MaterialType];
                Diagnostics.Assert(primitiveMaterials[i] != null);
            }

            // Filtering out difference materials
            int nextPrimitiveMaterialIndex = 0;
            int[] oldMaterialIndexToPrimitiveMaterialIndex = new int[primitiveMaterials.Length];
            for (var i = 0; i < primitiveMaterials.Length; ++i)
            {
                oldMaterialIndexToPrimitiveMaterialIndex[i] = nextPrimitiveMaterialIndex;
                ++nextPrimitiveMaterialIndex;
                var mat = primitiveMaterials[i];

                for (var j = 0; j < i; ++j)
                {
                    if (primitiveMaterials[j] == mat)
                    {
                        oldMaterialIndexToPrimitiveMaterialIndex[i] = oldMaterialIndexToPrimitiveMaterialIndex[j];
                        --nextPrimitiveMaterialIndex;
                        break;
                    }
                }
            }

            // The compact material array and the remap are used only when at least one material
            // repeated. Otherwise the remap is set to null, so the helper receives no remapping
            // and each submesh keeps its own slot.
            if (nextPrimitiveMaterialIndex < primitiveMaterials.Length)
            {
                Material[] simplifiedmaterialList = new Material[nextPrimitiveMaterialIndex];
                for (var i = 0; i < primitiveMaterials.Length; ++i)
                {
                    int j = oldMaterialIndexToPrimitiveMaterialIndex[i];
                    Diagnostics.Assert(j <= i);
                    Diagnostics.Assert(j < simplifiedmaterialList.Length);
                    Diagnostics.Assert(simplifiedmaterialList[j] == null || simplifiedmaterialList[j] == primitiveMaterials[i]);
                    simplifiedmaterialList[oldMaterialIndexToPrimitiveMaterialIndex[i]] = primitiveMaterials[i];
                }
                primitiveMaterials = simplifiedmaterialList;
            }
            else
            {
                oldMaterialIndexToPrimitiveMaterialIndex = null;
            }

            var bbox_max = mesh.BBoxMax;
            var bbox_min = mesh.BBoxMin;
            // The box is stretched vertically so that it always spans y = -0.05. A flat mesh at
            // y=0 gets -0.05 to 0, and one whose minimum is 1.2 is stretched down to -0.05.
            const float meshOffsetY = -0.05f;
            bbox_max.Y = Math.Max(meshOffsetY, bbox_max.Y);
            bbox_min.Y = Math.Min(meshOffsetY, bbox_min.Y);

            // Only X and Z are shifted by the patch offsets, turning the mesh box into the patch's
            // local space before it is added to the patch bounds.
            var bbox_min_unity = new UnityEngine.Vector3(bbox_min.X - this.OffsetX, bbox_min.Y, bbox_min.Z - this.OffsetZ);
            var bbox_max_unity = new UnityEngine.Vector3(bbox_max.X - this.OffsetX, bbox_max.Y, bbox_max.Z - this.OffsetZ);
            {
                this.WorldPatch.AddBBox(bbox_min_unity, bbox_max_unity);
            }


            var primitive = new Primitive(layerMask, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(layerMask), false);
            HxUnityHelper.ApplyHxGeometryMeshDataToUnityMesh(primitive.PrimitiveMesh, mesh, oldMaterialIndexToPrimitiveMaterialIndex, this.OffsetX, this.OffsetZ, defaultWorldViewTechnique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId);
            primitive.PrimitiveMaterials = primitiveMaterials;
            // The bounds are set after the helper fills the mesh, so the Unity mesh uses the
            // padded box computed above.
            primitive.PrimitiveMesh.bounds = new Bounds((bbox_max_unity + bbox_min_unity) * 0.5f, bbox_max_unity - bbox_min_unity);
            // Shadow casting follows the mesh's option mask for each mesh.
            primitive.CastShadows = ((mesh.OptionMasks & EncodingValues.CastShadowOptionMask) != 0);
            this.AddPrimitive(primitive);

            // Pack ice primitive creation
            for(int i=0; i<mesh.SubMeshes.Length; ++i)
            {
                // For each sea submesh, a pack ice primitive reuses the same Unity mesh rather
                // than taking another from the pool. It draws only that submesh index with the
                // pack ice material, and it casts and receives shadows.
                if(mesh.SubMeshes[i].MaterialType == EncodingValues.SeaMaterialType)
                {
                    var packIcePrimitive = new Primitive(PrimitiveLayerMask.PackIce, primitive.PrimitiveMesh, true);
                    packIcePrimitive.SubMeshIndex = i;
                    packIcePrimitive.PrimitiveMaterial = packIceMat;
                    packIcePrimitive.CastShadows = true;
                    packIcePrimitive.ReceiveShadows = true;
                    this.AddPrimitive(packIcePrimitive);
                }
            }
        }
    }

    private void CreateEdgesOfTheWorldContentIFN(DefaultWorldViewTechnique defaultWorldViewTechnique)
    {
        var edgeOfTheWorldData = defaultWorldViewTechnique.HxTechniqueGraphicData.EdgeOfTheWorldDatas;
        // The patch is on the north edge when its first row plus its row count reaches the map
        // height. For example, UpperHexaRow 40 with 10 rows on a map of height 50 is north.
        var isNorth = (this.WorldPatch.UpperHexaRow + this.WorldPatch.RowHexaCount == defaultWorldViewTechnique.WorldController.WorldMapHeight);
        // Prefabs are scaled relative to a reference width of ten hexagons. A patch 20 hexagons
        // wide therefore gives northScaleFactor 2, and scale compares the row extent (rows ×
        // hexagon side) with the same reference.
        float colWidth = 10f * Cyrotor.Unity.Math.Hexagon.One.Width;
        float patchColWidth = this.WorldPatch.ColumnHexaCount * Cyrotor.Unity.Math.Hexagon.One.Width;
        float patchRowWidth = this.WorldPatch.RowHexaCount * Cyrotor.Unity.Math.Hexagon.One.Side;
        float northScaleFactor = patchColWidth / colWidth;
        float scale = patchRowWidth / colWidth;
        DecorationPrefabData prefabData;
        if (isNorth)
        {
            prefabData = edgeOfTheWorldData.GetNorthPrefabData(this.WorldPatch.ColumnIndex);
            // The north prefab sits at the far row edge of the patch and is rotated 180 degrees
            // about Y.
            SpawnPrefab(defaultWorldViewTechnique, prefabData, new UnityEngine.Vector3(0, 0, patchRowWidth), Quaternion.Euler(new UnityEngine.Vector3(0.0f, 180.0f, 0.0f)), northScaleFactor);
        }

        var isCyclicWorld = defaultWorldViewTechnique.WorldController.World.WorldParameters.IsCyclicWorld;
        // West and east borders get prefabs only in non-cyclic worlds. West applies when the patch
        // starts at column 0, and east when its last column reaches the map width. Patches that
        // are also north get extra corner prefabs from the neighbouring column and row entries.
        if (!isCyclicWorld)
        {
            if (this.WorldPatch.UpperHexaColumn == 0)
            {
                prefabData = edgeOfTheWorldData.GetEastWestPrefabData(this.WorldPatch.RowIndex);
                SpawnPrefab(defaultWorldViewTechnique, prefabData, UnityEngine.Vector3.zero, Quaternion.Euler(new UnityEngine.Vector3(0.0f, 90.0f, 0.0f)), scale);
                if (isNorth)
                {
                    var prefabDataNW = edgeOfTheWorldData.GetNorthPrefabData(this.WorldPatch.ColumnIndex - 1);
                    SpawnPrefab(defaultWorldViewTechnique, prefabDataNW, new UnityEngine.Vector3(-patchColWidth, 0, patchRowWidth), Quaternion.Euler(new UnityEngine.Vector3(0.0f, 180.0f, 0.0f)), northScaleFactor);

                    var prefabDataWN = edgeOfTheWorldData.GetEastWestPrefabData(this.WorldPatch.RowIndex + 1);
                    SpawnPrefab(defaultWorldViewTechnique, prefabDataWN, new UnityEngine.Vector3(0, 0, patchRowWidth), Quaternion.Euler(new UnityEngine.Vector3(0.0f, 90.0f, 0.0f)), scale);
                }
            }

            if (this.WorldPatch.UpperHexaColumn + this.WorldPatch.ColumnHexaCount == defaultWorldViewTechnique.WorldController.WorldMapWidth)
            {
                // East prefabs are looked up with the negated row index, and with -RowIndex-1 for
                // the north corner, while west uses RowIndex and RowIndex+1.
                var prefabDataEst = edgeOfTheWorldData.GetEastWestPrefabData(-this.WorldPatch.RowIndex);
                SpawnPrefab(defaultWorldViewTechnique, prefabDataEst, new UnityEngine.Vector3(patchColWidth, 0, patchRowWidth), Quaternion.Euler(new UnityEngine.Vector3(0.0f, -90.0f, 0.0f)), scale);

                if (isNorth)
                {
                    var prefabDataNE = edgeOfTheWorldData.GetNorthPrefabData(this.WorldPatch.ColumnIndex + 1);
                    SpawnPrefab(defaultWorldViewTechnique, prefabDataNE, new UnityEngine.Vector3(patchColWidth, 0, patchRowWidth), Quaternion.Euler(new UnityEngine.Vector3(0.0f, 180.0f, 0.0f)), northScaleFactor);

                    var prefabDataEN = edgeOfTheWorldData.GetEastWestPrefabData(-this.WorldPatch.RowIndex-1);
                    SpawnPrefab(defaultWorldViewTechnique, prefabDataEN, new UnityEngine.Vector3(patchColWidth, 0, patchRowWidth*2), Quaternion.Euler(new UnityEngine.Vector3(0.0f, -90.0f, 0.0f)), scale);
                }
            }
        }
    }

    private void SpawnPrefab(DefaultWorldViewTechnique defaultWorldViewTechnique, DecorationPrefabData prefabData, UnityEngine.Vector3 offsetFromPatch2D, Quaternion orientation, float scale)
    {
        var localMatrix = prefabData.RootGameObjectMatrix;
        var offsetFromWorld = new UnityEngine.Vector3(OffsetX, 0f, OffsetZ);
        // Places the prefab at the patch offset plus the world offset, with the given orientation,
        // scaling X only. The prefab's own root matrix is then applied under it to position the
        // instances.
        var matrix = Matrix4x4.TRS(offsetFromPatch2D + offsetFromWorld, orientation, new UnityEngine.Vector3(scale, 1, 1));
        var matrixNode2World = matrix * localMatrix;

        bool neverInitialized = true;
        UnityEngine.Vector3 p_minBBoxWorldSpace = UnityEngine.Vector3.zero;
        UnityEngine.Vector3 p_maxBBoxWorldSpace = UnityEngine.Vector3.zero;
        // The prefab box is transformed by matrix alone, starting uninitialized, so the result is
        // just this prefab's world-space box.
        AddTransformedBounds(matrix, prefabData.BBox, ref neverInitialized, ref p_minBBoxWorldSpace, ref p_maxBBoxWorldSpace);

        // Subtracting the world offset brings the box back into the patch's local space, the same
        // space used by CreateTerrainContent.
        var patchBBoxWorldSpaceMin =  p_minBBoxWorldSpace - offsetFromWorld;
        var patchBBoxWorldSpaceMax =  p_maxBBoxWorldSpace - offsetFromWorld;
        {
            var prefabBBox = this.WorldPatch.LocalBounds;
            UnityEngine.Vector3 minBBox = prefabBBox.center;
            // The box's lower Y is raised to at least the current bottom of the patch bounds. With
            // patch bounds centered at y 0 and of height 2, a prefab minimum of -5 becomes -1.
            patchBBoxWorldSpaceMin.y = Math.Max(minBBox.y - ((this.WorldPatch.LocalBounds.size.y) * 0.5f), patchBBoxWorldSpaceMin.y);
            this.WorldPatch.AddBBox(patchBBoxWorldSpaceMin, patchBBoxWorldSpaceMax);
        }

        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            // Instances go into a shared block from the technique's holders. The block is closed,
            // sorted and registered even when the prefab has no instancing infos.
            var instanciedMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, 536870912ul, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
            {
                for (int i = 0; i < prefabData.InstancingMeshInfos.Length; ++i)
                {
                    var currentInstanceInMeshInfo = prefabData.InstancingMeshInfos[i];
                    var position = matrixNode2World.MultiplyPoint(currentInstanceInMeshInfo.Position);
                    var vectorForward = matrixNode2World.MultiplyVector(currentInstanceInMeshInfo.Direction2D);
                    // The instance scale travels as the Y component of (1, Scale, 1) through the
                    // matrix, and only that Y is kept. The forward vector is reduced to its X and
                    // Z components.
                    var vectorScale = matrixNode2World.MultiplyVector(new UnityEngine.Vector3(1, currentInstanceInMeshInfo.Scale, 1));
                    InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, instanciedMeshBlock, position, new UnityEngine.Vector2(vectorForward.x, vectorForward.z), vectorScale.y, currentInstanceInMeshInfo.MeshIndex);
                }
            }
            instanciedMeshBlock.CloseAndSort();
            this.AddInstanciedMeshBlock(instanciedMeshBlock, true);
        }
        else
        {
            // When instancing is disabled, a game object is instantiated instead and parented to
            // the patch root with the local offset and rotation. It is registered on the
            // EdgesOfTheWorld layer.
            GameObject edgeObject = UnityEngine.Object.Instantiate(prefabData.GameObject);
            edgeObject.transform.parent = WorldPatch.RootedTransform;
            edgeObject.transform.localPosition = offsetFromPatch2D;
            edgeObject.transform.localRotation = orientation;
            AddGameObject(-1, -1, edgeObject, true, PrimitiveLayerMask.EdgesOfTheWorld);
        }
    }
}
