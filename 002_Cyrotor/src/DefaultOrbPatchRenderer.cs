/*
 * Keeps the orb visuals of one world patch in step with the orbs map without rebuilding all of
 * them on each regeneration. Each occupied cell owns a OneOrb holding its own instanced blocks and
 * GameObjects, and the list of these is ordered by row, then column. OnRegenerate merges the
 * current scan into that list: it creates entries for new cells, rebuilds only those whose prefab
 * changed, and clears with a fade-out and a harvest effect those whose orb is gone. It also
 * records the orb service's modification dates, which OverrideDirtyFlag compares against to force
 * a regeneration when this patch's orbs change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Graphics;
using Cyrotor.Graphics.Rendering;
using Cyrotor.Graphics.Map;
using Cyrotor.Graphics.World;
using Cyrotor.Graphics.Technique;
using Cyrotor.Graphics.Simulation;

using Cyrotor.Graphics.Profiling;
using Cyrotor.Graphics.Diagnostics;

using Cyrotor.Utilities.Maps;
using Cyrotor.Graphics.Animations;
using Cyrotor.Graphics.Game;
using Cyrotor.Graphics.Presentation;

public class DefaultOrbPatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    #region Orb internal class

    /// <summary>
    /// Owns the visuals of one orb cell: a hidden content for meshes and GameObjects, a separate
    /// one for icons, and at most one harvest effect object. empty is true whenever nothing is
    /// shown, and prefabDataIndex is -1 while no prefab has been applied.
    /// </summary>
    private class OneOrb
    {
        /// <summary>
        /// Durations handed to the content's GOT effect, the fade-in by Show and the fade-out by
        /// Clear.
        /// </summary>
        public static readonly float GOTFadeInAnimationTime = 1.2f;
        public static readonly float GOTFadeOutAnimationTime = 0.5f;

        private int globalRow;
        private int globalCol;
        private PatchRenderer patchRenderer;
        /// <summary>
        /// Set only in the constructor. Its y is the altitude, which is never recomputed for this
        /// orb.
        /// </summary>
        private Vector3 offsetFromPatch3D;

        private GameObject gameObjectNoInstancingMode;
        private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent;
        private WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContentIcon;
        private GameObject fxGameObject;
        private int prefabDataIndex = -1;
        private bool empty = true;

        /// <summary>
        /// Both contents start hidden and become visible only through Show, after Update has filled
        /// them.
        /// </summary>
        public OneOrb(int globalRow, int globalCol, PatchRenderer patchRenderer, Vector3 offsetFromPatch3D)
        {
            Diagnostics.Assert(patchRenderer != null);
            this.globalRow = globalRow;
            this.globalCol = globalCol;
            this.patchRenderer = patchRenderer;
            this.offsetFromPatch3D = offsetFromPatch3D;

            worldEntityHelperContent = new WorldEntityHelper.WorldEntityHelperContent();
            worldEntityHelperContent.SetVisible(false);

            worldEntityHelperContentIcon = new WorldEntityHelper.WorldEntityHelperContent();
            worldEntityHelperContentIcon.SetVisible(false);
        }

        public int GlobalRow { get { return globalRow; } }
        public int GlobalCol { get { return globalCol; } }
        public int PrefabDataIndex { get { return prefabDataIndex; } }
        public float Altitude { get { return offsetFromPatch3D.y; } }
        public bool Empty { get { return empty; } }
        public Vector3 OffsetFromPatch3D { get { return offsetFromPatch3D; } }

        /// <summary>
        /// Clearing an empty orb does nothing, so it spawns no effect. Otherwise the optional
        /// fade-out runs on the main content, the effect is spawned at the orb's offset, both
        /// contents are cleared, and the orb returns to empty with index -1.
        /// </summary>
        public void Clear(bool launchGOTAnimation, GameObject fxPrefab)
        {
            if (!empty)
            {
                if (launchGOTAnimation)
                {
                    worldEntityHelperContent.LaunchAnimationGOTEffectIFN(GOTFadeOutAnimationTime, true, Altitude);
                }

                if (fxPrefab != null)
                {
                    AddFxIFN(patchRenderer, fxPrefab, globalRow, globalCol, offsetFromPatch3D, PrimitiveLayerMask.Orb);
                }

                worldEntityHelperContent.Clear();
                worldEntityHelperContentIcon.Clear();
                prefabDataIndex = -1;                
                empty = true;
            }
        }

        /// <summary>
        /// Only the main content is given the fade-in effect.
        /// </summary>
        public void Show(bool launchGOTAnimation)
        {
            worldEntityHelperContent.Show();
            worldEntityHelperContentIcon.Show();
            if (launchGOTAnimation)
            {
                worldEntityHelperContent.LaunchAnimationGOTEffectIFN(GOTFadeInAnimationTime, false, Altitude);
            }
        }

        /// <summary>
        /// Replaces what the orb shows with the given prefab; a shown orb is first cleared with a
        /// fade-out but no effect. The new index is recorded even when the prefab data is empty.
        /// The orb then stays Empty, but the caller's index comparison will not call Update again
        /// for that same index.
        /// </summary>
        public void Update(
            DecorationPrefabData prefabData, int prefabDataIndex,
            InstanciedMeshHolders instanciedMeshHolders,
            Matrix4x4 globalTransform)
        {
            // Callers must update only when the index changes, which OnRegenerate checks
            // beforehand.
            Diagnostics.Assert(prefabDataIndex != this.prefabDataIndex);
            Diagnostics.Assert(patchRenderer != null);
            if (!empty)
            {
                Clear(true, null);
            }

            if (prefabData.NotEmpty)
            {
                worldEntityHelperContent.SetPatchRenderer(patchRenderer);
                worldEntityHelperContentIcon.SetPatchRenderer(patchRenderer);

                // Same instancing choice as the patch-wide renderers, but every block and object
                // is held by this orb's contents so this orb can be removed on its own.
                if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
                {
                    // Add one instance for each submesh with the prefabMeshIndex
                    AddMeshFromMeshFilterInInstanciedMeshBlock(instanciedMeshHolders,
                        worldEntityHelperContent, prefabData, globalTransform);

                    AddIconInInstanciedMeshBlock(instanciedMeshHolders,
                        worldEntityHelperContentIcon, prefabData, globalTransform);

                    // Add separate game objects without mesh
                    AddGameObjectWithoutMeshIFN(patchRenderer, worldEntityHelperContent,
                        globalRow, globalCol,
                        prefabData, offsetFromPatch3D,
                        PrimitiveLayerMask.Orb);
                }
                else
                {
                    gameObjectNoInstancingMode = GameObject.Instantiate(prefabData.GameObject);
                    // Parenting before setting localPosition keeps the offset relative to the
                    // patch root. The object is then registered with the main content on the Orb
                    // layer.
                    gameObjectNoInstancingMode.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                    gameObjectNoInstancingMode.transform.localPosition = offsetFromPatch3D;

                    worldEntityHelperContent.AddGameObject(
                        globalRow, globalCol, gameObjectNoInstancingMode, PrimitiveLayerMask.Orb, patchRenderer);
                }

                // Blocks are closed only after all of this orb's instances are added. The main
                // content's blocks are asserted to be still open; the icon content's blocks are
                // closed without that check.
                if (worldEntityHelperContent.InstanciedMeshBlock3 != null)
                {
                    Diagnostics.Assert(worldEntityHelperContent.InstanciedMeshBlock3.Closed == false);
                    worldEntityHelperContent.InstanciedMeshBlock3.CloseAndBuildPerTypeIndice();
                }

                if (worldEntityHelperContent.InstanciedMeshBlock4 != null)
                {
                    Diagnostics.Assert(worldEntityHelperContent.InstanciedMeshBlock4.Closed == false);
                    worldEntityHelperContent.InstanciedMeshBlock4.CloseAndBuildPerTypeIndice();
                }

                if (worldEntityHelperContentIcon.InstanciedMeshBlock3 != null)
                {
                    worldEntityHelperContentIcon.InstanciedMeshBlock3.CloseAndBuildPerTypeIndice();
                }

                if (worldEntityHelperContentIcon.InstanciedMeshBlock4 != null)
                {
                    worldEntityHelperContentIcon.InstanciedMeshBlock4.CloseAndBuildPerTypeIndice();
                }

                empty = false;
                Show(true);
            }

            this.prefabDataIndex = prefabDataIndex;
        }

        /// <summary>
        /// Same instance math as the anomaly renderer's helper, but the block comes from this orb's
        /// content on the Orb layer. It stays open, as the asserts check, until Update closes it.
        /// </summary>
        private void AddMeshFromMeshFilterInInstanciedMeshBlock(InstanciedMeshHolders instanciedMeshHolders,
            WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent,
            DecorationPrefabData prefabData, Matrix4x4 globalTransform)
        {
            if (prefabData.InstancingMeshInfos != null && prefabData.InstancingMeshInfos.Length > 0)
            {
                var instanciedMeshBlock = worldEntityHelperContent.GetOrCreateInstanciedMeshBlock(
                    instanciedMeshHolders, PrimitiveLayerMask.Orb, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
                Diagnostics.Assert(instanciedMeshBlock.Closed == false);

                for (int index = 0; index < prefabData.InstancingMeshInfos.Length; ++index)
                {
                    var info = prefabData.InstancingMeshInfos[index];

                    Vector3 instanciedPosition = globalTransform.MultiplyPoint(info.Position);

                    {
                        #region Vector2 rotation

                        Vector3 instanciedOrientation = globalTransform.MultiplyVector(info.Direction2D);

                        #endregion

                        #region Use scale (y)

                        Vector3 scale3d = globalTransform.MultiplyVector(new Vector3(1f, info.Scale, 1f));

                        #endregion

                        InstanciedMeshHelpers.AddInstance(
                            instanciedMeshHolders, instanciedMeshBlock,
                            instanciedPosition, new Vector2(instanciedOrientation.x, instanciedOrientation.z), scale3d.y, info.MeshIndex);
                    }
                }
                Diagnostics.Assert(instanciedMeshBlock.Closed == false);
            }
        }

        /// <summary>
        /// Icons go into a block of the icon content, requested on the Icons layer, all with the
        /// fixed orientation Vector2.right.
        /// </summary>
        private void AddIconInInstanciedMeshBlock(InstanciedMeshHolders instanciedMeshHolders,
            WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent,
            DecorationPrefabData prefabData, Matrix4x4 globalTransform)
        {
            if (prefabData.InstancingIconInfos != null && prefabData.InstancingIconInfos.Length > 0)
            {
                var iconMeshBlock = worldEntityHelperContent
                    .GetOrCreateInstanciedMeshBlock(instanciedMeshHolders, PrimitiveLayerMask.Icons, InstanciedMeshHelpers.PositionTexCoordWorldScaleTextureScalePixelsPerInstance);
                Diagnostics.Assert(!iconMeshBlock.Closed);

                Vector2 instanciedOrientation = Vector2.right;

                for (int index = 0; index < prefabData.InstancingIconInfos.Length; ++index)
                {
                    var info = prefabData.InstancingIconInfos[index];

                    Vector3 instanciedPosition = globalTransform.MultiplyPoint(info.Position);

                    InstanciedMeshHelpers.AddIconInstance(instanciedMeshHolders, iconMeshBlock,
                        instanciedPosition, instanciedOrientation, info.TexCoord, info.WorldScale, info.TextureScale, info.MeshIndex, 0, 0);
                }

                Diagnostics.Assert(!iconMeshBlock.Closed);
            }
        }

        /// <summary>
        /// Places the prefab's non-mesh part under the patch root at the orb's offset and registers
        /// it with the given content on the Orb layer.
        /// </summary>
        private void AddGameObjectWithoutMeshIFN(PatchRenderer patchRenderer, WorldEntityHelper.WorldEntityHelperContent worldEntityHelperContent,
            int globalRow, int globalCol,
            DecorationPrefabData prefabData,
            Vector3 offsetFromPatch3D, PrimitiveLayerMask layerMask)
        {
            if (prefabData.GameObjectWithoutMesh)
            {
                GameObject gameObjectWithoutMesh = GameObject.Instantiate(prefabData.GameObjectWithoutMesh);

                gameObjectWithoutMesh.transform.parent = patchRenderer.WorldPatch.RootedTransform;

                gameObjectWithoutMesh.transform.localPosition = offsetFromPatch3D;
                worldEntityHelperContent.AddGameObject(
                    globalRow, globalCol, gameObjectWithoutMesh, PrimitiveLayerMask.Orb, patchRenderer);
            }
        }

        /// <summary>
        /// Keeps at most one effect object per orb: any previous one is unregistered from the patch
        /// renderer and destroyed immediately before the new one is made. The effect is registered
        /// with the patch renderer itself, not with a content. Within this class, only a later
        /// AddFxIFN on the same orb removes it.
        /// </summary>
        private void AddFxIFN(PatchRenderer patchRenderer, GameObject fxPrefab,
            int globalRow, int globalCol,
            Vector3 offsetFromPatch3D, PrimitiveLayerMask layerMask)
        {
            if (fxGameObject != null)
            {
                this.patchRenderer.RemoveGameObject(fxGameObject, false);
                Object.DestroyImmediate(fxGameObject);
                fxGameObject = null;
            }

            if (fxPrefab != null)
            {
                fxGameObject = GameObject.Instantiate(fxPrefab);
                fxGameObject.transform.parent = patchRenderer.WorldPatch.RootedTransform;
                fxGameObject.transform.localPosition = offsetFromPatch3D;
                
                this.patchRenderer.AddGameObject(globalRow, globalCol, fxGameObject, false, layerMask);
            }
        }
    }

    #endregion

    /// <summary>
    /// Looked up once in Initialize and may be null, in which case orbAvailable is false.
    /// </summary>
    IOrbRendererService               orbRendererService;
    /// <summary>
    /// This field and the next hold the service's overall and per-patch modification dates as read
    /// at the start of the last regeneration.
    /// </summary>
    int                     orbRendererServiceGlobalDateChange;
    int                     perPatchOrbRendererServiceGlobalDateChange;
    /// <summary>
    /// Patch indices cached by Initialize for the per-patch date query.
    /// </summary>
    int                     patchRowIndex;
    int                     patchColumnIndex;
    /// <summary>
    /// False when the service is missing or reports no orbs. Both the dirty override and the whole
    /// orb pass are then skipped.
    /// </summary>
    bool                    orbAvailable;

    /// <summary>
    /// Ordered by global row, then column. Entries that become empty are reused in place rather
    /// than removed; only Clear empties the list.
    /// </summary>
    List<OneOrb> orbs = new List<OneOrb>();
    
    public DefaultOrbPatchRenderer()
        : base(34359738368ul)
    {
        combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Orb;
    }

    /// <summary>
    /// Forces the patch dirty only when orbs exist, the patch is explored, and both dates differ
    /// from those recorded at the last regeneration. The overall date is compared first, so the
    /// per-patch query runs only after some change. Example: recorded 5 and 3, and the service now
    /// reports 6 overall but 3 for this patch, so the base decides; with 4 for this patch, it
    /// returns true.
    /// </summary>
    public override bool OverrideDirtyFlag(bool parPatchExplored, bool patchExplorationChanged, bool patchVisibilityChanged, bool patchTerrainTypeChanged)
    {
        if (orbAvailable)
        {
            if (parPatchExplored && orbRendererService != null)
            {
                var overallModificationDate = orbRendererService.OverallModificationDate;
                if (overallModificationDate != orbRendererServiceGlobalDateChange)
                {
                    var perPatchModificationDate = orbRendererService.PerPatchModificationDate(patchRowIndex, patchColumnIndex);
                    if (perPatchModificationDate != perPatchOrbRendererServiceGlobalDateChange)
                    {
                        return true;
                    }
                }
            }
        }

        return base.OverrideDirtyFlag(parPatchExplored, patchExplorationChanged, patchVisibilityChanged, patchTerrainTypeChanged);
    }

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        orbRendererService = technique.Services.GetService<IOrbRendererService>();
        if(orbRendererService == null)
        {
            // A missing service is only logged. orbAvailable then stays false and this renderer
            // draws no orbs.
            Diagnostics.LogError("In {0}, Unable to find service {1}", typeof(DefaultOrbPatchRenderer), typeof(IOrbRendererService));
        }

        orbAvailable = orbRendererService != null && orbRendererService.OrbAvailable;

        patchRowIndex = WorldPatch.RowIndex;
        patchColumnIndex = WorldPatch.ColumnIndex;
    }

    public override void Clear()
    {
        // Clears each orb without animation or effect and drops the list, so the next regeneration
        // creates every entry anew.
        for (int indexOrb = 0; indexOrb < orbs.Count; ++indexOrb)
        {
            orbs[indexOrb].Clear(false, null);
        }
        orbs.Clear();

        base.Clear();
    }

    protected override IEnumerator OnRegenerate()
    {
        Diagnostics.Assert(WorldViewTechnique != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController.World != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController.WorldAtlas != null);

        int worldPatchCol = WorldPatch.UpperHexaColumn;
        int worldPatchRow = WorldPatch.UpperHexaRow;

        if (orbAvailable)
        {
            // Dates are taken at the start of the pass, and OverrideDirtyFlag compares later
            // values against this snapshot.
            orbRendererServiceGlobalDateChange = orbRendererService.OverallModificationDate;
            perPatchOrbRendererServiceGlobalDateChange = orbRendererService.PerPatchModificationDate(patchRowIndex, patchColumnIndex);
            
            var terrainOrbsMap = WorldViewTechnique.WorldController.World.Atlas.GetMap(WorldAtlas.Maps.Orbs) as GridMap<byte>;

            var defaultWorldViewTechnique = WorldViewTechnique as DefaultWorldViewTechnique;
            var orbTypeGraphicDatas = defaultWorldViewTechnique.HxTechniqueGraphicData.AllOrbGraphicDatas;
            Diagnostics.Assert(orbTypeGraphicDatas != null);

            var patchAbsoluteWorldPosition2D = WorldPatch.AbsoluteWorldPosition2D;

            // Cursor into orbs that moves forward in step with the row-major scan, relying on the
            // list being ordered like the scan.
            int currentOrbIndex = 0;

            int worldPatchRowHexaCount = WorldPatch.RowHexaCount;
            int worldPatchColumnHexaCount = WorldPatch.ColumnHexaCount;
            for (int row = 0; row < worldPatchRowHexaCount; ++row)
            {
                int globalRow = row + worldPatchRow;

                for (int col = 0; col < worldPatchColumnHexaCount; ++col)
                {
                    int globalCol = col + worldPatchCol;

                    var orbIndex = terrainOrbsMap.GetValue(globalRow, globalCol);

                    // Value 0 means no orb: such cells neither get an entry nor move the cursor.
                    if(orbIndex == 0)
                    {
                        // That's not available.
                        continue;
                    }

                    int randomData = GetRandomValueFromWorldPos(globalCol, globalRow);
                    int prefabDataIndex;
                    // The out index identifies the chosen prefab. It decides whether the orb is
                    // rebuilt and later selects its harvest effect.
                    var prefabData = orbTypeGraphicDatas.GetPrefabData(orbIndex, out prefabDataIndex);

                    Vector3 globalPosition2D = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(globalRow, globalCol);
                    Vector3 offsetFromPatch2D = globalPosition2D - patchAbsoluteWorldPosition2D;

                    // Entries ordered before the current cell have lost their orb: shown ones are
                    // cleared with a fade-out and effect, then stepped over but left in place.
                    // Example: entries (2,3), (2,5), (4,1), with orbs now at (2,5) and (3,0). At
                    // (2,5) the loop clears (2,3) and stops on the match. At (3,0), (4,1) lies
                    // after the cell, so a new entry is inserted before it, and the tail loop
                    // later clears (4,1).
                    while (currentOrbIndex < orbs.Count && (orbs[currentOrbIndex].GlobalRow < globalRow || (orbs[currentOrbIndex].GlobalRow == globalRow && orbs[currentOrbIndex].GlobalCol < globalCol)))
                    {
                        // Have some harvested object to delete
                        if(!orbs[currentOrbIndex].Empty)
                        {
                            // A negative stored index yields no effect. A missing effect is only
                            // warned about, and the orb is still cleared.
                            GameObject fxPrefab = orbs[currentOrbIndex].PrefabDataIndex < 0 ? null : orbTypeGraphicDatas.GetPrefabFx(orbs[currentOrbIndex].PrefabDataIndex);
                            if (fxPrefab == null)
                            {
                                Diagnostics.LogWarning("No harvest prefab {0}", orbs[currentOrbIndex].PrefabDataIndex);
                            }

                            orbs[currentOrbIndex].Clear(true, fxPrefab);
                        }
                        ++currentOrbIndex;
                    }

                    float altitude;
                    // Past the end of the list the cell follows every entry, so appending keeps
                    // the order.
                    if (currentOrbIndex >= orbs.Count)
                    {
                        Diagnostics.Assert(currentOrbIndex == orbs.Count);
                        // There's nothing, add the new orb at the end.
                        altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition2D);
                        Vector3 offsetFromPatch3D = new Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);
                        orbs.Add(new OneOrb(globalRow, globalCol, this, offsetFromPatch3D));
                    }
                    else if(orbs[currentOrbIndex].GlobalRow != globalRow || orbs[currentOrbIndex].GlobalCol != globalCol)
                    {
                        // The cursor entry lies after this cell, so inserting at the cursor keeps
                        // the order. Only new entries look up the altitude.
                        Diagnostics.Assert(orbs[currentOrbIndex].GlobalRow > globalRow || (orbs[currentOrbIndex].GlobalRow == globalRow && orbs[currentOrbIndex].GlobalCol > globalCol));
                        // New orb, recreate it.
                        altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(globalPosition2D);
                        Vector3 offsetFromPatch3D = new Vector3(offsetFromPatch2D.x, altitude, offsetFromPatch2D.z);

                        orbs.Insert(currentOrbIndex, new OneOrb(globalRow, globalCol, this, offsetFromPatch3D));
                    }
                    else
                    {
                        // The orb already exist at the good position.
                        altitude = orbs[currentOrbIndex].Altitude;
                    }

                    // From here the cursor entry belongs to this cell, whether it was appended,
                    // inserted or matched.
                    OneOrb toUseOneOrb = orbs[currentOrbIndex];

                    Diagnostics.Assert(toUseOneOrb.GlobalRow == globalRow);
                    Diagnostics.Assert(toUseOneOrb.GlobalCol == globalCol);

                    // Only a change of prefab index rebuilds the orb. A fresh entry starts at -1,
                    // and a reused one keeps its last index, so unchanged cells cost nothing.
                    if(toUseOneOrb.PrefabDataIndex != prefabDataIndex)
                    {
                        // The stored offset is used, so a reused orb keeps the altitude it was
                        // created with.
                        Vector3 offsetFromPatch3D = toUseOneOrb.OffsetFromPatch3D;
                        Matrix4x4 globalTransform = GetGlobalTransformMatrix(randomData, prefabData, Matrix4x4.identity, offsetFromPatch3D, 0f);

                        toUseOneOrb.Update(prefabData, prefabDataIndex, defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, globalTransform);
                    }

                    ++currentOrbIndex;
                }
            }

            // Entries beyond the last occupied cell have lost their orb and are cleared the same
            // way as in the walk above.
            for (int i = currentOrbIndex; i < orbs.Count; ++i)
            {
                OneOrb thisOrbI = orbs[i];
                if (!thisOrbI.Empty)
                {
                    GameObject fxPrefab = thisOrbI.PrefabDataIndex < 0 ? null : orbTypeGraphicDatas.GetPrefabFx(thisOrbI.PrefabDataIndex);

                    if (fxPrefab == null)
                    {
                        Diagnostics.LogWarning("No harvest prefab {0}", thisOrbI.PrefabDataIndex);
                    }

                    thisOrbI.Clear(true, fxPrefab);
                }
            }
        }
        
        // The base regeneration follows the orb merge, and also runs when orbs are unavailable.
        yield return base.OnRegenerate();
    }
}
