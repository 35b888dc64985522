/*
 * Places one decoration prefab at a patch-relative offset. When instancing is on in the graphics
 * settings, its meshes and icons are added as instances to two mesh blocks, and any mesh-less part
 * is spawned as a real GameObject. When instancing is off, the whole prefab is instantiated as a
 * GameObject instead. The instance transform is the prefab's root matrix followed by a translation
 * to the offset plus the patch's x/z position. Each instance then gets the terrain altitude at its
 * x/z added to its height. The two blocks are passed by ref and created on first use, so one pair
 * can be shared across many calls.
 */
using Cyrotor;
using UnityEngine;

public static class InstancingHelper
{
    /// <summary>
    /// Does nothing for an empty prefab, and in that case neither block is created. The layer masks
    /// choose which mesh blocks the instances land in. worldRow, worldColumn and clearable are only
    /// forwarded to AddGameObject.
    /// </summary>
    public static void SpawnOnePrefab(PatchRenderer patchRenderer, DefaultWorldViewTechnique defaultWorldViewTechnique, DecorationPrefabData prefabData, Vector3 offset, int worldRow, int worldColumn, DefaultBatchedPrimitivePatchRenderer.AcceptObjectDelegate acceptObjectDelegate, PrimitiveLayerMask meshLayerMask, ref InstanciedMeshBlock meshBlock, PrimitiveLayerMask iconMeshBlockLayerMask, ref InstanciedMeshBlock iconMeshBlock, bool clearable, byte customData0 = 0, byte customData1 = 0)
    {
        if (!prefabData.NotEmpty)
        {
            return;
        }

        // Handle decoration prefabs.
        Matrix4x4 globalTransform = prefabData.RootGameObjectMatrix;
        // The patch's world offset has zero height so that altitude can be sampled separately for
        // each instance later on.
        Vector3 patchAbsoluteWorldPosition2D = new Vector3(patchRenderer.OffsetX, 0f, patchRenderer.OffsetZ);
        Matrix4x4 transposeMatrix = Matrix4x4.TRS(offset + patchAbsoluteWorldPosition2D, Quaternion.identity, Vector3.one);
        // The translation is applied after the prefab's root matrix. For example, with an identity
        // root, an offset of (1,0,2) and a patch at (100,0,50), a point at the prefab origin maps
        // to (101,0,52) before altitude is added.
        globalTransform = transposeMatrix * globalTransform;

        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            // Each block is created lazily with its own per-instance layout, one for meshes and
            // one for icons. Because the parameter is by ref, the new block goes back to the
            // caller and is reused on the next call.
            if (meshBlock == null)
            {
                meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(/*visibility index*/0, (ulong)meshLayerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            }

            if (iconMeshBlock == null)
            {
                iconMeshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(/*visibility index*/0, (ulong)iconMeshBlockLayerMask, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
            }

            Diagnostics.Assert(meshBlock != null);
            Diagnostics.Assert(iconMeshBlock != null);

            AddMeshFromMeshFilterInInstanciedMeshBlock(patchRenderer, defaultWorldViewTechnique, meshBlock, prefabData, globalTransform);
            AddIconInInstanciedMeshBlock(patchRenderer, defaultWorldViewTechnique, iconMeshBlock, prefabData, globalTransform, customData0, customData1);

            // Parts that have no mesh cannot be instanced, so they still need a real GameObject
            // even on the instanced path.
            if (prefabData.GameObjectWithoutMesh != null)
            {
                GameObject go = Object.Instantiate(prefabData.GameObjectWithoutMesh);
                go.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                go.transform.position = Vector3.zero;
                go.transform.localPosition = offset;
                go.transform.localScale = Vector3.one;
                // Every spawned object faces +X.
                go.transform.forward = new Vector3(1f, 0f, 0f);
                patchRenderer.AddGameObject(worldRow, worldColumn, go, clearable, meshLayerMask);
            }
        }
        else
        {
            if (prefabData.NotEmpty)
            {
                Vector3 globalPosition = patchRenderer.WorldPatch.RootedTransform.localToWorldMatrix.MultiplyPoint(offset);
                float ralativeAlti = patchRenderer.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(globalPosition.x, 0f, globalPosition.z));
                globalPosition.y += ralativeAlti;

                // Without instancing, the complete prefab GameObject is instantiated in place of
                // the instance data.
                GameObject go = Object.Instantiate(prefabData.GameObject);
                go.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                go.transform.position = Vector3.zero;
                // The terrain altitude is added on top of offset, matching the instanced path.
                go.transform.localPosition = offset + new Vector3(0f, ralativeAlti, 0f);
                go.transform.localScale = Vector3.one;
                go.transform.forward = new Vector3(1f, 0f, 0f);
                patchRenderer.AddGameObject(worldRow, worldColumn, go, clearable, meshLayerMask);
            }
        }
    }

    /// <summary>
    /// Adds one instance per entry in InstancingMeshInfos to meshBlock. An array that is null or
    /// empty adds nothing.
    /// </summary>
    private static void AddMeshFromMeshFilterInInstanciedMeshBlock(PatchRenderer patchRenderer, DefaultWorldViewTechnique defaultWorldViewTechnique, InstanciedMeshBlock meshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform)
    {
        Diagnostics.Assert(meshBlock != null);

        if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
        {
            for (int index = 0; index < prefabData.InstancingMeshInfos.Length; ++index)
            {
                DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = prefabData.InstancingMeshInfos[index];

                Vector3 globalPosition = globalTransform.MultiplyPoint(instancingMeshInfo.Position);
                float ralativeAlti = patchRenderer.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(globalPosition.x, 0f, globalPosition.z));
                // Altitude is added rather than assigned, so any height the prefab gives the mesh
                // stays above the terrain.
                globalPosition.y += ralativeAlti;

                // MultiplyVector ignores translation, so only the rotation and scale of
                // globalTransform turn the direction. Only its x and z are kept.
                Vector3 globalDir2D = globalTransform.MultiplyVector(instancingMeshInfo.Direction2D);

                // The vertical scale is found by transforming (1, Scale, 1) and reading back y.
                // With an identity root and Scale 2, the instance scale is 2.
                Vector3 globalScale = globalTransform.MultiplyVector(new Vector3(1f, instancingMeshInfo.Scale, 1f));
                InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, globalPosition, new Vector2(globalDir2D.x, globalDir2D.z), globalScale.y, instancingMeshInfo.MeshIndex);
            }
        }
    }

    /// <summary>
    /// Adds one icon instance per entry in InstancingIconInfos, using the same placement as the
    /// meshes. customData0 and customData1 are copied into every icon.
    /// </summary>
    private static void AddIconInInstanciedMeshBlock(PatchRenderer patchRenderer, DefaultWorldViewTechnique defaultWorldViewTechnique, InstanciedMeshBlock iconMeshBlock, DecorationPrefabData prefabData, Matrix4x4 globalTransform, byte customData0, byte customData1)
    {
        Diagnostics.Assert(iconMeshBlock != null);

        if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
        {
            // Icons ignore the prefab's rotation and all face +X.
            Vector2 globalDir2D = Vector2.right;
            for (int index = 0; index < prefabData.InstancingIconInfos.Length; ++index)
            {
                DecorationPrefabData.InstancingIconInfo instancingIconInfo = prefabData.InstancingIconInfos[index];

                Vector3 globalPosition = globalTransform.MultiplyPoint(instancingIconInfo.Position);
                float ralativeAlti = patchRenderer.GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(new Vector3(globalPosition.x, 0f, globalPosition.z));
                globalPosition.y += ralativeAlti;

                InstanciedMeshHelpers.AddIconInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, iconMeshBlock, globalPosition, globalDir2D, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex, customData0, customData1);
            }
        }
    }
}
