/*
 * Builds the region, level and river line primitives for one world patch from its surface patch
 * data. Each submesh's material type indexes a lookup table of line materials. A mesh is drawn
 * only when it is one of the three line types and every one of its submeshes maps to a loaded
 * material; otherwise the whole mesh is skipped. Region names are added once the line primitives
 * are in, and the regeneration coroutine finishes all of its work before its single yield.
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


public class HxRegionPatchRenderer : AbstractRegionPatchRenderer
{
    public HxRegionPatchRenderer()
        : base(3072u)
    {
    }

    /// <summary>
    /// These resource paths are loaded with Resources.Load on every regeneration, not cached in
    /// fields.
    /// </summary>
    private static string regionLineMatPath = "Materials/Environment/Terrain/Hx/RegionLineMat";
    private static string levelLineMatPath = "Materials/Environment/Terrain/Hx/LevelLineMat";
    private static string riverLineMatPath = "Materials/Environment/Terrain/Hx/RiverLineMat";

    public override void Clear()
    {
        base.Clear();
    }

    protected override System.Collections.IEnumerator OnRegenerate()
    {
        Diagnostics.Assert(this.WorldViewTechnique != null);
        Diagnostics.Assert(this.WorldViewTechnique.WorldController != null);

        var technique = this.WorldViewTechnique as DefaultWorldViewTechnique;
        var patchData = technique.GetSurfacePatchData(this.WorldPatch.RowIndex, this.WorldPatch.ColumnIndex);
        Diagnostics.Assert(patchData != null);

        var regionLineMat = Resources.Load(regionLineMatPath, typeof(Material)) as Material;
        var levelLineMat = Resources.Load(levelLineMatPath, typeof(Material)) as Material;
        var riverLineMat = Resources.Load(riverLineMatPath, typeof(Material)) as Material;

        // Indexed by submesh MaterialType. Slots 0 to 7 are null, so only types 8, 9 and 10 can be
        // drawn here. The asserts below tie the EncodingValues constants to these positions, so
        // the table and those constants must change together.
        Material[] materialTypeToMaterial =
        {
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            regionLineMat,
            levelLineMat,
            riverLineMat,
        };
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.RegionLineMaterialType] == regionLineMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.LevelLineMaterialType] == levelLineMat);
        Diagnostics.Assert(materialTypeToMaterial[EncodingValues.RiverLineMaterialType] == riverLineMat);

        foreach (var mesh in patchData.MeshList)
        {
            // Terrain, water and any other mesh types are left to other renderers.
            if (mesh.MeshType != EncodingValues.MeshTypeRegionLine && mesh.MeshType != EncodingValues.MeshTypeLevelLine && mesh.MeshType != EncodingValues.MeshTypeRiverLine)
                continue;

            var doNotDraw = false;
            // A mesh is dropped as a whole if any submesh type is out of range or maps to null.
            // For example, type 11 is not below the table length of 11, and type 3 maps to null;
            // either one skips the mesh, so no mesh is ever drawn partially.
            for (var i = 0; i < mesh.SubMeshes.Length; ++i)
            {
                if (mesh.SubMeshes[i].MaterialType >= materialTypeToMaterial.Length || materialTypeToMaterial[mesh.SubMeshes[i].MaterialType] == null)
                {
                    doNotDraw = true;
                    break;
                }
            }

            if (doNotDraw)
                continue;

            // RegionLine is the default and is overwritten for level or river meshes. The mask
            // chooses both the primitive layer and the pooled mesh.
            var layerMask = PrimitiveLayerMask.RegionLine;
            if (mesh.MeshType == EncodingValues.MeshTypeLevelLine)
            {
                layerMask = PrimitiveLayerMask.LevelLine;
            }
            if (mesh.MeshType == EncodingValues.MeshTypeRiverLine)
            {
                layerMask = PrimitiveLayerMask.RiverLine;
            }
            var primitive = new Primitive(layerMask, UnityGraphicObjectPool.Singleton.GetOrCreateMesh(layerMask), false);
            // Null is passed for the material index remap, which matches the
            // one-material-per-submesh array built below. Vertices are placed using the patch's
            // OffsetX and OffsetZ.
            HxUnityHelper.ApplyHxGeometryMeshDataToUnityMesh(primitive.PrimitiveMesh, mesh, null, this.OffsetX, this.OffsetZ, technique.HxTechniqueGraphicData.TerrainIdInGeometryToTerrainMappingId);

            var primitiveMaterials = new Material[mesh.SubMeshes.Length];
            // Line overlays neither cast nor receive shadows.
            primitive.CastShadows = false;
            primitive.ReceiveShadows = false;

            for (var i = 0; i < mesh.SubMeshes.Length; ++i)
            {
                // Every lookup here is in range and non-null, because the check above already
                // skipped any mesh that would fail it.
                primitiveMaterials[i] = materialTypeToMaterial[mesh.SubMeshes[i].MaterialType];
                Diagnostics.Assert(primitiveMaterials[i] != null);
            }
            primitive.PrimitiveMaterials = primitiveMaterials;

            this.AddPrimitive(primitive);
        }

        // Runs after every line primitive has been added, even when the patch had no line meshes.
        this.AddRegionNamesIFN(technique);

        // All of the work above runs synchronously when the coroutine first advances; the single
        // yield only ends it.
        yield return null;
    }
}
