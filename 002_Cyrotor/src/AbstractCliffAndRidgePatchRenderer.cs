/*
 * Renders the cliffs and ridges of one world patch. Pieces go into instanced mesh blocks, or
 * become separate game objects under the patch root when instancing is disabled in the graphics
 * settings. OnRegenerate first lets RegenerateCliffs fill the cliff blocks (the base version is
 * empty), then scans every hex of the patch for ridges. It then closes, sorts and registers each
 * block that was created, and only then runs the base regeneration. SpawnCliff splits one cliff
 * segment into the mix of small and default pieces whose total length best fits the segment, and
 * each piece is placed in both the 3D and the 2D cliff block. The per-patch seed set in Initialize
 * picks the cliff prefab variants.
 */
using System;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Renderer;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using System.Collections;

using Cyrotor.Unity.Game;



/// <summary>
/// Adjust cliff prefab along several lines
/// i - 1
/// o - 2/3
///				o
///				o
///				|
///		      / |
///			 O  |
///          |  |
///          |  |
///          o--o
///		     \ /
///		      o
///</summary>
public class AbstractCliffAndRidgePatchRenderer : DefaultBatchedPrimitivePatchRenderer
{
    /// <summary>
    /// Added to every cliff height in SpawnCliff before pieces are sunk or stretched.
    /// </summary>
    protected static readonly float CliffHeightMargin;

    /// <summary>
    /// Set in Initialize from the patch's column and row, so every cliff of one patch starts from
    /// the same value on each regeneration.
    /// </summary>
    protected int seed;
    
    /// <summary>
    /// The base renderer always handles the cliff, 2D cliff and ridge layers, plus whatever bits a
    /// caller ORs in through additionalPrimitiveLayerMask.
    /// </summary>
    public AbstractCliffAndRidgePatchRenderer(ulong additionalPrimitiveLayerMask) : base((ulong)(PrimitiveLayerMask.Cliff | PrimitiveLayerMask.Cliff2D | PrimitiveLayerMask.Ridge) | additionalPrimitiveLayerMask)
    {
    }
    
    /// <summary>
    /// Widths of the two piece sizes along a cliff, in world units; SpawnCliff combines them to
    /// match a segment's length.
    /// </summary>
    protected static readonly float DefaultCliffSizeX = 0.8f;
    protected static readonly float SmallCliffSizeX = 0.25f;
    /// <summary>
    /// Height of one unscaled cliff piece; SpawnCliff sinks cliffs lower than this and stretches
    /// taller ones.
    /// </summary>
    protected static readonly float DefaultCliffSizeY = 1.0f;

    public override void Initialize(WorldPatch parent, WorldViewTechnique technique)
    {
        base.Initialize(parent, technique);

        // Example: column 2, row 3 gives 23*2 + 17*3 = 46 + 51 = 97.
        seed = 23 * parent.ColumnIndex + 17 * parent.RowIndex;
        // Sets the base field to the 3D cliff layer alone, leaving out Cliff2D and Ridge.
        combinedMeshPrimitiveLayerMask = PrimitiveLayerMask.Cliff;
    }

    protected override IEnumerator OnRegenerate()
    {
        Diagnostics.Assert(WorldViewTechnique != null);
        
        // The spawn methods read HxTechniqueGraphicData through this reference, so they rely on
        // the technique being a DefaultWorldViewTechnique.
        DefaultWorldViewTechnique defaultWorldViewTechnique = WorldViewTechnique as DefaultWorldViewTechnique;
        
        // The three blocks start null and are created by the spawn methods on their first
        // instanced piece. A block stays null when nothing was spawned into it or when instancing
        // is disabled, and then it is not registered.
        InstanciedMeshBlock ridgeMeshBlock = null;
        InstanciedMeshBlock cliffMeshBlock = null;
        InstanciedMeshBlock cliffMeshBlock2D = null;
               
        // The blocks are passed by ref so that a block created inside these calls can be closed
        // and registered here.
        RegenerateCliffs(defaultWorldViewTechnique, ref cliffMeshBlock, ref cliffMeshBlock2D);

        RegenerateRidges(defaultWorldViewTechnique, ref ridgeMeshBlock);
        
        // Each block is closed and sorted only after every instance has been added to it, and only
        // then is it handed to the base renderer.
        if (cliffMeshBlock != null)
        {
            cliffMeshBlock.CloseAndSort();
            AddInstanciedMeshBlock(cliffMeshBlock, true);
        }
        if (cliffMeshBlock2D != null)
        {
            cliffMeshBlock2D.CloseAndSort();
            AddInstanciedMeshBlock(cliffMeshBlock2D, true);
        }
        if (ridgeMeshBlock != null)
        {
            ridgeMeshBlock.CloseAndSort();
            AddInstanciedMeshBlock(ridgeMeshBlock, true);
        }

        // The base regeneration runs after all blocks are registered.
        yield return base.OnRegenerate();
    }

    /// <summary>
    /// Walks every hex of the patch. For each hex whose ridge flag is set, it spawns a ridge at the
    /// hex centre, placed relative to the patch origin and raised to the terrain altitude.
    /// </summary>
    protected void RegenerateRidges(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock)
    {
        Diagnostics.Assert(WorldViewTechnique != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController != null);
        Diagnostics.Assert(WorldViewTechnique.WorldController.World != null);

        Diagnostics.Assert(WorldViewTechnique.WorldController.WorldAtlas != null);
        GridMap<bool> ridgeMap = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Ridges) as GridMap<bool>;
        Diagnostics.Assert(ridgeMap != null);
        Diagnostics.Assert(ridgeMap.Version > 0);

        GridMap<byte> terrainmap = WorldViewTechnique.WorldController.WorldAtlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
        Diagnostics.Assert(terrainmap != null);

        IGlobalPositionningService globalPositionnningService = WorldViewTechnique.GetService<IGlobalPositionningService>();
        Diagnostics.Assert(globalPositionnningService != null);

        int upperColumn = WorldPatch.UpperHexaColumn;
        int upperRow = WorldPatch.UpperHexaRow;

        for (int row = 0; row < WorldPatch.RowHexaCount; row++)
        {
            // Patch-local indices are shifted by the patch's upper corner to get world hex
            // indices, e.g. upper row 10 and local row 3 give row 13.
            int globalRow = row + upperRow;
            for (int column = 0; column < WorldPatch.ColumnHexaCount; column++)
            {
                int globalColumn = column + upperColumn;

                WorldPosition worldPositionRidge = new WorldPosition(globalRow, globalColumn);

                bool isThereRidge = ridgeMap.GetValue(worldPositionRidge);
                if (isThereRidge)
                {
                    // The terrain byte is passed on as the geometry index that selects the
                    // terrain's graphic data in SpawnRidge.
                    short terrainType = terrainmap.GetValue(worldPositionRidge.Row, worldPositionRidge.Column);

                    Vector3 ridgeAbsolutePosition = AbstractGlobalPositionning.GetAbsoluteWorldPosition2D(worldPositionRidge.Row, worldPositionRidge.Column);
                    // The hex centre is made relative to the patch, because pieces are placed in
                    // the patch's local space.
                    Vector3 ridgePosition = ridgeAbsolutePosition - WorldPatch.AbsoluteWorldPosition2D;
                    float altitude = GlobalPositionningService.GetAltitudeFromAbsoluteWorldPosition(ridgeAbsolutePosition);

                    // Only the height is replaced; x and z stay relative to the patch.
                    ridgePosition = new Vector3(ridgePosition.x, altitude, ridgePosition.z);

                    // A fixed unit vector at 30 degrees from +X in the ground plane (cos 30 ≈
                    // 0.866, sin 30 = 0.5), so every ridge gets the same base heading.
                    Vector3 relativeDirection = new Vector3(0.866f, 0f, 0.5f);

                    // Derived from the hex's column and row. It picks the ridge prefab variant and
                    // feeds the prefab's start transformations.
                    int randomValueFromWorldPos = DefaultBatchedPrimitivePatchRenderer.GetRandomValueFromWorldPos(worldPositionRidge.Column, worldPositionRidge.Row);

                    SpawnRidge(defaultWorldViewTechnique, ref meshBlock, terrainType, worldPositionRidge, ridgePosition, relativeDirection, randomValueFromWorldPos);
                }
            }
        }
    }

    /// <summary>
    /// Empty here, so this class spawns no cliffs itself. An override adds pieces by calling
    /// SpawnCliff, with meshBlock for 3D and meshBlock2D for 2D.
    /// </summary>
    protected virtual void RegenerateCliffs(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, ref InstanciedMeshBlock meshBlock2D)
    {
    }

    /// <summary>
    /// Tries every mix of 0–1 small and 0–2 default pieces (five non-empty mixes) and keeps the one
    /// whose length ratio to the cliff is closest to 1. Strict &lt; keeps the earliest mix on ties.
    /// Example: for length 1.0 the mixes give deltas 0.25 (one default), 0.375 (two default), 3
    /// (one small), about 0.048 (one small and one default) and about 0.46 (one small and two
    /// default), so one small and one default win.
    /// </summary>
    protected void SpawnCliff(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, ref InstanciedMeshBlock meshBlock2D, Vector3 cliffStart, Vector3 cliffEnd, float cliffHeight, byte cliffTerrainTypeId)
    {
        Vector3 cliffDirection = cliffEnd - cliffStart;
        float cliffLength = Vector3.Distance(cliffStart, cliffEnd);

        int selectedSmallParts = 0;
        int selectedDefaultParts = 0;
        // Starts far above any usual delta, so the first non-empty mix is always taken for the
        // lengths pieces are sized for.
        float deltaFromLength = 1000f;
        
        for (int numberSmallParts = 0; numberSmallParts < 2; numberSmallParts++)
        {
           for (int numberDefaultParts = 0; numberDefaultParts < 3; numberDefaultParts++)
           {
               if (numberSmallParts + numberDefaultParts > 0)
                {
                    float localCliffLength = numberSmallParts * SmallCliffSizeX + numberDefaultParts * DefaultCliffSizeX;

                    float factor = cliffLength / localCliffLength;

                    float deltaWithFactorOne = Math.Abs(factor - 1.0f);

                    if (deltaWithFactorOne < deltaFromLength)
                    {
                        deltaFromLength = deltaWithFactorOne;

                        selectedSmallParts = numberSmallParts;
                        selectedDefaultParts = numberDefaultParts;
                    }
                }
           }
        }

        // Restarts from the patch seed for each cliff, so the n-th piece of every cliff in a patch
        // gets the same random value.
        int localSeed = seed;

        float selectedCliffLength = selectedSmallParts * SmallCliffSizeX + selectedDefaultParts * DefaultCliffSizeX;

        // Scales every piece in X and Z so the chosen pieces exactly cover the segment. In the 1.0
        // example, 1.0 / 1.05 ≈ 0.952.
        float localfactor = cliffLength / selectedCliffLength;

        int prefabCount = selectedSmallParts + selectedDefaultParts;

        float currentLength = 0.0f;

        int currentSmallPartsTodraw = selectedSmallParts;
        int currentDefaultPartsTodraw = selectedDefaultParts;

        for (int number = 0; number < prefabCount; number++)
        {
            // At most one small piece is chosen, and it is drawn only when no default pieces
            // remain, so it always comes last. With one of each, the default piece goes at t = 0
            // and the small one at t = 0.8 / 1.05 ≈ 0.762.
            bool smallCliffSize = currentSmallPartsTodraw > currentDefaultPartsTodraw;
            Vector3 sinkOffset = Vector3.zero;
            float paddedCliffHeight = cliffHeight + CliffHeightMargin;
            
            // Sinks a cliff shorter than one unit by the missing height, so that its top sits at
            // paddedCliffHeight. Example: with height 0.6 the offset is -0.4.
            sinkOffset.y = Math.Min(paddedCliffHeight - DefaultCliffSizeY, 0.0f);                    

            // Pieces are never scaled below 1 in height. Taller cliffs stretch so that Y equals
            // paddedCliffHeight.
            Vector3 scaleRelative = new Vector3(localfactor, Math.Max(1.0f, paddedCliffHeight / DefaultCliffSizeY), localfactor);

            if (smallCliffSize)
            {
                Diagnostics.Assert(currentSmallPartsTodraw > 0);
                // Each piece is added twice with the same position, scale and random value: once
                // on the 3D cliff layer and once with the 2D flag on the 2D layer. The lerp
                // fraction uses unscaled lengths, which matches the scaled layout because
                // localfactor scales all pieces alike.
                SpawnCliffPrefab(defaultWorldViewTechnique, ref meshBlock, PrimitiveLayerMask.Cliff, false, cliffTerrainTypeId, Vector3.Lerp(cliffStart, cliffEnd, currentLength / selectedCliffLength) + sinkOffset, cliffDirection, scaleRelative, true, localSeed);
                SpawnCliffPrefab(defaultWorldViewTechnique, ref meshBlock2D, PrimitiveLayerMask.Cliff2D, true, cliffTerrainTypeId, Vector3.Lerp(cliffStart, cliffEnd, currentLength / selectedCliffLength) + sinkOffset, cliffDirection, scaleRelative, true, localSeed);
                currentLength = currentLength + SmallCliffSizeX;
                currentSmallPartsTodraw--;
            }
            else
            {
                Diagnostics.Assert(currentDefaultPartsTodraw > 0);
                SpawnCliffPrefab(defaultWorldViewTechnique, ref meshBlock, PrimitiveLayerMask.Cliff, false, cliffTerrainTypeId, Vector3.Lerp(cliffStart, cliffEnd, currentLength / selectedCliffLength) + sinkOffset, cliffDirection, scaleRelative, false, localSeed);
                SpawnCliffPrefab(defaultWorldViewTechnique, ref meshBlock2D, PrimitiveLayerMask.Cliff2D, true, cliffTerrainTypeId, Vector3.Lerp(cliffStart, cliffEnd, currentLength / selectedCliffLength) + sinkOffset, cliffDirection, scaleRelative, false, localSeed);
                currentLength = currentLength + DefaultCliffSizeX;
                currentDefaultPartsTodraw--;
            }

            // Multiplies the seed by 24, e.g. 97 becomes 2328 and then 55872. The int product
            // wraps on overflow in C#'s default unchecked context.
            localSeed = localSeed * 23 + localSeed; ;
        }
    }

    /// <summary>
    /// Returns without adding anything when the geometry index has no graphic data. Otherwise it
    /// picks prefab data by random value, size and 2D flag, and either adds one instance per mesh
    /// info to the block or instantiates the prefab's game object.
    /// </summary>
    protected void SpawnCliffPrefab(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, PrimitiveLayerMask layerMask, bool cliff2D, int terrainTypeId, Vector3 positionCliff, Vector3 cliffDirection, Vector3 cliffLocalScale, bool smallCliffSize, int randomValue)
    {
        HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(terrainTypeId);
        if (oneTerrainTypeGraphicData == null)
        {
            return;
        }

        // Only the game-object path uses this shifted position; the instanced path places pieces
        // at positionCliff itself.
        Vector3 offsetPositionCliff = positionCliff - new Vector3(OffsetX, 0f, OffsetZ);

        DecorationPrefabData cliffPrefabData = oneTerrainTypeGraphicData.GetCliffPrefabData(randomValue, smallCliffSize, cliff2D);
        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            if (meshBlock == null)
            {
                // Created on first use and written back through ref, so later pieces on the same
                // layer reuse this block.
                meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)layerMask, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            }
            
            if (cliffPrefabData.InstancingMeshInfos != null)
            {
                Vector3 localForward = Vector3.zero;
                localForward.x = 1.0f;
                
                Vector3 upDirection = Vector3.zero;
                upDirection.y = 1.0f;
                
                for (int i = 0; i < cliffPrefabData.InstancingMeshInfos.Length; i++)
                {
                    DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = cliffPrefabData.InstancingMeshInfos[i];
                    
                    Vector3 localPosition = positionCliff;
                    // Turns the prefab's +X axis to face opposite to the cliff direction.
                    Quaternion localOrientation = Quaternion.FromToRotation(localForward, -cliffDirection);
                    Matrix4x4 scaleMatrix = Matrix4x4.TRS(localPosition, localOrientation,  cliffLocalScale);
                    
                    // Transforming the origin just yields localPosition. The mesh info's direction
                    // is rotated and scaled, and only its x and z are kept for the 2D forward.
                    Vector3 position = scaleMatrix.MultiplyPoint(Vector3.zero);
                    Vector3 newDirection = scaleMatrix.MultiplyVector(instancingMeshInfo.Direction2D);
                    // Only the y of the transformed vector becomes the instance scale. For a
                    // horizontal cliffDirection the rotation is about the vertical axis, so this
                    // is Scale times the Y scale, e.g. 1.5 × 2 = 3.
                    Vector3 worldscale = scaleMatrix.MultiplyVector(new Vector3(1.0f, instancingMeshInfo.Scale, 1.0f));

                    InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, position, new Vector2(newDirection.x, newDirection.z), worldscale.y, instancingMeshInfo.MeshIndex);
                }
            }
        }
        else
        {
            // Without a prefab game object, nothing is spawned for this piece on the non-instanced
            // path.
            GameObject cliffPrefab = cliffPrefabData.GameObject;
            if (cliffPrefab == null)
            {
                return;
            }

            Vector3 localforward = Vector3.zero;
            localforward.x = 1.0f;

            GameObject cliffInstance = UnityEngine.Object.Instantiate(cliffPrefab);
            // The parent is set before localPosition, so the shifted position is measured from the
            // patch root.
            cliffInstance.transform.parent = WorldPatch.RootedTransform;
            cliffInstance.transform.position = Vector3.zero;
            cliffInstance.transform.localPosition = offsetPositionCliff;
            cliffInstance.transform.localScale = cliffLocalScale;
            cliffInstance.transform.localRotation = Quaternion.FromToRotation(localforward, -cliffDirection);

            // Cliff objects are registered with -1 for row and column, whereas ridges pass their
            // hex.
            AddGameObject(-1, -1, cliffInstance, true, layerMask);
        }
    }

    /// <summary>
    /// Builds one matrix per ridge: first a turn of +X toward ridgeDirection, then each of the
    /// prefab's start transformations in order, then a move to ridgePosition plus the patch offset.
    /// Every mesh and icon of the prefab is placed through that matrix. The non-instanced path
    /// skips the transformations and the offset.
    /// </summary>
    protected void SpawnRidge(DefaultWorldViewTechnique defaultWorldViewTechnique, ref InstanciedMeshBlock meshBlock, int terrainTypeId, WorldPosition worldPosition, Vector3 ridgePosition, Vector3 ridgeDirection, int randomValue)
    {
        HxTechniqueGraphicData.OneTerrainTypeGraphicData oneTerrainTypeGraphicData = defaultWorldViewTechnique.HxTechniqueGraphicData.GetOneTerrainTypeGraphicDataFromGeometryIndex(terrainTypeId);
        if (oneTerrainTypeGraphicData == null)
        {
            return;
        }

        Vector3 localScale = new Vector3(1f, 1f, 1f);

        if (!GameManager.Preferences.GameGraphicSettings.DisableInstancing)
        {
            if (meshBlock == null)
            {
                meshBlock = defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders.GetOrCreateInstanciedMeshBlock(0, (ulong)PrimitiveLayerMask.Ridge, InstanciedMeshHelpers.PositionForwardScaleZPixelsPerInstance);
            }

            DecorationPrefabData ridgePrefabData = oneTerrainTypeGraphicData.GetRidgePrefabData(randomValue);

            Vector3 localforward = Vector3.zero;
            localforward.x = 1.0f;

            Vector3 upDirection = Vector3.zero;
            upDirection.y = 1.0f;

            Matrix4x4 localScaleMatrix;
            
            // Starts with no translation, so the start transformations act around the ridge's own
            // origin.
            localScaleMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.FromToRotation(localforward, ridgeDirection),  localScale);


            if (ridgePrefabData.StartWithTransformations != null && ridgePrefabData.StartWithTransformations.Length > 0)
            {
                for (int w = 0; w < ridgePrefabData.StartWithTransformations.Length; w++)
                {
                    // Each transformation receives the matrix built so far and returns the next
                    // one, so their order matters.
                    localScaleMatrix = ridgePrefabData.StartWithTransformations[w].ApplyTransformationToMatrix(randomValue, localScaleMatrix, worldPosition);
                }
            }

            Vector3 offset = new Vector3(OffsetX, 0f, OffsetZ);

            Matrix4x4 newMatrix = Matrix4x4.TRS(ridgePosition + offset, Quaternion.identity, localScale);
            // Premultiplying by the translation moves the piece after rotation and the start
            // transformations have been applied.
            localScaleMatrix = newMatrix * localScaleMatrix;

            if (ridgePrefabData.InstancingMeshInfos != null)
            {
                for (int m = 0; m < ridgePrefabData.InstancingMeshInfos.Length; m++)
                {
                    DecorationPrefabData.InstancingMeshInfo instancingMeshInfo = ridgePrefabData.InstancingMeshInfos[m];
                    Vector3 position = localScaleMatrix.MultiplyPoint(instancingMeshInfo.Position);
                    // Every mesh takes its forward from the transformed +X, so all meshes of one
                    // ridge share a heading.
                    Vector3 newDirection = localScaleMatrix.MultiplyVector(localforward);
                    // The instance scale is the height of the transformed up vector. Rotation
                    // about the vertical axis leaves it at 1, so only a start transformation
                    // changes it.
                    Vector3 newWorldScale = localScaleMatrix.MultiplyVector(upDirection);

                    InstanciedMeshHelpers.AddInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, position, new Vector2(newDirection.x, newDirection.z), newWorldScale.y, instancingMeshInfo.MeshIndex);
                }
            }

            if (ridgePrefabData.InstancingIconInfos != null)
            {
                // Icons always use the same texture direction, whatever the ridge's heading.
                Vector2 textureDirection = Vector2.right;

                for (int n = 0; n < ridgePrefabData.InstancingIconInfos.Length; n++)
                {
                    DecorationPrefabData.InstancingIconInfo instancingIconInfo = ridgePrefabData.InstancingIconInfos[n];
                    Vector3 iconPosition = localScaleMatrix.MultiplyPoint(instancingIconInfo.Position);

                    InstanciedMeshHelpers.AddIconInstance(defaultWorldViewTechnique.HxTechniqueGraphicData.InstanciedMeshHolders, meshBlock, iconPosition, textureDirection, instancingIconInfo.TexCoord, instancingIconInfo.WorldScale, instancingIconInfo.TextureScale, instancingIconInfo.MeshIndex);
                }
            }

            // The hex and the unshifted ridgePosition are passed to the base class together with
            // the prefab data.
            AddGameObjectWithoutMeshIFN(worldPosition.Row, worldPosition.Column, ridgePrefabData, ridgePosition, PrimitiveLayerMask.Ridge);
        }
        else
        {
            DecorationPrefabData ridgePrefabData = oneTerrainTypeGraphicData.GetRidgePrefabData(randomValue);

            GameObject ridgePrefab = ridgePrefabData.GameObject;
            if (ridgePrefab == null)
            {
                return;
            }

            GameObject ridgeInstance = UnityEngine.Object.Instantiate(ridgePrefab);
            ridgeInstance.transform.parent = WorldPatch.RootedTransform;
            ridgeInstance.transform.position = Vector3.zero;
            ridgeInstance.transform.localPosition = ridgePosition;
            ridgeInstance.transform.localScale = localScale;
            // This path aims the prefab's +Z at ridgeDirection, while the instanced path turns +X
            // toward it.
            ridgeInstance.transform.forward = ridgeDirection;

            // Unlike cliffs, ridge objects are registered with their own hex row and column.
            AddGameObject(worldPosition.Row, worldPosition.Column, ridgeInstance, true, PrimitiveLayerMask.Ridge);
        }
    }
}
